/*
 * Stand-in for the MahApps.Metro package, which the registry does not serve: only the window class
 * that MainWindow derives from, with the plain WPF window's look.
 */
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
