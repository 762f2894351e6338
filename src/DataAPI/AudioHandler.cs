/*
 * Reads and writes rows of the audio_info table through SQLiteManager's static helpers, and each
 * call opens its own connection.
 */
using RecordServer.Database;
using System;
using System.Collections.Generic;

namespace RecordServer.DataAPI
{
    public class AudioHandler
    {
        public List<AudioInfo> GetAudioInfos()
        {
            // Columns are read by their position in the SELECT, and a NULL column becomes a null
            // string through the as cast. ORDER BY id returns rows in the order they were
            // inserted.
            return SQLiteManager.Query("SELECT id, audio_id, owner, dir, size, path, create_time FROM audio_info ORDER BY id",
                r => new AudioInfo
                {
                    Id = r.GetInt32(0),
                    AudioID = r[1] as String,
                    Owner = r[2] as String,
                    Dir = r[3] as String,
                    Size = r[4] as String,
                    Path = r[5] as String,
                    CreateTime = r[6] as String
                });
        }

        public void AddAudioInfo(AudioInfo info)
        {
            SQLiteManager.ExecuteNonQuery("INSERT INTO audio_info(audio_id, owner, dir, size, path, create_time) VALUES(@p0, @p1, @p2, @p3, @p4, @p5)",
                info.AudioID, info.Owner, info.Dir, info.Size, info.Path, info.CreateTime);
        }

        public void DeleteAudioInfos(List<int> ids)
        {
            // Each id runs as a separate statement, so rows already deleted stay deleted if a
            // later one fails. An empty list deletes nothing.
            foreach (int id in ids)
            {
                SQLiteManager.ExecuteNonQuery("DELETE FROM audio_info WHERE id = @p0", id);
            }
        }

        public void ClearAudioInfos()
        {
            SQLiteManager.ExecuteNonQuery("DELETE FROM audio_info");
        }
    }
}
