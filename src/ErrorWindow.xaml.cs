/*
 * Displays one ErrorMessage: the constructor stores it and FillError copies its Message, Function,
 * StackTrace and Entity into text boxes, while the close button only closes the window.
 */
using System.Windows;

using Songs.Models;

namespace Songs
{
    public partial class ErrorWindow : Window
    {
        ErrorMessage myError;

        public ErrorWindow(ErrorMessage theError)
        {
            InitializeComponent();

            myError = theError;

            FillError();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void FillError()
        {
            txtException.Text = myError.Message;
            txtFunction.Text = myError.Function;
            txtInner.Text = myError.StackTrace;
            txtEntity.Text = myError.Entity;
        }

    }
}
