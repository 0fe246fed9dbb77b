/*
 * Copies songs from DatabaseFactory into the local SQLite table Sange on a BackgroundWorker while
 * showing progress. Window_Loaded sizes the progress bar from numSongs and starts the worker.
 * DoWork pages through the songs of each enabled group in Global.Kunde.Grupper and upserts them
 * inside one transaction. It then stamps Admin.changesdato and commits. ProgressChanged updates
 * the text and bar on the UI thread. RunWorkerCompleted shows an ErrorWindow on failure or a
 * success message on success. btnStop requests cancellation, and btnClose refreshes the MainWindow
 * owner's list before showing it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

using Songs.Factories;
using Songs.Models;

namespace Songs
{
    public partial class GetNewSongsWindow : Window
    {
        /// <summary>
        /// The caller's count of new songs. It sets the bar maximum and the success message;
        /// nothing here counts it from the source.
        /// </summary>
        int numSongs;
        BackgroundWorker myWorker;

        public GetNewSongsWindow(int numNewSongs, Window theParent)
        {
            InitializeComponent();
            numSongs = numNewSongs;
            Owner = theParent;
            Title = "Songs " + Global.AppVersion;
        }
        /// <summary>
        /// Owner must be a MainWindow. With any other owner, the as cast yields null and the
        /// RefreshSange call throws NullReferenceException.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            (Owner as MainWindow).RefreshSange();
            this.Close();
            Owner.Show();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            prgBar.Value = 0;
            // Every ReportProgress call adds one to prgBar.Value, whatever its number. The bar
            // therefore counts reports: one at the start, one per song, and two per fetched page.
            // On success, RunWorkerCompleted sets it to full.
            prgBar.Maximum = numSongs * 2;
            myWorker = new BackgroundWorker();
            myWorker.WorkerReportsProgress = true;
            myWorker.WorkerSupportsCancellation = true;
            myWorker.DoWork += new DoWorkEventHandler(myWorker_DoWork);
            myWorker.ProgressChanged += new ProgressChangedEventHandler(myWorker_ProgressChanged);
            myWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myWorker_RunWorkerCompleted);
            myWorker.RunWorkerAsync(numSongs);
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Er du helt sikker på, at du vil afbryde?" + Environment.NewLine + "Hvis du gør det skal får du tilbuddet næste gang...", "Advarsel!", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // CancelAsync only sets CancellationPending. DoWork checks it before each group
                // and each song, so an insert already under way finishes first.
                myWorker.CancelAsync();
            }
        }

        #region Background worker

        /// <summary>
        /// Runs on a worker thread, so it touches no controls. It talks to the UI only through
        /// ReportProgress and e.Result, which is null on success and an ErrorMessage on failure.
        /// </summary>
        void myWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ErrorMessage theError = null;
            DatabaseFactory myDataFactory = new DatabaseFactory();
            SQLiteFactory mySQLiteFactory = new SQLiteFactory();
            try
            {
                int totalSongs = myDataFactory.CountSongs();

                // totalSongs goes in as the progress number. ProgressChanged changes the text only
                // for 2, 5 and 6, so this report just advances the bar by one.
                myWorker.ReportProgress(totalSongs, "Henter Sange...");
                int sumtake = 0;
                int take = 0;
                int numberOfSongs = 0;
                int lastSongID = 0;
                List<Sang> theSongs = null;

                // An upsert: when a row with the same (sangID, gruppeID) exists, only bytes, the
                // tekst columns and the flip columns are replaced, and usbID, titel and filtype
                // keep their stored values. SQLite needs a unique index or key on those two
                // columns for this ON CONFLICT target.
                string cmd = "INSERT INTO Sange (sangID, gruppeID, usbID, titel, filtype, bytes, tekst, tekst2, tekst3, flip, flip2) VALUES (@sangID, @gruppeID, @usbID, @titel, @filtype, @bytes, @tekst, @tekst2, @tekst3, @flip, @flip2) ON CONFLICT (sangID, gruppeID) DO UPDATE SET bytes=@bytes, tekst=@tekst, tekst2=@tekst2, tekst3=@tekst3, flip=@flip, flip2=@flip2";
                // Every parameter is registered once here; the per-song loop only changes values
                // through SetParamValue.
                mySQLiteFactory.AddParameter("sangID", 0);
                mySQLiteFactory.AddParameter("gruppeID", 0);
                mySQLiteFactory.AddParameter("usbID", 0);
                mySQLiteFactory.AddParameter("titel", null);
                mySQLiteFactory.AddParameter("filtype", null);
                mySQLiteFactory.AddParameter("bytes", null);
                mySQLiteFactory.AddParameter("tekst", null);
                mySQLiteFactory.AddParameter("tekst2", null);
                mySQLiteFactory.AddParameter("tekst3", null);
                mySQLiteFactory.AddParameter("flip", null);
                mySQLiteFactory.AddParameter("flip2", null);

                // One transaction covers all groups plus the changesdato update, so they commit
                // together or the catch rolls them back.
                mySQLiteFactory.BeginTransaction();

                foreach (Gruppe theGroup in Global.Kunde.Grupper)
                {
                    // A stop request between groups rolls back everything inserted so far.
                    if (myWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        mySQLiteFactory.RollBackTransaction();
                        mySQLiteFactory.Dispose();
                        return;
                    }
                    // Disabled groups are skipped entirely; none of their songs are counted or
                    // fetched.
                    if (theGroup.IsEnabled)
                    {
                        numberOfSongs = myDataFactory.CountSongsInGroup(theGroup.gruppeID);
                        take = 0;
                        lastSongID = 0;

                        // Pages by cursor: GetSongs gets the group and the last sangID of the
                        // previous page, and the loop ends when take reaches the group's count.
                        // For a count of 250 with pages of 100, 100 and 50, take goes 100, 200,
                        // 250. An empty page makes theSongs[Count - 1] throw, which the catch
                        // turns into a rollback and an ErrorMessage.
                        while (take < numberOfSongs)
                        {
                            myWorker.ReportProgress(5, "Henter flere sange...");
                            theSongs = myDataFactory.GetSongs(theGroup.gruppeID, lastSongID);
                            foreach (Sang theSong in theSongs)
                            {
                                // Checked before every song, so a stop request takes effect within
                                // one insert.
                                if (myWorker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    mySQLiteFactory.Dispose();
                                    return;
                                }

                                mySQLiteFactory.SetCommandText(cmd);

                                myWorker.ReportProgress(2, "Indsætter sangen " + theSong.titel + "...");
                                mySQLiteFactory.SetParamValue("sangID", theSong.sangID);
                                mySQLiteFactory.SetParamValue("gruppeID", theSong.gruppeID);
                                mySQLiteFactory.SetParamValue("usbID", theSong.usbID);
                                mySQLiteFactory.SetParamValue("titel", theSong.titel);
                                mySQLiteFactory.SetParamValue("filtype", theSong.filtype);
                                mySQLiteFactory.SetParamValue("bytes", theSong.bytes);
                                // A null field is written as DBNull.Value so the column gets SQL
                                // NULL.
                                if (theSong.tekst != null)
                                {
                                    mySQLiteFactory.SetParamValue("tekst", theSong.tekst);
                                }
                                else
                                {
                                    mySQLiteFactory.SetParamValue("tekst", DBNull.Value);
                                }
                                // flip is written only when tekst2 exists; otherwise it becomes
                                // NULL even if theSong.flip has a value. flip2 follows tekst3 the
                                // same way.
                                if (theSong.tekst2 != null)
                                {
                                    mySQLiteFactory.SetParamValue("flip", theSong.flip);
                                    mySQLiteFactory.SetParamValue("tekst2", theSong.tekst2);
                                }
                                else
                                {
                                    mySQLiteFactory.SetParamValue("flip", DBNull.Value);
                                    mySQLiteFactory.SetParamValue("tekst2", DBNull.Value);
                                }
                                if (theSong.tekst3 != null)
                                {
                                    mySQLiteFactory.SetParamValue("flip2", theSong.flip2);
                                    mySQLiteFactory.SetParamValue("tekst3", theSong.tekst3);
                                }
                                else
                                {
                                    mySQLiteFactory.SetParamValue("flip2", DBNull.Value);
                                    mySQLiteFactory.SetParamValue("tekst3", DBNull.Value);
                                }
                                mySQLiteFactory.SubmitChanges();

                            }
                            take = take + theSongs.Count;
                            sumtake = sumtake + theSongs.Count;
                            // The last song's sangID becomes the cursor for the next GetSongs
                            // call.
                            lastSongID = theSongs[theSongs.Count - 1].sangID;
                            // Carries the running total sumtake, but the handler for 6 shows fixed
                            // text and ignores it.
                            myWorker.ReportProgress(6, sumtake);
                        }
                    }
                }
                // Runs once after all groups, inside the same transaction, stamping local time.
                mySQLiteFactory.SetCommandText("UPDATE Admin SET changesdato=@changesdato");
                mySQLiteFactory.AddParameter("changesdato", DateTime.Now);
                mySQLiteFactory.SubmitChanges();
                mySQLiteFactory.CommitTransaction();
            }
            catch (Exception myException)
            {
                // The exception is not rethrown. It is packed into an ErrorMessage returned
                // through e.Result, so RunWorkerCompleted reports it.
                mySQLiteFactory.RollBackTransaction();
                theError = new ErrorMessage();
                theError.Message = myException.Message.ToString();
                theError.StackTrace = myException.StackTrace.ToString();
                theError.Entity = "GetNewSongsWindow";
                theError.Function = "BackgroundWorker";
                theError.Date = DateTime.Now;
                theError.brugerid = Global.Kunde.kundeID;
            }
            finally
            {
                // Runs on every path, including the early returns after cancellation.
                myDataFactory.Dispose();
                mySQLiteFactory.Dispose();
            }
            e.Result = theError;
        }
        void myWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports 2 and 5 show their UserState text, and 6 shows fixed text. Any other number,
            // such as the first totalSongs report, leaves the text unchanged.
            switch (e.ProgressPercentage)
            {
                case 2:
                    txtProgress.Text = e.UserState.ToString();
                    break;
                case 5:
                    txtProgress.Text = e.UserState.ToString();
                    break;
                case 6:
                    txtProgress.Text = "Henter flere sange...";
                    break;
                default:
                    break;
            }
            prgBar.Value += 1;
        }

        void myWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After a cancel nothing is shown and the bar stays where it stopped; the window stays
            // open until btnClose.
            if (e.Cancelled) return;
            if (e.Result is ErrorMessage)
            {
                txtProgress.Text = "Noget gik galt - prøv igen...";
                txtProgress.FontWeight = FontWeights.Bold;
                txtProgress.Foreground = new SolidColorBrush(Colors.Red);
                ErrorWindow wnd = new ErrorWindow(e.Result as ErrorMessage);
                wnd.ShowDialog();
            }
            else
            {
                // On success the bar is filled and the message uses numSongs, the caller's number,
                // not the count actually copied.
                prgBar.Value = numSongs * 2;
                txtProgress.Text = numSongs.ToString("N0") + " sange blev hentet og lagt i databasen...";
                txtProgress.FontWeight = FontWeights.Bold;
                txtProgress.Foreground = new SolidColorBrush(Colors.Green);
                // A fresh DateTime.Now, taken slightly later than the value written to Admin, so
                // the two can differ by a moment.
                Global.Kunde.changesdato = DateTime.Now;
                using (SangFactory mySangFactory = new SangFactory())
                {
                    mySangFactory.GetSange();
                }
            }
        }

        #endregion

    }
}
