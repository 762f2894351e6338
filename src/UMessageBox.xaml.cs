/*
 * A modal message dialog with a private constructor, reachable only through the static Show
 * overloads. Show fills in the title and message, can reveal a second button and an image, and
 * centers the dialog on a parent when one is given. It blocks until the dialog closes, then
 * returns true only when Done closed it. Exit, or any other way of closing, returns false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RecordServer
{
    /// <summary>
    /// UMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class UMessageBox : Window
    {
        /// <summary>
        /// Starts as false, so closing without Done yields false.
        /// </summary>
        private bool _result = false;

        private UMessageBox()
        {
            InitializeComponent();
        }

        private void MouseLeftClick(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Exit(object sender, RoutedEventArgs e)
        {
            _result = false;
            Close();
        }

        private void Done(object sender, RoutedEventArgs e)
        {
            _result = true;
            Close();
        }

        public static bool Show(string title, string message, Window parent)
        {
            return Show(title, message, false, null, parent);
        }

        public static bool Show(string title, string message, bool doubleBtn, Window parent)
        {
            return Show(title, message, doubleBtn, null, parent);
        }

        public static bool Show(string title, string message, bool doubleBtn, string imgUrl, Window parent)
        {
            UMessageBox box = new UMessageBox();
            box.TitleLbl.Content = title;
            box.MessageLbl.Content = message;
            // NegBtn changes only when doubleBtn is true and otherwise keeps its markup default.
            if (doubleBtn)
                box.NegBtn.Visibility = Visibility.Visible;
            if (imgUrl != null && imgUrl.Length > 0)
            {
                // The image path is resolved as a relative URI.
                box.MessageImg.Source = new BitmapImage(new Uri(imgUrl, UriKind.Relative));
            }
            if (parent != null)
            {
                box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                box.Owner = parent;
            }
            box.ShowDialog();
            // ShowDialog blocks until the dialog closes, so _result already holds the button
            // choice here.
            return box._result;
        }
    }
}
