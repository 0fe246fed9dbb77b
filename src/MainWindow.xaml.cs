/*
 * Main song browser. The constructor loads enabled songs into Global.Sange and fills the group
 * selector; choosing a group filters the song list. Window_Loaded creates a SongPlayer with its
 * own text window, and once content is rendered the server is checked for newer songs. Before
 * opening the random, playlist or admin window, HideWithText stops playback and hides both this
 * window and the text window. The text window's position is kept in a static field, so a later
 * SongPlayer can reopen it at the same place.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Songs.Factories;
using Songs.Models;

namespace Songs
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static, so it outlives this window instance. It is read only when Window_Loaded creates
        /// the player.
        /// </summary>
        private static Point? myTextPosition;
        private SongPlayer myPlayer;

        public MainWindow()
        {
            InitializeComponent();
            Title = "Songs " + Global.AppVersion;
            // Registers this window as the application's main window, replacing whichever window
            // was registered before.
            Application.Current.MainWindow = this;
            using (SangFactory sangFactory = new SangFactory())
            {
                sangFactory.GetSange();
            }
            FillGrupper();
        }

        #region Events

        private void btnBaggrund_Click(object sender, RoutedEventArgs e)
        {
            HideWithText();
            new RandomWindow().Show();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            Sang sang = lstSange.SelectedItem as Sang;
            if (sang == null)
            {
                return;
            }
            using (SangFactory sangFactory = new SangFactory())
            {
                // Global.Sange entries carry no audio, so the bytes are loaded from the local
                // store at play time.
                myPlayer.Play(sang, sangFactory.GetBaggrundsSang(sang.sangID, sang.gruppeID));
            }
            btnPlay.Visibility = Visibility.Collapsed;
            btnStop.Visibility = Visibility.Visible;
        }

        private void btnPlaylister_Click(object sender, RoutedEventArgs e)
        {
            HideWithText();
            new PlaylistWindow(this).Show();
        }

        private void btnStamdata_Click(object sender, RoutedEventArgs e)
        {
            HideWithText();
            new AdminWindow().Show();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            StopPlaying();
        }

        private void lstSange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StopPlaying();
            // myPlayer can still be null before Window_Loaded. A null selection passes null text
            // to the text window.
            myPlayer?.TextWindow.LoadText((lstSange.SelectedItem as Sang)?.tekst);
        }

        private void Player_SongEnded(object sender, EventArgs e)
        {
            StopPlaying();
        }

        private void selGrupper_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshSange();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            StopPlaying();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            CheckNewSongs();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Brings the text window back when this window is shown again after HideWithText.
            if (myPlayer != null && IsVisible)
            {
                myPlayer.TextWindow.Show();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            myPlayer = new SongPlayer(this, myTextPosition);
            myPlayer.SongEnded += Player_SongEnded;
        }

        #endregion Events

        #region Methods

        // The server has changes newer than the local songs: offer to fetch the songs again
        private void CheckNewSongs()
        {
            if (Global.IsOnline())
            {
                Changes changes = new KundeFactory().GetChanges();
                // Thanks to short-circuiting, the question is asked only when server changes exist
                // and are newer than the local changesdato.
                if (changes != null && changes.dato > Global.Kunde.changesdato &&
                    MessageBox.Show("Der er kommet nye sange." + Environment.NewLine + "Vil du hente dem nu?", "Nye sange",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    int count = 0;
                    using (DatabaseFactory databaseFactory = new DatabaseFactory())
                    {
                        // The count covers approved groups only, and it is passed to the download
                        // window.
                        count = databaseFactory.CountSongs();
                    }
                    new GetNewSongsWindow(count, this).ShowDialog();
                }
            }
        }

        private void FillGrupper()
        {
            // Only enabled groups are listed. Selecting index 0 raises SelectionChanged, which
            // fills the song list.
            selGrupper.ItemsSource = Global.Kunde.Grupper.Where(G => G.IsEnabled).ToList();
            selGrupper.SelectedIndex = 0;
        }

        // Another window takes over: stop playing, and hide with the text window until it calls back
        private void HideWithText()
        {
            StopPlaying();
            myPlayer.TextWindow.Hide();
            Hide();
        }

        public void RefreshSange()
        {
            Gruppe gruppe = selGrupper.SelectedItem as Gruppe;
            if (gruppe != null)
            {
                // A group with ID -1 shows all songs; any other ID shows only songs whose gruppeID
                // matches, such as 4.
                lstSange.ItemsSource = Global.Sange.Where(S => gruppe.gruppeID == -1 || S.gruppeID == gruppe.gruppeID).ToList();
            }
        }

        public void ReturnFromAdmin()
        {
            // Songs and groups are reloaded before showing again, so changes made while this
            // window was hidden appear; then the server is checked once more.
            using (SangFactory sangFactory = new SangFactory())
            {
                sangFactory.GetSange();
            }
            FillGrupper();
            Show();
            CheckNewSongs();
        }

        public void SetWindowPosition()
        {
            // Saves the text window's current position for the next SongPlayer this window
            // creates.
            myTextPosition = new Point(myPlayer.TextWindow.Left, myPlayer.TextWindow.Top);
        }

        private void StopPlaying()
        {
            myPlayer?.Stop();
            btnStop.Visibility = Visibility.Collapsed;
            btnPlay.Visibility = Visibility.Visible;
        }

        // Esc in the text window: full screen and back
        public void ToggleScreen()
        {
            // Switches between a maximised borderless window and a normal bordered one.
            if (myPlayer.TextWindow.WindowState == WindowState.Maximized)
            {
                myPlayer.TextWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                myPlayer.TextWindow.WindowState = WindowState.Normal;
            }
            else
            {
                myPlayer.TextWindow.WindowStyle = WindowStyle.None;
                myPlayer.TextWindow.WindowState = WindowState.Maximized;
            }
        }

        #endregion Methods
    }
}
