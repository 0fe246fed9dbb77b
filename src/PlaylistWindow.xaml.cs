/*
 * Lists playlists, plays a playlist song by song with its own SongPlayer, and creates, edits or
 * deletes playlists. Global.presentPlaylist holds the selected playlist. PlaylistFactory's delete,
 * add and update calls take no arguments and are made only after that field is set. Editing works
 * on the mySongs copy, so Cancel discards changes; Save renumbers the songs and writes them back.
 * Each factory call is followed by ShowError. On close, playback stops and the owner window is
 * shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Songs.Factories;
using Songs.Models;

namespace Songs
{
    public partial class PlaylistWindow : Window
    {
        /// <summary>
        /// Static, so a later window instance reopens the text window at the same place.
        /// </summary>
        private static Point? myTextPosition;
        private SongPlayer myPlayer;
        /// <summary>
        /// Working copy of the playlist's songs while editing; it is assigned only in StartEdit.
        /// </summary>
        private List<Sang> mySongs;
        /// <summary>
        /// Chooses between adding and updating on Save.
        /// </summary>
        private bool myIsNew;
        /// <summary>
        /// Index into Global.presentPlaylist.Songs of the song now playing.
        /// </summary>
        private int myPlayIndex;

        public PlaylistWindow(Window theParent)
        {
            InitializeComponent();
            Owner = theParent;
            Title = "Songs " + Global.AppVersion;
        }

        #region Events

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Adds every selected song; the same song can be added more than once. The refresh is
            // needed because a plain List raises no change notifications.
            mySongs.AddRange(lstSange.SelectedItems.Cast<Sang>());
            lstSongs.Items.Refresh();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            EndEdit();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (Global.presentPlaylist != null &&
                MessageBox.Show("Vil du slette playlisten '" + Global.presentPlaylist.navn + "'?", "Slet playliste",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                PlaylistFactory playlistFactory = new PlaylistFactory();
                playlistFactory.DeletePlaylist();
                ShowError(playlistFactory);
                FillPlaylists();
            }
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            MoveSong(1);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (Global.presentPlaylist != null)
            {
                myIsNew = false;
                StartEdit();
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // The next line requires Global.presentPlaylist to be non-null after this call.
            new PlaylistFactory().CreateNewPlaylist();
            Global.presentPlaylist.navn = "Ny playliste";
            myIsNew = true;
            StartEdit();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (Global.presentPlaylist != null && Global.presentPlaylist.Songs.Count > 0)
            {
                btnPlay.Visibility = Visibility.Collapsed;
                btnStop.Visibility = Visibility.Visible;
                // Starts at the selected song, or at the first song when nothing is selected (-1
                // becomes 0).
                myPlayIndex = Math.Max(lstSongs.SelectedIndex, 0);
                PlaySong();
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // A null or missing selection removes nothing.
            mySongs.Remove(lstSongs.SelectedItem as Sang);
            lstSongs.Items.Refresh();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtNavn.Text))
            {
                MessageBox.Show("Playlisten skal have et navn...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand);
                txtNavn.Focus();
                return;
            }
            // Order numbers are 1-based positions; for example, songs [A, B, C] get 1, 2 and 3.
            for (int S = 0; S < mySongs.Count; S++)
            {
                mySongs[S].sangOrder = S + 1;
            }
            Global.presentPlaylist.navn = txtNavn.Text;
            Global.presentPlaylist.Songs = mySongs;

            PlaylistFactory playlistFactory = new PlaylistFactory();
            if (myIsNew)
            {
                playlistFactory.AddNewPlaylist();
            }
            else
            {
                // The change timestamp is set only when updating an existing playlist.
                Global.presentPlaylist.changedato = DateTime.Now;
                playlistFactory.UpdatePlayList();
            }
            ShowError(playlistFactory);
            // Captured before EndEdit, because refilling the playlist list can change the
            // selection and with it Global.presentPlaylist. The saved playlist is then reselected
            // by ID in the fresh list.
            int playlistID = Global.presentPlaylist.playlistID;
            EndEdit();
            lstPlaylists.SelectedItem = (lstPlaylists.ItemsSource as List<Playlist>)?.FirstOrDefault(P => P.playlistID == playlistID);
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            StopPlaying();
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            MoveSong(-1);
        }

        private void lstPlaylists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StopPlaying();
            // The selection drives Global.presentPlaylist. Its songs are fetched again on each
            // selection, and a null result becomes an empty list so playback and editing can count
            // them.
            Global.presentPlaylist = lstPlaylists.SelectedItem as Playlist;
            if (Global.presentPlaylist != null)
            {
                PlaylistFactory playlistFactory = new PlaylistFactory();
                Global.presentPlaylist.Songs = playlistFactory.GetSongs(Global.presentPlaylist.playlistID) ?? new List<Sang>();
                ShowError(playlistFactory);
            }
            txtNavn.Text = Global.presentPlaylist?.navn;
            lstSongs.ItemsSource = Global.presentPlaylist?.Songs;
        }

        private void Player_SongEnded(object sender, EventArgs e)
        {
            // Advances to the next song. After the last one, playback stops and the buttons reset.
            myPlayIndex++;
            if (myPlayIndex < Global.presentPlaylist.Songs.Count)
            {
                PlaySong();
            }
            else
            {
                StopPlaying();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            myPlayer?.Stop();
            // The opener hid itself before showing this window, so it is shown again here.
            Owner.Show();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            myPlayer = new SongPlayer(this, myTextPosition);
            myPlayer.SongEnded += Player_SongEnded;
            lstSange.ItemsSource = Global.Sange;
            FillPlaylists();
        }

        #endregion Events

        #region Methods

        private void EndEdit()
        {
            panEdit.Visibility = Visibility.Collapsed;
            lstSange.Visibility = Visibility.Collapsed;
            txtNavn.IsEnabled = false;
            lstPlaylists.IsEnabled = true;
            panButtons.IsEnabled = true;
            FillPlaylists();
        }

        private void FillPlaylists()
        {
            PlaylistFactory playlistFactory = new PlaylistFactory();
            lstPlaylists.ItemsSource = playlistFactory.GetPlaylists();
            ShowError(playlistFactory);
        }

        private void MoveSong(int theStep)
        {
            int index = lstSongs.SelectedIndex;
            // Rejects moves past either end; for example, index 0 with step -1 or the last index
            // with step +1 does nothing.
            if (index >= 0 && index + theStep >= 0 && index + theStep < mySongs.Count)
            {
                Sang sang = mySongs[index];
                mySongs.RemoveAt(index);
                mySongs.Insert(index + theStep, sang);
                lstSongs.Items.Refresh();
                // Reselecting the moved song lets repeated clicks keep moving the same song.
                lstSongs.SelectedIndex = index + theStep;
            }
        }

        private void PlaySong()
        {
            // Playback uses the playlist's own Sang objects and their bytes, not the editing copy.
            Sang sang = Global.presentPlaylist.Songs[myPlayIndex];
            lstSongs.SelectedIndex = myPlayIndex;
            txtTitle.Text = sang.titel;
            myPlayer.Play(sang, sang.bytes);
        }

        public void SetWindowPosition()
        {
            myTextPosition = new Point(myPlayer.TextWindow.Left, myPlayer.TextWindow.Top);
        }

        private void ShowError(PlaylistFactory thePlaylistFactory)
        {
            if (thePlaylistFactory.Error != null)
            {
                new ErrorWindow(thePlaylistFactory.Error).ShowDialog();
            }
        }

        private void StartEdit()
        {
            StopPlaying();
            // A copy, so Cancel leaves the saved song list untouched. The Sang objects themselves
            // are shared, not copied.
            mySongs = new List<Sang>(Global.presentPlaylist.Songs);
            lstSongs.ItemsSource = mySongs;
            txtNavn.Text = Global.presentPlaylist.navn;
            txtNavn.IsEnabled = true;
            lstPlaylists.IsEnabled = false;
            // The playlist list and main buttons are locked, so Global.presentPlaylist cannot
            // change during an edit.
            panButtons.IsEnabled = false;
            panEdit.Visibility = Visibility.Visible;
            lstSange.Visibility = Visibility.Visible;
            txtNavn.Focus();
        }

        private void StopPlaying()
        {
            myPlayer?.Stop();
            // Also clears the lyrics and title, which MainWindow's StopPlaying does not do.
            myPlayer?.TextWindow.ClearText();
            txtTitle.Text = "";
            btnStop.Visibility = Visibility.Collapsed;
            btnPlay.Visibility = Visibility.Visible;
        }

        #endregion Methods
    }
}
