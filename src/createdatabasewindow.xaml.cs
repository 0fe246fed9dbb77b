/*
 * Runs first-time setup for this installation. The user logs in against the remote account store,
 * and the machine name is checked against the customer's licence count. A BackgroundWorker then
 * builds a fresh local SQLite file from the remote scripts, songs, groups, postal codes, customer
 * record and PC list. DoWork reports coded progress to ProgressChanged on the UI thread and
 * returns either null or an ErrorMessage. RunWorkerCompleted then opens the main window, shows the
 * error, or deletes the partial database and exits. The shared myWorker field must be created by
 * CreateDatabase before Stop can cancel it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Songs.Factories;
using Songs.Models;
using SQLiteFactory = Songs.Factories.SQLiteFactory;

namespace Songs
{
    public partial class CreateDatabaseWindow : Window
    {
        /// <summary>
        /// PC names registered for the customer, loaded by LoginUser and read by AllowInstall;
        /// DoWork fetches its own fresh list for the PCnavne table.
        /// </summary>
        private List<PCnavn> myPCer;
        /// <summary>
        /// Created only in CreateDatabase, so btnStop_Click relies on the create panel being shown
        /// only after that call.
        /// </summary>
        private BackgroundWorker myWorker;
        /// <summary>
        /// Win32 flags for EnableMenuItem: identify the item by command ID, and grey it out;
        /// SC_CLOSE is the system menu's Close command.
        /// </summary>
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        private const uint SC_CLOSE = 0xF060;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// The window handle exists only from SourceInitialized on, so greying the Close item
        /// cannot happen in the constructor; disabling SC_CLOSE also disables the title-bar close
        /// button, leaving Cancel and Stop as the only exits.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var hwnd = new WindowInteropHelper(this).Handle;
            IntPtr hMenu = GetSystemMenu(hwnd, false);
            // GetSystemMenu can return a null handle, and EnableMenuItem is then skipped.
            if (hMenu != IntPtr.Zero)
            {
                EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
            }
        }

        public CreateDatabaseWindow()
        {
            InitializeComponent();
            txtEmail.Focus();
            this.Title = "Songs " + Global.AppVersion;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel quits the whole application, not just this window, since no database exists
            // yet.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Each step gates the next: field check, remote login, licence check, then the background
        /// build. A failed licence check ends the application, while a failed login clears both
        /// fields for another try.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (CheckFields())
            {
                if (LoginUser())
                {
                    if (AllowInstall())
                    {
                        CreateDatabase();
                    }
                    else
                    {
                        Application.Current.Shutdown();
                    }
                }
                else
                {
                    if (MessageBox.Show("Forkert brugernavn eller password!" + Environment.NewLine + "Prøv igen...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Stop) == MessageBoxResult.OK)
                    {
                        txtEmail.Clear();
                        txtPassword.Clear();
                        txtEmail.Focus();
                    }
                }
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Er du helt sikker på, at du vil afbryde?" + Environment.NewLine + "Hvis du gør det skal du starte forfra næste gang...", "Advarsel!", 
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                myWorker.CancelAsync();
            }
        }

        private void txtEmail_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter in the email box only moves focus when something has been typed; the
            // three-character minimum is enforced later by CheckFields.
            if( e.Key == Key.Return && txtEmail.Text.Length > 0)
            {
                txtPassword.Focus();
            }
        }

        private void txtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the password box requires at least 5 characters before logging in,
                // whereas clicking the login button goes through CheckFields, which requires only
                // 1.
                if (txtPassword.Password.Length < 5)
                {
                    if (MessageBox.Show("Password skal være på mindst 5 karakterer...", "Fejl!", 
                                        MessageBoxButton.OK, MessageBoxImage.Stop) == MessageBoxResult.OK)
                    {
                        txtPassword.Focus();
                    }
                }
                else
                {
                    // The sender and event args are passed as null; btnLogin_Click does not read
                    // either.
                    btnLogin_Click(null, null);
                }
            }
        }

        private bool CheckFields()
        {
            // Because && short-circuits, the message box appears only when the email is shorter
            // than 3 characters; with OK as the only button the branch then returns false.
            if (txtEmail.Text.Length < 3 && MessageBox.Show("Du skal angive en Email...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Stop) == MessageBoxResult.OK)
            {
                txtEmail.Focus();
                return false;
            }
            if (txtPassword.Password.Length < 1 && MessageBox.Show("Du skal angive et Password...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Stop) == MessageBoxResult.OK)
            {
                txtPassword.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Swaps the login panel for the progress panel and starts the worker. Cancellation support
        /// lets btnStop_Click request a stop, and progress reporting drives
        /// myWorker_ProgressChanged.
        /// </summary>
        private void CreateDatabase()
        {
            panLogin.Visibility = Visibility.Hidden;
            panCreate.Visibility = Visibility.Visible;
            myWorker = new BackgroundWorker();
            myWorker.WorkerReportsProgress = true;
            myWorker.WorkerSupportsCancellation = true;
            myWorker.DoWork += new DoWorkEventHandler(myWorker_DoWork);
            myWorker.ProgressChanged += new ProgressChangedEventHandler(myWorker_ProgressChanged);
            myWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myWorker_RunWorkerCompleted);
            myWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Success is read from the shared Global.Kunde, which DatabaseFactory.LoginUser is
        /// expected to fill on a match; the PC list is fetched only on success, through the same
        /// factory, before it is disposed.
        /// </summary>
        private bool LoginUser()
        {
            using (DatabaseFactory myData = new DatabaseFactory())
            {
                myData.LoginUser(txtEmail.Text, txtPassword.Password);
                if (Global.Kunde == null)
                {
                    return false;
                }
                else
                {
                    myPCer = myData.GetPCnavne();
                }
            }

            return true;
        }

        private bool AllowInstall()
        {
            bool allow = true;

            // Machine names are compared case-insensitively, and FirstOrDefault yields null when
            // this PC is not registered.
            PCnavn thisPC = myPCer.Where(P => P.pcnavn.ToLower() == Environment.MachineName.ToLower()).FirstOrDefault();
            // A registered, enabled PC may always install. An unregistered PC may install only
            // while registrations are below the subscription count: with abonnementer 3 and 2 PCs
            // listed it passes, and with 3 listed it falls through. A registered but disabled PC
            // also falls through to the licence message.
            if( thisPC != null && thisPC.IsEnabled == true)
            {
                allow = true;
            }
            else if( thisPC == null && myPCer.Count < Global.Kunde.abonnementer)
            {
                allow = true;
            }
            else if (MessageBox.Show("Dette program er allerede installeret på det antal maskiner du har licenser til." + Environment.NewLine +
                    "Kontakt Nordlyd Support på telefon 0000 0000...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Stop) == MessageBoxResult.OK)
            {
                allow = false;
            }

            return allow;
        }

        /// <summary>
        /// Runs on the worker thread, so it touches no controls and talks to the UI only through
        /// ReportProgress. Anything thrown outside the inner try reaches RunWorkerCompleted as
        /// e.Error; failures inside it are returned as an ErrorMessage in e.Result instead.
        /// </summary>
        private void myWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ErrorMessage myError = null;
            List<PCnavn> PCer = null;

            // Create the database-folder, if it doesn't exist...
            myWorker.ReportProgress(0, "databasen...");
            if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "nordlyd")) == false)
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "nordlyd"));
            }
            // Creates an empty database file at Global.DBFileName for the scripts below to fill.
            SQLiteConnection.CreateFile(Global.DBFileName);

            // Open a new connection to sqlite and get the sql-scripts from mysql...
            using (DatabaseFactory myDatabase = new DatabaseFactory())
            {
                // GetGrupper is called for its effect; the loops below read the groups from
                // Global.Kunde.Grupper.
                myDatabase.GetGrupper(Global.Kunde.kundeID);
                PCer = myDatabase.GetPCnavne();
                using (SQLiteFactory mySQLiteData = new SQLiteFactory())
                {
                    try
                    {
                        // Schema scripts run one by one before BeginTransaction, so they are not
                        // part of the rollback done on cancel or error.
                        List<SqlScript> myScripts = myDatabase.GetScripts();
                        foreach (SqlScript myScript in myScripts)
                        {
                            myWorker.ReportProgress(0, myScript.navn);
                            mySQLiteData.SetCommandText(myScript.sql);
                            mySQLiteData.SubmitChanges();
                        }

                        // Now get the songs, grupper, ponr and admin-info...
                        int count = myDatabase.CountSongs();
                        // Code 7 carries the total song count, which ProgressChanged uses to size
                        // the progress bar.
                        myWorker.ReportProgress(7, count);

                        int take = 0;
                        int sumtake = 0;
                        int numberOfSongs = 0;
                        int lastSongID = 0;
                        List<Sang> mySange = null;

                        // INSERT OR IGNORE skips a row that would break a table constraint instead
                        // of aborting the whole transaction.
                        string sqlText = "INSERT OR IGNORE INTO Sange (sangID, gruppeID, usbID, titel, filtype, bytes, tekst, tekst2, tekst3, flip, flip2) " +
                                        "VALUES (@sangID, @gruppeID, @usbID, @titel, @filtype, @bytes, @tekst, @tekst2, @tekst3, @flip, @flip2)";
                        string subText = "INSERT OR IGNORE INTO SangeOgGrupper (sangID, gruppeID) VALUES (@sangID, @gruppeID)";

                        // Parameters are added once with placeholder values, and each row then
                        // only updates them with SetParamValue. The Sange and SangeOgGrupper
                        // statements share the sangID and gruppeID values set for the current
                        // song.
                        mySQLiteData.AddParameter("sangID", 0);
                        mySQLiteData.AddParameter("gruppeID", 0);
                        mySQLiteData.AddParameter("usbID", 0);
                        mySQLiteData.AddParameter("titel", null);
                        mySQLiteData.AddParameter("filtype", null);
                        mySQLiteData.AddParameter("bytes", null);
                        mySQLiteData.AddParameter("tekst", null);
                        mySQLiteData.AddParameter("tekst2", null);
                        mySQLiteData.AddParameter("tekst3", null);
                        mySQLiteData.AddParameter("flip", null);
                        mySQLiteData.AddParameter("flip2", null);

                        // Everything from the first song insert to the PC list commits together at
                        // CommitTransaction.
                        mySQLiteData.BeginTransaction();
                        foreach (Gruppe myGruppe in Global.Kunde.Grupper)
                        {
                            // Cancellation is checked before each group and before each song. On
                            // cancel it rolls back, disposes the SQLite factory early and sets
                            // e.Cancel, which RunWorkerCompleted turns into file deletion and
                            // shutdown.
                            if (myWorker.CancellationPending == true)
                            {
                                e.Cancel = true;
                                RollBackTransaction(mySQLiteData);
                                mySQLiteData.Dispose();
                                return;
                            }
                            // Songs are copied only for enabled groups; disabled groups still get
                            // a Grupper row further down.
                            if (myGruppe.IsEnabled == true)
                            {
                                numberOfSongs = myDatabase.CountSongsInGroup(myGruppe.gruppeID);
                                take = 0;
                                lastSongID = 0;
                                // Paging: each GetSongs call passes the ID of the last song
                                // already received, and the loop ends once take reaches the
                                // group's count. If a group has 250 songs and each call returns
                                // 100, take goes 100, 200, 300 and the loop stops after the third
                                // batch.
                                while (take < numberOfSongs)
                                {
                                    myWorker.ReportProgress(5, "Henter flere sange...");
                                    mySange = myDatabase.GetSongs(myGruppe.gruppeID, lastSongID);
                                    foreach (Sang mySang in mySange)
                                    {
                                        if (myWorker.CancellationPending == true)
                                        {
                                            e.Cancel = true;
                                            RollBackTransaction(mySQLiteData);
                                            mySQLiteData.Dispose();
                                            return;
                                        }
                                        mySQLiteData.SetCommandText(sqlText);
                                        myWorker.ReportProgress(2, "Indsætter sangen " + mySang.titel + "...");
                                        mySQLiteData.SetParamValue("sangID", mySang.sangID);
                                        mySQLiteData.SetParamValue("gruppeID", mySang.gruppeID);
                                        mySQLiteData.SetParamValue("usbID", mySang.usbID);
                                        mySQLiteData.SetParamValue("titel", mySang.titel);
                                        mySQLiteData.SetParamValue("filtype", mySang.filtype);
                                        mySQLiteData.SetParamValue("bytes", mySang.bytes);
                                        if (mySang.tekst != null)
                                        {
                                            mySQLiteData.SetParamValue("tekst", mySang.tekst);
                                        }
                                        else
                                        {
                                            mySQLiteData.SetParamValue("tekst", DBNull.Value);
                                        }
                                        // flip is stored only with tekst2, and flip2 only with
                                        // tekst3; when a text is null, both it and its flip become
                                        // DBNull.
                                        if (mySang.tekst2 != null)
                                        {
                                            mySQLiteData.SetParamValue("flip", mySang.flip);
                                            mySQLiteData.SetParamValue("tekst2", mySang.tekst2);
                                        }
                                        else
                                        {
                                            mySQLiteData.SetParamValue("flip", DBNull.Value);
                                            mySQLiteData.SetParamValue("tekst2", DBNull.Value);
                                        }
                                        if (mySang.tekst3 !=  null)
                                        {
                                            mySQLiteData.SetParamValue("flip2", mySang.flip2);
                                            mySQLiteData.SetParamValue("tekst3", mySang.tekst3);
                                        }
                                        else
                                        {
                                            mySQLiteData.SetParamValue("flip2", DBNull.Value);
                                            mySQLiteData.SetParamValue("tekst3", DBNull.Value);
                                        }
                                        mySQLiteData.SubmitChanges();

                                        // Indsæt i grupper-tabellen...
                                        mySQLiteData.SetCommandText(subText);
                                        mySQLiteData.SubmitChanges();
                                    }

                                    take += mySange.Count;
                                    // sumtake counts across all groups and is sent as code 6 to
                                    // update the fetched-songs counter.
                                    sumtake += mySange.Count;
                                    lastSongID = mySange[mySange.Count - 1].sangID;
                                    myWorker.ReportProgress(6, sumtake);
                                }
                            }
                        }
                        mySange = null;
                        // The current time is stored as the customer's changesdato in the Admin
                        // row below.
                        Global.Kunde.changesdato = DateTime.Now;

                        // Fill the Grupper table...
                        myWorker.ReportProgress(3, "Henter Grupper...");
                        mySQLiteData.SetCommandText("INSERT INTO Grupper (gruppeID, gruppenavn, IsEnabled) VALUES (@gruppeID, @gruppenavn, @IsEnabled)");
                        // These parameters join the song parameters already on the command; the
                        // statement uses only the names it references.
                        mySQLiteData.AddParameter("gruppeID", 0);
                        mySQLiteData.AddParameter("gruppenavn", null);
                        mySQLiteData.AddParameter("IsEnabled", false);
                        foreach (Gruppe myGruppe in Global.Kunde.Grupper)
                        {
                            myWorker.ReportProgress(3, "Indsætter gruppen" + myGruppe.gruppenavn);
                            mySQLiteData.SetParamValue("gruppeID", myGruppe.gruppeID);
                            mySQLiteData.SetParamValue("gruppenavn", myGruppe.gruppenavn);
                            mySQLiteData.SetParamValue("IsEnabled", myGruppe.IsEnabled);
                            mySQLiteData.SubmitChanges();
                        }

                        // Fill the Ponrby-table
                        myWorker.ReportProgress(4, "Fylder tabellen med postnumre...");
                        // Each entry holds the postal code at index 0 and the city name at index
                        // 1.
                        List<string[]> myPonrby = myDatabase.GetPostnr();
                        mySQLiteData.SetCommandText("INSERT INTO ponrby (ponr, bynavn) VALUES (@ponr, @bynavn)");
                        mySQLiteData.AddParameter("ponr", null);
                        mySQLiteData.AddParameter("bynavn", null);
                        foreach (string[] myBy in myPonrby)
                        {
                            myWorker.ReportProgress(4, "Indsætter " + myBy[0] + "  " + myBy[1]);
                            mySQLiteData.SetParamValue("ponr", myBy[0]);
                            mySQLiteData.SetParamValue("bynavn", myBy[1]);
                            mySQLiteData.SubmitChanges();
                        }

                        // Insert brugeroplysning's into admin-table...
                        myWorker.ReportProgress(5, "Brugeroplysninger...");
                        mySQLiteData.SetCommandText("INSERT INTO Admin (kundeID, kundenavn, adresse, sted, postnr, kontaktperson, telefon, email, password, tilmeldt, " +
                                                    "lastpayment, IsEnabled, abonnementer, stamdatadato, changesdato) VALUES (@kundeID, @kundenavn, @adresse, @sted, @postnr, " +
                                                    "@kontaktperson, @telefon, @email, @password, @tilmeldt, @lastpayment, @IsEnabled, @abonnementer, @stamdatadato, " +
                                                    "@changesdato)");
                        mySQLiteData.AddParameter("kundeID", Global.Kunde.kundeID);
                        mySQLiteData.AddParameter("kundenavn", Global.Kunde.kundenavn);
                        mySQLiteData.AddParameter("adresse", Global.Kunde.adresse);
                        // An empty or null sted is stored as DBNull rather than as an empty
                        // string.
                        if (!String.IsNullOrEmpty(Global.Kunde.sted))
                        {
                            mySQLiteData.AddParameter("sted", Global.Kunde.sted);
                        }
                        else 
                        { 
                            mySQLiteData.AddParameter("sted", DBNull.Value); 
                        }
                        mySQLiteData.AddParameter("postnr", Global.Kunde.postnr);
                        mySQLiteData.AddParameter("kontaktperson", Global.Kunde.kontaktperson);
                        mySQLiteData.AddParameter("telefon", Global.Kunde.telefon);
                        mySQLiteData.AddParameter("email", Global.Kunde.email);
                        mySQLiteData.AddParameter("password", Global.Kunde.password);
                        mySQLiteData.AddParameter("tilmeldt", Global.Kunde.tilmeldt);
                        mySQLiteData.AddParameter("lastpayment", Global.Kunde.lastpayment);
                        // IsEnabled already exists from the Grupper step, so its value is updated
                        // to 1 rather than added again.
                        mySQLiteData.SetParamValue("IsEnabled", 1);
                        mySQLiteData.AddParameter("abonnementer", Global.Kunde.abonnementer);
                        mySQLiteData.AddParameter("stamdatadato", Global.Kunde.stamdatadato);
                        mySQLiteData.AddParameter("changesdato", Global.Kunde.changesdato);
                        mySQLiteData.SubmitChanges();

                        // Indsæt PCnavne i sqlLite...
                        mySQLiteData.SetCommandText("INSERT INTO PCnavne (kundeID, pcnavn, IsEnabled) " +
                                                    "VALUES (@kundeID, @pcnavn, @IsEnabled)");
                        // kundeID still holds the customer's ID from the Admin insert, so only
                        // pcnavn and IsEnabled change per row.
                        mySQLiteData.AddParameter("pcnavn", null);
                        foreach (PCnavn myPC in PCer)
                        {
                            mySQLiteData.SetParamValue("pcnavn", myPC.pcnavn);
                            mySQLiteData.SetParamValue("IsEnabled", myPC.IsEnabled);
                            mySQLiteData.SubmitChanges();
                        }

                        mySQLiteData.CommitTransaction();
                    }
                    catch (Exception err)
                    {
                        // The rollback discards the partial data, and the error is packed into an
                        // ErrorMessage tagged with this window, the function and the customer ID
                        // for the error window.
                        RollBackTransaction(mySQLiteData);
                        myError = new ErrorMessage();
                        myError.Message = err.Message.ToString();
                        myError.StackTrace = err.StackTrace.ToString();
                        myError.Entity = "CreateDatabaseWindow";
                        myError.Function = "CreateDatabase";
                        myError.Date = DateTime.Now;
                        myError.brugerid = Global.Kunde.kundeID;
                    }
                }
            }

            e.Result = myError;            
        }

        /// <summary>
        /// ProgressPercentage is used as a message code, not a percentage. Codes 1 to 5 set status
        /// and detail text, 6 updates the fetched count, and 7 sizes the bar. Code 0, used by
        /// DoWork's first reports, falls to the default case.
        /// </summary>
        private void myWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (e.ProgressPercentage)
            {
                case 1:
                    txtStatus.Text = "Opretter Databasen...";
                    txtProgress.Text = e.UserState.ToString();
                    break;
                case 2:
                    txtStatus.Text = "Indsætter Sange...";
                    txtProgress.Text = e.UserState.ToString();
                    break;
                case 3:
                    txtStatus.Text = "Indsætter Grupper...";
                    txtProgress.Text = e.UserState.ToString();
                    break;
                case 4:
                    txtStatus.Text = "Indsætter Postnumre...";
                    txtProgress.Text = e.UserState.ToString();
                    break;
                case 5:
                    txtProgress.Text = e.UserState.ToString();
                    break;
                case 6:
                    txtProgress.Text = "Henter flere sange...";
                    txtHentet.Text = e.UserState.ToString();
                    break;
                case 7:
                    // Maximum is the song count plus 100, leaving room for the other reports; 500
                    // songs gives a maximum of 600.
                    prgBar.Maximum = (int)e.UserState + 100;
                    txtTotal.Text = "af " + e.UserState.ToString() + " sange";
                    break;
                default:
                    prgBar.Maximum = e.ProgressPercentage + 100;
                    txtHentet.Text = "0";
                    txtTotal.Text = "af " + e.ProgressPercentage.ToString() + " sange";
                    break;
            }
            
            // Every report, whatever its code, advances the bar by one step.
            prgBar.Value += 1;
        }

        private void myWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancel deletes the partial file and quits. An error, whether thrown or returned in
            // e.Result, is shown modally and the file deleted, leaving this window open. Success
            // opens MainWindow and closes this window.
            if (e.Cancelled == true)
            {
                DeleteDatabaseFile();
                Application.Current.Shutdown();
            }
            else if (e.Error != null || e.Result is ErrorMessage)
            {
                // A thrown exception has no ErrorMessage, so one is built from it here; otherwise
                // the ErrorMessage returned by DoWork is shown.
                ErrorWindow errWindow = new ErrorWindow(e.Error == null ? e.Result as ErrorMessage :
                    new ErrorMessage() { Message = e.Error.Message, StackTrace = e.Error.StackTrace, Entity = "CreateDatabaseWindow", Function = "CreateDatabase", Date = DateTime.Now });
                errWindow.ShowDialog();
                DeleteDatabaseFile();
            }
            else
            {
                MainWindow myMain = new MainWindow();
                myMain.Show();
                this.Close();
            }
        }

        private void RollBackTransaction(SQLiteFactory mySQLiteData)
        {
            // Rollback is attempted only when a connection, command and active transaction exist,
            // and any exception from it is swallowed so the original error or cancel path
            // continues.
            if (mySQLiteData != null && mySQLiteData.Connection != null && mySQLiteData.Command != null && mySQLiteData.Command.Transaction != null)
            {
                try { mySQLiteData.RollBackTransaction(); } catch { }
            }
        }

        private void DeleteDatabaseFile()
        {
            // Forcing collection and finalizers lets any SQLite objects no longer referenced
            // release their file handles before deletion is tried.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // SQLite may leave journal, WAL and shared-memory files next to the database; all are
            // removed with it.
            string[] fileNames = new string[]
            {
                Global.DBFileName,
                Global.DBFileName + "-journal",
                Global.DBFileName + "-wal",
                Global.DBFileName + "-shm"
            };

            // Up to three rounds are tried, with a 250 ms pause after a round in which any file
            // could not be deleted; files still locked after the third round stay on disk.
            for (int i = 0; i < 3; i++)
            {
                bool allDeletedThisRound = true;

                foreach (string fileName in fileNames)
                {
                    if (File.Exists(fileName))
                    {
                        try { File.Delete(fileName); } catch { allDeletedThisRound = false; }
                    }
                }

                if (allDeletedThisRound == true)
                {
                    break;
                }

                System.Threading.Thread.Sleep(250);
            }
        }
    }
}
