/*
 * Tells the user that no subscription payment covers the period from Global.Kunde.lastpayment to
 * today, formatting both dates as dd-MM-yyyy. The window greys out the Close item of its own
 * system menu through user32, leaving btnClose as the way out. Closing it, by any route, shuts
 * down the whole application.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Songs.Models;

namespace Songs
{
    public partial class NotEnabledWindow : Window
    {
        const uint MF_BYCOMMAND = 0x00000000;
        const uint MF_GRAYED = 0x00000001;
        const uint SC_CLOSE = 0xF060;

        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);


        /// <summary>
        /// The native window handle exists only from this point, so the system menu cannot be
        /// changed in the constructor. If GetSystemMenu returns no menu, the step is skipped.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var hwnd = new WindowInteropHelper(this).Handle;
            var systemMenuHandle = GetSystemMenu(hwnd, false);
            if (systemMenuHandle != IntPtr.Zero)
            {
                EnableMenuItem(systemMenuHandle, SC_CLOSE, MF_GRAYED);
            }
        }

        public NotEnabledWindow()
        {
            InitializeComponent();
            Title = "Songs " + Global.AppVersion;
            WriteText();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region Private

        private void WriteText()
        {
            StringBuilder strbText = new StringBuilder("Det ser ud til, at der ikke er betalt abonnement for perioden");
            txtFrom.Text = strbText.Append(" fra " + Global.Kunde.lastpayment.ToString("dd-MM-yyyy")).ToString();
            txtTo.Text = "til " + DateTime.Now.ToString("dd-MM-yyyy");
            txtLast.Text = "Sidste betaling: " + Global.Kunde.lastpayment.ToString("dd-MM-yyyy");
        }
        #endregion

        /// <summary>
        /// Shutdown makes any close of this window end the program, including one through btnClose.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
