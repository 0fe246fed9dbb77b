/*
 * Shows a song's text, stored as image bytes, beside the window that owns it, or a no-text message
 * when there are none. Its system-menu Close is greyed as in the other windows. After loading, a
 * window-message hook tells the owner, either a MainWindow or a PlaylistWindow, to store its
 * window position each time the user finishes moving or resizing it. Escape asks a MainWindow
 * owner to toggle the screen.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Songs
{
    /// <summary>
    /// Interaction logic for TextWindow.xaml
    /// </summary>
    public partial class TextWindow : Window
    {
        // Access Win32Methods
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        // Define constant values
        const uint MF_BYCOMMAND = 0x00000000;
        const uint MF_GRAYED = 0x00000001;

        const uint SC_CLOSE = 0xF060;  // SC_CLOSE (The Close Operation From The Maximize / Restore / Close Menu)

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Base OnSourceInitialized
            base.OnSourceInitialized(e);

            // Get system menu
            IntPtr systemMenu = GetSystemMenu(new WindowInteropHelper(this).Handle, false);

            // If system menu exists
            if (systemMenu != IntPtr.Zero)
            {
                // Disable close button
                EnableMenuItem(systemMenu, SC_CLOSE, MF_GRAYED);
            }
        }

        private HwndSource myHwndSource;

        /// <summary>
        /// The offset uses this window's own width: with the owner at Left 100 and this window 400
        /// wide, Left becomes 510.
        /// </summary>
        public TextWindow(Window theParent)
        {
            this.InitializeComponent();
            Title = "Songs " + Models.Global.AppVersion;

            // Set parent
            Owner = theParent;

            // Slide a little to the right
            Left = theParent.Left + this.Width + 10;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Get Hwnd source
            myHwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            myHwndSource.AddHook(this.WndProc);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (Owner is MainWindow)
                {
                    (Owner as MainWindow).ToggleScreen();
                }
            }
        }

        const int WM_EXITSIZEMOVE = 0x0232;

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // Sent once when a drag or resize ends, so the position is stored once per move
                // rather than on every step. Any owner other than MainWindow is treated as a
                // PlaylistWindow.
                case WM_EXITSIZEMOVE:
                    // Store new coordinates
                    if (Owner is MainWindow)
                    {
                        (Owner as MainWindow).SetWindowPosition();
                    }
                    else
                    {
                        (Owner as PlaylistWindow).SetWindowPosition();
                    }
                    break;
            }
            // handled is left false, so the message still goes through normal processing.
            return IntPtr.Zero;
        }

        public void ClearText()
        {
            imgText.Visibility = Visibility.Collapsed;
            txtNoText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Null or empty bytes show the no-text message instead of an image.
        /// </summary>
        public void LoadText(byte[] theBytes)
        {
            // Verify 
            if (theBytes == null || theBytes.Length == 0)
            {
                imgText.Visibility = Visibility.Collapsed;
                txtNoText.Visibility = Visibility.Visible;
                return;
            }

            // Create ImageSource from bytes
            var newImage = new BitmapImage();
            using (MemoryStream myStream = new MemoryStream(theBytes))
            {
                myStream.Position = 0;
                newImage.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                // when the using block ends. Freeze makes the bitmap read-only and usable from
                // other threads.
                newImage.CacheOption = BitmapCacheOption.OnLoad;
                newImage.StreamSource = myStream;
                newImage.EndInit();
                newImage.Freeze();
            }

            // Load text image
            imgText.Source = newImage;

            // Display text
            txtNoText.Visibility = Visibility.Collapsed;
            imgText.Visibility = Visibility.Visible;

        }
    }
}
