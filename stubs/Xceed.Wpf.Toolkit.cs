// Stand-in for Extended WPF Toolkit's MessageBox (not served by the package registries here):
// the button-caption properties a style can set, shown over WPF's own MessageBox, whose buttons
// keep the system's captions.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public class MessageBox : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty OkButtonContentProperty = Caption("OkButtonContent", "OK");
        public static readonly DependencyProperty YesButtonContentProperty = Caption("YesButtonContent", "Yes");
        public static readonly DependencyProperty NoButtonContentProperty = Caption("NoButtonContent", "No");
        public static readonly DependencyProperty CancelButtonContentProperty = Caption("CancelButtonContent", "Cancel");

        private static DependencyProperty Caption(string name, string value) =>
            DependencyProperty.Register(name, typeof(object), typeof(MessageBox), new PropertyMetadata(value));

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, Style messageBoxStyle)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }
    }
}
