/*
 * Modal dialog that shows a text: the constructor stores it in Msg and then makes the window its
 * own DataContext so the XAML bindings read it, and OK closes with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Inventory
{
    public partial class Message
    {
        public string Msg { get; set; }

        public Message(string msg)
        {
            InitializeComponent();
            Msg = msg;
            DataContext = this;
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            DialogResult = true;
        }
    }
}
