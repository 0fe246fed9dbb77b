/*
 * Plays randomly chosen MP3 songs from the groups ticked in a checkbox list, either on demand or
 * automatically between a start and stop time of day. PlaySang fetches a song's bytes from
 * SangFactory and chains MemoryStream, Mp3FileReader, VolumeWaveProvider16 and WaveOut; when
 * WaveOut raises PlaybackStopped, PlayNext tears the chain down and starts another random song.
 * Played songs move to a second list so none repeats until the whole list has played. Four
 * DispatcherTimers drive the clock, the autoplay check, the progress bar and the peak meter.
 * StopPlaying is the one place the chain and the playback timers are released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace Songs
{
    /// <summary>
    /// Interaction logic for RandomWindow.xaml
    /// </summary>
    public partial class RandomWindow : Window
    {

        // Access Win32Methods
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        // Define constant values
        const uint MF_BYCOMMAND = 0x00000000;
        /// <summary>
        /// MF_BYCOMMAND is zero, so passing MF_GRAYED alone still makes EnableMenuItem treat
        /// SC_CLOSE as a command ID rather than a menu position.
        /// </summary>
        const uint MF_GRAYED = 0x00000001;

        const uint SC_CLOSE = 0xF060;  // SC_CLOSE (The Close Operation From The Maximize / Restore / Close Menu)

        /// <summary>
        /// The window handle exists only once the source is initialized, which is why the system
        /// menu is read here. Greying SC_CLOSE disables the title-bar close, so the window is meant
        /// to close through btnClose_Click, which stops playback and shows the main window.
        /// </summary>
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

        /// <summary>
        /// AutoPlaytimer polls CheckAutoplayStartStop; IsAutoplaying is true while the current time
        /// lies inside the chosen window and music has been started for it.
        /// </summary>
        private DispatcherTimer AutoPlaytimer;
        private DispatcherTimer Clocktimer;
        private bool IsAutoplaying;

        /// <summary>
        /// Playback chain for the current song: the raw MP3 bytes, the MemoryStream over them, the
        /// decoder, the volume stage and the output device. myWaveOut being null is how other
        /// methods tell that nothing is loaded.
        /// </summary>
        private byte[] myBytes;
        /// <summary>
        /// Default render endpoint, read once in Window_Loaded and used only to read the master
        /// peak level.
        /// </summary>
        private MMDevice myPlaybackDevice;
        private WaveOut myWaveOut;
        private WaveStream myMp3Stream;
        private VolumeWaveProvider16 myVolumeProvider;
        private System.IO.MemoryStream myStream;
        private DispatcherTimer Positiontimer;
        private DispatcherTimer Peaktimer;
        /// <summary>
        /// Songs not yet played in this round; null until LoadSongList first runs. myUsedSange
        /// collects the played ones and becomes the new mySange when mySange empties.
        /// </summary>
        private List<Models.BaggrundsSang> mySange;
        private List<Models.BaggrundsSang> myUsedSange;
        /// <summary>
        /// Two-digit strings shared by the start and stop comboboxes; StartAutoPlay converts the
        /// selected strings back to integers.
        /// </summary>
        private List<string> myHours;
        private List<string> myMinutes;
        /// <summary>
        /// Null until StartAutoPlay sets them and again after CancelAutoPlay; a lifted comparison
        /// with a null TimeSpan? is false, so no start or stop fires while they are unset.
        /// </summary>
        private TimeSpan? myStartTime;
        private TimeSpan? myStopTime;

        public RandomWindow()
        {
            this.InitializeComponent();

            // Variabler
            Title = "Songs " + Models.Global.AppVersion;
            // Shows the time at once so the clock is not blank during the first second before
            // Clocktimer ticks.
            txtClock.Text = DateTime.Now.ToString("HH:mm:ss");

            // Initialize timers
            InitializeTimers();

            // Initialize owner
            Owner = System.Windows.Application.Current.MainWindow;
        }

        private void AutoPlaytimer_Tick(object sender, EventArgs e)
        {
            CheckAutoplayStartStop();
        }

        private void btnCancelTimer_Click(object sender, RoutedEventArgs e)
        {
            btnTimer.IsChecked = false;
            StopPlaying();
            CancelAutoPlay();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            StopPlaying();
            Clocktimer.Stop();
            System.Windows.Application.Current.MainWindow.Show();
            Close();
        }

        /// <summary>
        /// The group checkboxes are locked while playing because LoadSongList builds the song list
        /// from them once; Play is swapped for Stop.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            lstCheckBoxe.IsEnabled = false;

            btnClose.Visibility = Visibility.Collapsed;
            btnPlay.Visibility = Visibility.Collapsed;
            btnStop.Visibility = Visibility.Visible;

            // Load song list
            LoadSongList();
        }

        /// <summary>
        /// Only enabled boxes are ticked, and CheckGrupper enables just the boxes matching the
        /// customer's groups.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox entry in lstCheckBoxe.Children)
            {
                if (entry.IsEnabled)
                {
                    entry.IsChecked = true;
                }
            }
        }

        private void btnSetTimer_Click(object sender, RoutedEventArgs e)
        {
            StartAutoPlay();
        }

        /// <summary>
        /// Checked opens the timer panel and dims and disables the other three panels so only the
        /// time selection is usable; unchecked cancels any armed autoplay.
        /// </summary>
        private void btnTimer_Click(object sender, RoutedEventArgs e)
        {
            // Ja ?
            if (btnTimer.IsChecked == true)
            {
                // Stop if playing
                StopPlaying();

                // Initialize timer settings
                SetTimeSelect();

                // Hide body and bottom
                panHeader.Opacity = 0.4;
                panHeader.IsEnabled = false;
                panBody.Opacity = 0.4;
                panBody.IsEnabled = false;
                panBottom.Opacity = 0.4;
                panBottom.IsEnabled = false;
                panTimer.Visibility = Visibility.Visible;
            }
            else
            {
                // Stop if playing
                StopPlaying();

                // Stop autoplay
                CancelAutoPlay();

            }
        }

        private void Clocktimer_Tick(object sender, EventArgs e)
        {
            txtClock.Text = DateTime.Now.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Fires when a song ends. StopPlaying unsubscribes before its own Stop call, so a manual
        /// stop does not chain into the next song.
        /// </summary>
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            PlayNext();
        }

        private void Peaktimer_Tick(object sender, EventArgs e)
        {
            // MasterPeakValue is scaled by 120 and rounded, so a peak of 0.5 shows as 60. Runs
            // every 10 ms while playing.
            Peakmeter.Value = (int)Math.Round(myPlaybackDevice.AudioMeterInformation.MasterPeakValue * 120);
        }

        private void Positiontimer_Tick(object sender, EventArgs e)
        {
            // Both are in seconds, matching the Maximum that PlaySang sets from the song's total
            // time.
            prgBar.Value = myMp3Stream.CurrentTime.TotalSeconds;
            txtPlayed.Text = myMp3Stream.CurrentTime.ToString(@"mm\:ss");
        }

        /// <summary>
        /// Seeks to where the thumb was released, then resumes output and the timers paused in
        /// prgBar_DragStarted.
        /// </summary>
        private void prgBar_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (myWaveOut == null) { return; }
            myMp3Stream.CurrentTime = TimeSpan.FromSeconds(prgBar.Value);
            myWaveOut.Play();
            Positiontimer.Start();
            Peaktimer.Start();
        }

        private void prgBar_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Positiontimer is stopped during a drag, so this shows the time under the thumb
            // instead of the playing position.
            txtPlayed.Text = TimeSpan.FromSeconds(prgBar.Value).ToString(@"mm\:ss");
        }

        /// <summary>
        /// Pausing and stopping the position timer keeps ticks from moving the bar back while the
        /// user drags it.
        /// </summary>
        private void prgBar_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (myWaveOut == null) { return; }
            myWaveOut.Pause();
            Positiontimer.Stop();
            Peaktimer.Stop();
        }

        private void slVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (myVolumeProvider == null) { return; }
            // A slider value of 50 gives a volume of 1.0 (unchanged level), and 25 gives 0.5.
            myVolumeProvider.Volume = ((float)slVolume.Value) / 50;
        }

        /// <summary>
        /// Enables the group checkboxes, captures the playback device for the peak meter and fills
        /// the time lists that SetTimeSelect later indexes into.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Set checkbox states for decorations
            CheckGrupper();

            // Get active playback device
            GetActivePlaybackDevice();

            // Fill tiem comboboxes
            FillTimevalues();
        }

        /// <summary>
        /// Returns the window to its normal state: stops the blink and the polling timer, clears
        /// the time window and restores the panels and the Play/Close buttons.
        /// </summary>
        private void CancelAutoPlay()
        {

            // Stop blink animation
            Storyboard myStoryboard = (Storyboard)FindResource("BlinkAnimation");
            myStoryboard.Stop();

            // Hide blink status text
            txtAutoplayStatus.Visibility = Visibility.Collapsed;

            // Stop AutoPlaytimer
            AutoPlaytimer.Stop();

            // Reset autoplay flag
            IsAutoplaying = false;

            // Clear timers
            myStartTime = null;
            myStopTime = null;

            // Show body and bottom
            panHeader.Opacity = 1;
            panHeader.IsEnabled = true;
            panBody.Opacity = 1;
            panBody.IsEnabled = true;
            panBottom.Opacity = 1;
            panBottom.IsEnabled = true;

            // Hide stop button
            btnStop.Visibility = Visibility.Collapsed;
            btnClose.Visibility = Visibility.Visible;
            btnPlay.Visibility = Visibility.Visible;

            panBottom.Visibility = Visibility.Visible;
            panTimer.Visibility = Visibility.Collapsed;

            // Change button content
            btnTimer.Content = "Automatisk start/stop";
        }

        /// <summary>
        /// Runs every five seconds, so start and stop happen up to five seconds late. With 08:00 to
        /// 16:00, a tick at 08:00:03 starts playback and a tick at 16:00:02 stops it. Equal start
        /// and stop times never start, because the time cannot be both at or after the start and
        /// before the stop.
        /// </summary>
        private void CheckAutoplayStartStop()
        {
            if (IsAutoplaying == false)
            {
                // We should start ?
                if (DateTime.Now.TimeOfDay >= myStartTime && DateTime.Now.TimeOfDay < myStopTime)
                {
                    // We should start !
                    IsAutoplaying = true;
                    txtAutoplayStatus.Foreground = new SolidColorBrush(Colors.Green);
                    txtAutoplayStatus.Text = "(afspiller)";

                    // Start playback
                    if (mySange == null)
                    {
                        // The first start builds the list, and LoadSongList plays its first song;
                        // later starts continue with the songs left in the round.
                        LoadSongList();
                    }
                    else
                    {
                        PlaySang();
                    }
                }
            }
            else
            {
                // We should stop ?
                if (DateTime.Now.TimeOfDay >= myStopTime)
                {
                    // We should stop !
                    IsAutoplaying = false;
                    // mySange is kept, so the next start resumes the same round.
                    StopPlaying();
                    txtAutoplayStatus.Foreground = new SolidColorBrush(Colors.Red);
                    txtAutoplayStatus.Text = "(pause)";
                }
            }
        }
    
        /// <summary>
        /// A checkbox belongs to a group when its name ends with an underscore and the group ID. A
        /// matching box is enabled and its tick is set from the group's IsEnabled flag; the inner
        /// loop stops at the first match.
        /// </summary>
        private void CheckGrupper()
        {
            foreach (Models.Gruppe entry in Models.Global.Kunde.Grupper)
            {
                foreach (CheckBox chk in lstCheckBoxe.Children)
                {
                    if (chk.Name.EndsWith("_" + entry.gruppeID.ToString()) == true)
                    {
                        // Found it !
                        chk.IsEnabled = true;
                        chk.IsChecked = entry.IsEnabled;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Hours run 00 to 24 (25 entries, so 24:00 can be chosen as a stop time) and minutes 00 to
        /// 55 in steps of five (12 entries).
        /// </summary>
        private void FillTimevalues()
        {
            // Create hours
            myHours = new List<string>();
            for (int i = 0; i <= 24; i++)
            {
                if (i < 10)
                {
                    myHours.Add("0" + i.ToString());
                }
                else
                {
                    myHours.Add(i.ToString());
                }
            }

            // Create minutes
            myMinutes = new List<string>();
            for (int i = 0; i < 60; i += 5)
            {
                if (i < 10)
                {
                    myMinutes.Add("0" + i.ToString());
                }
                else
                {
                    myMinutes.Add(i.ToString());
                }
            }

            // Add hours to comboboxes
            selStartHours.ItemsSource = myHours;
            selStartMinutes.ItemsSource = myMinutes;
            selStopHours.ItemsSource = myHours;
            selStopMinutes.ItemsSource = myMinutes;
        }

        private void GetActivePlaybackDevice()
        {
            MMDeviceEnumerator DevEnum = new MMDeviceEnumerator();
            // Takes the default output device for the multimedia role at load time.
            myPlaybackDevice = DevEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
        }

        /// <summary>
        /// Only Clocktimer starts here; StartAutoPlay starts AutoPlaytimer, and PlaySang starts the
        /// position and peak timers.
        /// </summary>
        private void InitializeTimers()
        {
            AutoPlaytimer = new DispatcherTimer();

            // Set timer interval - 5 seconds
            AutoPlaytimer.Interval = new TimeSpan(0, 0, 5);

            // Point to eventhandler
            AutoPlaytimer.Tick += AutoPlaytimer_Tick;

            Clocktimer = new DispatcherTimer();

            // Set timer interval - 1 second
            Clocktimer.Interval = new TimeSpan(0, 0, 0, 1);

            // Point to eventhandler
            Clocktimer.Tick += Clocktimer_Tick;

            // Start timer
            Clocktimer.Start();

            // Position timer
            Positiontimer = new DispatcherTimer();

            // Set timer interval - 1 second
            Positiontimer.Interval = new TimeSpan(0, 0, 0, 1);

            // Point to eventhandler
            Positiontimer.Tick += Positiontimer_Tick;

            // PeakValue timer
            Peaktimer = new DispatcherTimer();

            // Set timer interval - 10 milliseconds
            Peaktimer.Interval = new TimeSpan(0, 0, 0, 0, 10);

            // Point to eventhandler
            Peaktimer.Tick += Peaktimer_Tick;

        }

        /// <summary>
        /// Each checked box's Tag is converted to an int group ID. The round starts with an empty
        /// played list, and the first song starts at once.
        /// </summary>
        private void LoadSongList()
        {
            // Fetch checked checkbox ids
            List<int> myGroupIds = new List<int>();
            foreach (CheckBox entry in lstCheckBoxe.Children)
            {
                if (entry.IsChecked == true) { myGroupIds.Add(Convert.ToInt32(entry.Tag)); }
            }

            // Fetch songs
            using (var myFactory = new Factories.SangFactory())
            {
                mySange = myFactory.GetBaggrundsmusik(myGroupIds);

                // Initialize usedsange
                myUsedSange = new List<Models.BaggrundsSang>();
            }

            // Play first song
            PlaySang();
        }

        private void PlayNext()
        {
            // Stop playing
            StopPlaying();

            // Play next song
            PlaySang();
        }

        /// <summary>
        /// If the checked groups gave no songs, nothing is played, and the displayed time is left
        /// blank.
        /// </summary>
        private void PlaySang()
        {
            // Blank time
            txtPlayed.Text = "00:00";

            // No songs in the checked groups ?
            if (mySange.Count == 0) { return; }

            // Random song
            int myIndex = new Random().Next(0, mySange.Count);

            // Get bytes
            using (var myDb = new Factories.SangFactory())
            {
                // Each song's bytes are fetched only when it is chosen, so just one song's audio
                // is held in memory.
                myBytes = myDb.GetBaggrundsSang(mySange[myIndex].sangID, mySange[myIndex].gruppeID);
            }

            // Create stream
            myStream = new System.IO.MemoryStream(myBytes);
            myMp3Stream = new Mp3FileReader(myStream);

            // Total time
            txtDuration.Text = myMp3Stream.TotalTime.ToString(@"mm\:ss");
            txtPlayed.Text = "00:00";

            // ProgressBar
            prgBar.Maximum = myMp3Stream.TotalTime.TotalSeconds;
            prgBar.Value = 0;

            // Create Volume provider
            myVolumeProvider = new VolumeWaveProvider16(myMp3Stream);
            // The current slider value is applied so a new song keeps the volume the user set.
            myVolumeProvider.Volume = ((float)slVolume.Value) / 50;

            // Create player
            myWaveOut = new WaveOut();
            // Subscribed before Play so the end of this song triggers PlayNext.
            myWaveOut.PlaybackStopped += OnPlaybackStopped;
            myWaveOut.Init(myVolumeProvider);

            // Play
            myWaveOut.Play();

            // Activate timers
            Positiontimer.Start();
            Peaktimer.Start();

            // Set song title
            txtTitle.Text = mySange[myIndex].titel;

            // Move song to usedsange
            myUsedSange.Add(mySange[myIndex]);

            // Remove from songlist
            mySange.RemoveAt(myIndex);

            // Empty list ?
            if (mySange.Count == 0)
            {
                // Reset lists
                mySange = myUsedSange;
                myUsedSange = new List<Models.BaggrundsSang>();
            }
        }

        /// <summary>
        /// Rounds the current time up to the next five-minute mark for the start selection. At
        /// 14:37 the remainder is 2, so 3 minutes are added, giving 14:40. At 14:58 adding 2
        /// minutes rolls to 15:00, which is why the hour is also taken from the shifted time. At
        /// 14:35 the remainder is 0, nothing is added and 14:35 is kept.
        /// </summary>
        private void SetTimeSelect()
        {
            // Get curtime
            int myModulo = DateTime.Now.Minute % 5;
            int myMinuteindex;

            if (myModulo == 0)
            {
                myMinuteindex = DateTime.Now.Minute;
            }
            else
            {
                myMinuteindex = DateTime.Now.AddMinutes(5 - myModulo).Minute;
            }

            // Convert to string
            string mySelectedMinute = myMinuteindex.ToString();

            // Check for leading zero
            if (myMinuteindex < 10) { mySelectedMinute = "0" + myMinuteindex.ToString(); }

            // Set current time
            selStartHours.SelectedIndex = myHours.IndexOf(DateTime.Now.AddMinutes((5 - myModulo) % 5).Hour.ToString("00"));
            selStartMinutes.SelectedIndex = myMinutes.IndexOf(mySelectedMinute);

            // Set end time
            selStopHours.SelectedIndex = myHours.Count() - 1;
            selStopMinutes.SelectedIndex = 0;
        }

        /// <summary>
        /// The selected strings parse to hours and minutes, so "08" and "05" give 08:05. A stop
        /// time equal to the start passes the check but never starts playback.
        /// </summary>
        private void StartAutoPlay()
        {

            myStartTime = new TimeSpan(
                Convert.ToInt32(selStartHours.SelectedItem),
                Convert.ToInt32(selStartMinutes.SelectedItem),
                0);

            myStopTime = new TimeSpan(
                Convert.ToInt32(selStopHours.SelectedItem),
                Convert.ToInt32(selStopMinutes.SelectedItem),
                0);

            // A couple of sanity checks
            if (myStopTime < myStartTime)
            {
                // If the box returns OK, focus moves to the stop hour and autoplay is not started,
                // leaving the timer panel open.
                if (MessageBox.Show("Sluttidspunktet ligger før starttidspunktet...", "Fejl!",
                    MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    selStopHours.Focus();
                    return;
                }
            }

            // Enter settings
            var myValue = new StringBuilder(selStartHours.SelectedItem.ToString());
            myValue.Append(":");
            myValue.Append(selStartMinutes.SelectedItem.ToString());
            myValue.Append(" til ");
            myValue.Append(selStopHours.SelectedItem.ToString());
            myValue.Append(":");
            myValue.Append(selStopMinutes.SelectedItem.ToString());

            // Show status blink
            txtAutoplayStatus.Foreground = new SolidColorBrush(Colors.Red);
            txtAutoplayStatus.Text = "(pause)";
            txtAutoplayStatus.Visibility = Visibility.Visible;
            Storyboard myStoryboard = (Storyboard)FindResource("BlinkAnimation");
            myStoryboard.Begin();

            // Update button
            btnTimer.Content = myValue.ToString();

            // Restore main elements
            panHeader.Opacity = 1;
            panHeader.IsEnabled = true;
            panBody.Opacity = 1;
            panBody.IsEnabled = true;
            panBottom.Opacity = 1;
            panBottom.IsEnabled = true;
            // The bottom panel is hidden while autoplay is armed and is shown again by
            // CancelAutoPlay.
            panBottom.Visibility = Visibility.Collapsed;
            panTimer.Visibility = Visibility.Collapsed;

            // Start autoplay
            AutoPlaytimer.Start();
        }

        /// <summary>
        /// Does nothing when no song is loaded.
        /// </summary>
        private void StopPlaying()
        {
            if (myWaveOut != null)
            {
                // Stop timers
                Positiontimer.Stop();
                prgBar.Value = 0;
                Peaktimer.Stop();
                Peakmeter.Value = 0;

                // Stop playing
                myWaveOut.PlaybackStopped -= OnPlaybackStopped;
                myWaveOut.Stop();

                // Dispose
                myStream.Dispose();
                myStream = null;
                myWaveOut.Dispose();
                myWaveOut = null;
                myMp3Stream.Dispose();
                myMp3Stream = null;

                // Reset labels
                txtPlayed.Text = "00:00";
                txtDuration.Text = "00:00";
                txtTitle.Text = "Afventer opstart...";
            }
        }
    }
}
