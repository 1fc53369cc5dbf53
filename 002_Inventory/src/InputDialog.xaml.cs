/*
 * Modal text prompt owned by the main window. The OK button or Enter stores the typed text in
 * Value and returns true. The cancel button or Escape sets Value to null and returns false.
 */
using System.Windows;
using System.Windows.Input;

namespace Inventory
{
    public partial class InputDialog
    {
        public string Value { get; set; }

        public InputDialog(string caption)
        {
            // The owner is taken from the application's main window, so that window must already
            // exist.
            Owner = Application.Current.MainWindow;
            InitializeComponent();

            InputCaption.Text = caption;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focuses the text box on load so the user can type at once.
            text.Focusable = true;
            text.Focus();
        }

        private void Button_Click(object sender, System.EventArgs e)
        {
            Value = text.Text;
            DialogResult = true;
        }

        private void Button_Click_1(object sender, System.EventArgs e)
        {
            Value = null;
            DialogResult = false;
        }

        private void text_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Value = text.Text;
                DialogResult = true;
            }

            if (e.Key == Key.Escape)
            {
                Value = null;
                DialogResult = false;
            }
        }
    }
}
