/*
 * Modal yes/no question owned by the main window; the first button or Return returns true, the
 * second button or Escape returns false.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Inventory
{
    public partial class QuestDialog 
    {
        public QuestDialog(string caption, string message)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            QuestMessage.Text = message;
            QuestCaption.Text = caption;
        }

        private void Button_Click(object sender, EventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Button_Click_1(object sender, EventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Handling the preview event on the window catches Return and Escape wherever focus is
        /// inside the dialog.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
            }

            if (e.Key == Key.Return)
            {
                DialogResult = true;
                Close();
            }
        }
    }
}
