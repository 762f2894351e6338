/*
 * Lists the kinds of value a database column can hold.
 */
using System;

namespace RecordServer.Database.Basic
{
	public enum ColType
	{
		Text,
		DateTime,
		Integer,
		Decimal,
		BLOB
	}
}
