/*
 * Shows the current customer account held in Global.Kunde and lets a logged-in user edit it: name,
 * address, postal code and city, contact, password, license count, song groups and PCs. The window
 * opens read-only. Edit requires an internet connection and a login matched against the stored
 * email and password, after which EnableEdit unlocks the panels. Save first runs ReadData, which
 * validates the fields into a clone, tmpKunde. SaveChanges then records group, PC and license
 * differences and sends the clone to KundeFactory, replacing Global.Kunde only on success. Two
 * one-shot timers hide the revealed passwords and the save message, and the title-bar close item
 * is greyed so the window is left through its Close button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using MySqlConnector;

using Songs.Factories;
using Songs.Models;

namespace Songs
{
    public partial class AdminWindow : Window
    {
        /// <summary>
        /// Matches any run of non-digit characters; txtPonr_PreviewTextInput uses a match to reject
        /// typed text, so the postal code field accepts only digits.
        /// </summary>
        private Regex myIntegers = new Regex("[^0-9]+");
        /// <summary>
        /// One-shot timer (10 s) that switches the plain-text password boxes back to masked boxes
        /// after the view button is pressed.
        /// </summary>
        private DispatcherTimer Passwordtimer;
        /// <summary>
        /// One-shot timer (5 s) that hides the success or failure message shown by SaveChanges.
        /// </summary>
        private DispatcherTimer Responsetimer;
        /// <summary>
        /// Working copy built by ReadData and then read by CheckGrupperOgPCer and SaveChanges, so
        /// ReadData must succeed before SaveChanges runs; it stays null until the first save
        /// attempt.
        /// </summary>
        private Kunde tmpKunde;

        public AdminWindow()
        {
            InitializeComponent();
            // Timers are created here, before any click handler can call Start on them.
            InitializeTimers();
            this.Title = "Songs " + Global.AppVersion;
        }

        #region Events

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // panSave is visible only while editing, so the warning appears only when there may be
            // unsaved edits.
            if (panSave.Visibility == Visibility.Visible)
            {
                if (MessageBox.Show("Hvis du anullerer nu bliver ændringer ikke gemt!" + Environment.NewLine + "Vil du fortsætte alligevel...", "Advarsel!",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    e.Handled = true;
                    return;
                }
            }
            // Returns to read-only mode and reloads every field from Global.Kunde, discarding what
            // was typed.
            DisableEdit();
            FillDetails();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (panSave.Visibility == Visibility.Visible)
            {
                if (MessageBox.Show("Hvis du lukker vinduet nu bliver ændringer ikke gemt!" + Environment.NewLine + "Vil du fortsætte alligevel...", "Advarsel!",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    e.Handled = true;
                    return;
                }
            }
            // Ensures a MainWindow exists to return to, creating one and making it the
            // application's main window if the current main window is of another type.
            if (Application.Current.MainWindow is MainWindow == false)
            {
                MainWindow MW = new MainWindow();
                Application.Current.MainWindow = MW;
            }
            // The window is closed before ReturnFromAdmin is called on the main window.
            Close();
            (Application.Current.MainWindow as MainWindow).ReturnFromAdmin();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.IsOnline())
            {
                // An OK-only box always returns OK, so this path always ends the handler without
                // editing.
                if (MessageBox.Show("Du skal være online for at kunne redigere stamdata!", "Ingen internetforbindelse", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    return;
                }
            }
            // Not logged in: the login panel is shown instead, and btnLogin_Click enables editing
            // after a successful login.
            if (!Global.Kunde.IsLoggedIn)
            {
                ShowLogin();
                return;
            }
            EnableEdit();
        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            if (Global.IsOnline())
            {
                // The window passes itself to EmailWindow and hides rather than closes, so this
                // instance stays alive while the email window is open.
                EmailWindow emailWindow = new EmailWindow(this);
                Hide();
                emailWindow.Show();
            }
            else
            {
                MessageBox.Show("Du skal have forbindelse til internettet for at kunne sende Emails...", "Ingen Internetforbindelse!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnLoginCancel_Click(object sender, RoutedEventArgs e)
        {
            HideLogin();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Login compares against the email and password already loaded into Global.Kunde, with
            // no server call; a match is remembered in IsLoggedIn, so later Edit clicks skip the
            // login.
            if (txtLoginEmail.Text == Global.Kunde.email && txtLoginPassword.Password == Global.Kunde.password)
            {
                Global.Kunde.IsLoggedIn = true;
                HideLogin();
                EnableEdit();
            }
            else
            {
                if (MessageBox.Show("Email eller password er forkert - prøv igen...",
                    "FRejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    // After a failed attempt both fields are emptied and focus returns to the
                    // email box for a new try.
                    txtLoginEmail.Clear();
                    txtLoginPassword.Clear();
                    txtLoginEmail.Focus();
                }
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // ReadData fills tmpKunde and returns false on the first invalid field; nothing is
            // saved in that case.
            if (ReadData())
            {
                SaveChanges();
            }
        }

        private void btnViewPassword_Click(object sender, RoutedEventArgs e)
        {
            // Swaps both PasswordBoxes for their TextBox twins, which the KeyUp handlers keep
            // holding the same text, then starts the 10-second timer that swaps them back.
            txtPassword.Visibility = Visibility.Collapsed;
            txtPasswordClear.Visibility = Visibility.Visible;
            txtPassword2.Visibility = Visibility.Collapsed;
            txtPassword2Clear.Visibility = Visibility.Visible;
            Passwordtimer.Start();
        }

        private void Passwordtimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once per button press.
            Passwordtimer.Stop();
            txtPasswordClear.Visibility = Visibility.Collapsed;
            txtPassword.Visibility = Visibility.Visible;
            txtPassword2Clear.Visibility = Visibility.Collapsed;
            txtPassword2.Visibility = Visibility.Visible;
        }

        private void Responsetimer_Tick(object sender, EventArgs e)
        {
            Responsetimer.Stop();
            txtResponse.Visibility = Visibility.Hidden;
        }

        private void txtLoginEmail_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the email box only moves focus to the password box, and only when
                // something was typed.
                if (txtLoginEmail.Text.Length > 0)
                {
                    txtLoginPassword.Focus();
                }
            }
        }

        private void txtLoginPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Only the Enter path enforces the 5-character minimum; shorter passwords get a
                // message and focus stays in the box.
                if (txtLoginPassword.Password.Length < 5)
                {
                    if (MessageBox.Show("Password skal være på mindst 5 karakterer...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                    {
                        txtLoginPassword.Focus();
                    }
                }
                else
                {
                    // Passes null arguments, which is fine because btnLogin_Click uses neither
                    // argument.
                    btnLogin_Click(null, null);
                }
            }
        }

        private void txtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            // This and the next three handlers copy each keystroke between each PasswordBox and
            // its plain TextBox twin, so whichever one is visible, the other holds the same text;
            // ReadData reads only the PasswordBoxes.
            txtPasswordClear.Text = txtPassword.Password;
        }

        private void txtPassword2_KeyUp(object sender, KeyEventArgs e)
        {
            txtPassword2Clear.Text = txtPassword2.Password;
        }

        private void txtPasswordClear_KeyUp(object sender, KeyEventArgs e)
        {
            txtPassword.Password = txtPasswordClear.Text;
        }

        private void txtPassword2Clear_KeyUp(object sender, KeyEventArgs e)
        {
            txtPassword2.Password = txtPassword2Clear.Text;
        }

        private void txtPonr_KeyUp(object sender, KeyEventArgs e)
        {
            // The city lookup runs once the field holds exactly four characters; with digits
            // enforced, typing 8000 triggers FindCity on the fourth key.
            if (txtPonr.Text.Length == 4)
            {
                FindCity();
            }
        }

        private void txtPonr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled stops the input; for example "a" matches the non-digit pattern and
            // is rejected, while "7" does not match and is accepted.
            e.Handled = myIntegers.IsMatch(e.Text);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FillDetails();
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Builds tmpKunde.changes by comparing the edited groups and PCs in Global.Kunde, whose
        /// objects the lists are bound to, against the lists the factories return, and by comparing
        /// the license count with the stored one.
        /// </summary>
        private void CheckGrupperOgPCer()
        {
            GruppeFactory gFactory = new GruppeFactory();
            List<Gruppe> orgGrupper = gFactory.GetOrgGrupper();
            KundeFactory kFactory = new KundeFactory();
            List<PCnavn> orgPCer = kFactory.GetPCnavne();
            Gruppe tmpGruppe = null;
            // Only an increase is recorded: a field value of 5 against 3 stored subscriptions
            // gives changeLicenses = 2, while a lower or equal value records nothing.
            if (Convert.ToInt32(txtLicenser.Text) - Global.Kunde.abonnementer > 0)
            {
                tmpKunde.changes = new Changes();
                tmpKunde.changes.changeLicenses = Convert.ToInt32(txtLicenser.Text) - Global.Kunde.abonnementer;
            }
            foreach (Gruppe orgGruppe in orgGrupper)
            {
                // Groups are matched by gruppeID; a differing IsEnabled is recorded as an add if
                // now enabled and as a removal if now disabled.
                tmpGruppe = Global.Kunde.Grupper.Where(G => G.gruppeID == orgGruppe.gruppeID).FirstOrDefault();
                if (tmpGruppe.IsEnabled != orgGruppe.IsEnabled)
                {
                    if (tmpKunde.changes == null)
                    {
                        tmpKunde.changes = new Changes();
                    }
                    if (tmpGruppe.IsEnabled)
                    {
                        tmpKunde.changes.addGrupper.Add(tmpGruppe);
                    }
                    else
                    {
                        tmpKunde.changes.removeGrupper.Add(tmpGruppe);
                    }
                }
            }

            PCnavn tmpPCnavn = null;
            foreach (PCnavn orgPCnavn in orgPCer)
            {
                tmpPCnavn = Global.Kunde.PCer.Where(P => P.pcnavn == orgPCnavn.pcnavn).FirstOrDefault();
                // changes is created here for every PC in the list, even when nothing differs; the
                // check after the loop discards it again if nothing was recorded.
                if (tmpKunde.changes == null)
                {
                    tmpKunde.changes = new Changes();
                }

                if (tmpPCnavn.IsEnabled != orgPCnavn.IsEnabled)
                {
                    // Only PCs switched off are recorded, in removePC; a PC switched on records no
                    // change.
                    if (tmpPCnavn.IsEnabled == false)
                    {
                        tmpKunde.changes.removePC.Add(tmpPCnavn);
                    }
                }
            }
            // An empty change set becomes null, which SaveChanges reads as no group or PC changes
            // to apply.
            if (tmpKunde.changes != null && tmpKunde.changes.changeCount == 0)
            {
                tmpKunde.changes = null;
            }
        }

        private void DisableEdit()
        {
            // Read-only mode: the Edit panel is shown and usable, Save/Cancel are hidden, and the
            // detail fields, license counter and both lists are locked.
            PanEdit.IsEnabled = true;
            panSave.Visibility = Visibility.Collapsed;
            PanEdit.Visibility = Visibility.Visible;
            panDetails.IsEnabled = false;
            txtLicenser.IsEnabled = false;
            lstGrupper.IsEnabled = false;
            lstMachines.IsEnabled = false;
        }

        private void EnableEdit()
        {
            // Edit mode is the exact inverse of DisableEdit; panSave being visible is what the
            // Cancel and Close handlers test for unsaved work.
            PanEdit.IsEnabled = false;
            PanEdit.Visibility = Visibility.Collapsed;
            panSave.Visibility = Visibility.Visible;
            panDetails.IsEnabled = true;
            txtLicenser.IsEnabled = true;
            lstGrupper.IsEnabled = true;
            lstMachines.IsEnabled = true;
        }

        private void FillDetails()
        {
            // Account status text is green when the account is enabled and red when it is
            // disabled.
            if (Global.Kunde.IsEnabled)
            {
                txtActive.Text = "Kontoen er aktiveret";
                txtActive.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
            }
            else
            {
                txtActive.Text = "Kontoen er deaktiveret";
                txtActive.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            txtKundenavn.Text = Global.Kunde.kundenavn;
            txtAdresse.Text = Global.Kunde.adresse;
            txtSted.Text = Global.Kunde.sted;
            txtPonr.Text = Global.Kunde.postnr;
            txtBynavn.Text = Global.Kunde.bynavn;
            txtKontakt.Text = Global.Kunde.kontaktperson;
            txtTelefon.Text = Global.Kunde.telefon;
            txtEmail.Text = Global.Kunde.email;
            // All four password controls get the stored password, so the masked and plain-text
            // pairs start in sync.
            txtPassword.Password = Global.Kunde.password;
            txtPasswordClear.Text = Global.Kunde.password;
            txtPassword2.Password = Global.Kunde.password;
            txtPassword2Clear.Text = Global.Kunde.password;
            // Dates are shown day-month-year, for example 05-03-2021.
            txtIndDate.Text = Global.Kunde.tilmeldt.ToString("dd-MM-yyyy");
            // DateTime.MinValue marks that no payment is recorded; in that case txtLastPay keeps
            // whatever it already showed.
            if (Global.Kunde.lastpayment > DateTime.MinValue)
            {
                txtLastPay.Text = Global.Kunde.lastpayment.ToString("dd-MM-yyyy");
            }
            // The license control's Text and Value are both set; ReadData reads Value and
            // CheckGrupperOgPCer reads Text.
            txtLicenser.Text = Global.Kunde.abonnementer.ToString();
            txtLicenser.Value = Global.Kunde.abonnementer;
            // Only groups with an id above 0 are listed, so id 0 and negative ids never appear for
            // selection.
            lstGrupper.ItemsSource = Global.Kunde.Grupper.Where(G => G.gruppeID > 0);
            lstMachines.ItemsSource = Global.Kunde.PCer;
        }

        private void FindCity()
        {
            // Looks up the city for the typed postal code in the local SQLite table PonrBy; the
            // using block disposes the factory and its reader.
            using (SQLiteFactory sqLiteFactory = new SQLiteFactory())
            {
                sqLiteFactory.SetCommandText("SELECT * FROM PonrBy WHERE ponr=@ponr");
                sqLiteFactory.AddParameter("ponr", txtPonr.Text);
                sqLiteFactory.CreateReader();

                // Only the first matching row is used; on a hit focus moves on to the contact
                // field, and on a miss the code is cleared for re-entry.
                if (sqLiteFactory.Reader.Read())
                {
                    txtBynavn.Text = sqLiteFactory.Reader["bynavn"].ToString();
                    txtKontakt.Focus();
                }
                else
                {
                    if (MessageBox.Show("Du har indtastet et ugyldigt postnummer...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                    {
                        txtPonr.Clear();
                        txtPonr.Focus();
                    }
                }
            }
        }

        private void HideLogin()
        {
            // Restores the main panels and the Edit, Email and Close buttons that ShowLogin hid.
            panLogin.Visibility = Visibility.Collapsed;
            panLeft.Visibility = Visibility.Visible;
            panRight.Visibility = Visibility.Visible;
            btnEdit.Visibility = Visibility.Visible;
            btnEmail.Visibility = Visibility.Visible;
            btnClose.Visibility = Visibility.Visible;
        }

        private void InitializeTimers()
        {
            Responsetimer = new DispatcherTimer();
            Responsetimer.Interval = new TimeSpan(0, 0, 5);
            Responsetimer.Tick += Responsetimer_Tick;
            Passwordtimer = new DispatcherTimer();
            Passwordtimer.Interval = new TimeSpan(0, 0, 10);
            Passwordtimer.Tick += Passwordtimer_Tick;
        }

        /// <summary>
        /// Copies the form into a clone of Global.Kunde, so the global customer is unchanged unless
        /// SaveChanges succeeds. Fields are checked in screen order; the first empty required field
        /// shows a message, gets focus and ends the method with false.
        /// </summary>
        private bool ReadData()
        {
            tmpKunde = (Kunde)Global.Kunde.Clone();
            if (string.IsNullOrEmpty(txtKundenavn.Text))
            {
                if (MessageBox.Show("Du Skal indtaste et kundenavn...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    txtKundenavn.Focus();
                    return false;
                }
            }
            tmpKunde.kundenavn = txtKundenavn.Text;
            if (string.IsNullOrEmpty(txtAdresse.Text))
            {
                if (MessageBox.Show("Du Skal indtaste en adresse...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    txtAdresse.Focus();
                    return false;
                }
            }
            tmpKunde.adresse = txtAdresse.Text;
            // sted and bynavn are optional and copied without checks.
            tmpKunde.sted = txtSted.Text;
            if (string.IsNullOrEmpty(txtPonr.Text))
            {
                if (MessageBox.Show("Du Skal indtaste et postnummer...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    txtPonr.Focus();
                    return false;
                }
            }
            tmpKunde.postnr = txtPonr.Text;
            tmpKunde.bynavn = txtBynavn.Text;
            if (string.IsNullOrEmpty(txtKontakt.Text))
            {
                if (MessageBox.Show("Du Skal indtaste en kontaktperson...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    txtKontakt.Focus();
                    return false;
                }
            }
            tmpKunde.kontaktperson = txtKontakt.Text;
            if (string.IsNullOrEmpty(txtTelefon.Text))
            {
                if (MessageBox.Show("Du Skal indtaste et telfonnummer...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    txtTelefon.Focus();
                    return false;
                }
            }
            tmpKunde.telefon = txtTelefon.Text;
            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                if (MessageBox.Show("Du Skal indtaste en Email adresse...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    txtEmail.Focus();
                    return false;
                }
            }
            tmpKunde.email = txtEmail.Text;
            if (string.IsNullOrEmpty(txtPassword.Password))
            {
                if (MessageBox.Show("Du Skal indtaste et Password...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    txtPassword.Focus();
                    return false;
                }
            }
            // The repeat password must be filled and must equal the first; on a mismatch the first
            // password and its plain twin are cleared for re-entry.
            if (string.IsNullOrEmpty(txtPassword2.Password))
            {
                if (MessageBox.Show("Du Skal gentage dit password...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    txtPassword.Focus();
                    return false;
                }
            }
            else if (txtPassword2.Password != txtPassword.Password)
            {
                if (MessageBox.Show("Passwords er ikke ens...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    txtPassword.Clear();
                    txtPasswordClear.Clear();
                    txtPassword.Focus();
                    return false;
                }
            }
            tmpKunde.password = txtPassword.Password;
            // The license count comes from the control's numeric Value and is cast to int.
            tmpKunde.abonnementer = (int)txtLicenser.Value;
            bool grupperOk = false;
            // At least one listed group must be enabled; the loop stops at the first enabled one.
            for (int G = 0; G < lstGrupper.Items.Count; G++)
            {
                if ((lstGrupper.Items[G] as Gruppe).IsEnabled == true)
                {
                    grupperOk = true;
                    break;
                }
            }
            if (grupperOk == false)
            {
                if (MessageBox.Show("Du skal vælge mindst én gruppe af sange...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    lstGrupper.Focus();
                    return false;
                }
            }

            // Enabled PCs beyond the license count must be switched off first: 4 enabled PCs with
            // 3 licenses gives 1 and the singular " maskine...", while 5 PCs gives 2 and the
            // plural " maskiner...".
            int PCover = Global.Kunde.PCer.Where(P => P.IsEnabled == true).Count() - (int)txtLicenser.Value;
            string Maskiner = " maskine...";
            if (PCover > 1)
            {
                Maskiner = " maskiner...";
            }
            if (PCover > 0)
            {
                if (MessageBox.Show("Der er flere PC'er end du har licenser!" + Environment.NewLine + "Du skal fjerne " + PCover.ToString() + Maskiner, "Fejl!", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    lstMachines.Focus();
                    return false;
                }
            }
            return true;
        }

        private void SaveChanges()
        {
            // Fills tmpKunde.changes from the current group, PC and license state before the
            // update is sent.
            CheckGrupperOgPCer();
            KundeFactory kundeFactory = new KundeFactory();
            // The id is copied from the global customer and the master-data timestamp is set to
            // the time of saving.
            tmpKunde.kundeID = Global.Kunde.kundeID;
            tmpKunde.stamdatadato = DateTime.Now;
            kundeFactory.UpdateKunde(tmpKunde);
            // Any error reported by the factory is shown in a modal ErrorWindow; the window stays
            // in edit mode so the user can retry.
            if (kundeFactory.Error != null)
            {
                ErrorWindow EW = new ErrorWindow(kundeFactory.Error);
                EW.ShowDialog();
                txtResponse.Text = "Noget gik galt -prøv igen...";
                txtResponse.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                txtResponse.Visibility = Visibility.Visible;
            }
            else
            {
                if (tmpKunde.changes != null)
                {
                    // PCs that were switched off are removed from the clone's list by name before
                    // the clone becomes Global.Kunde.
                    foreach (PCnavn thisPC in tmpKunde.changes.removePC)
                    {
                        tmpKunde.PCer.Remove(tmpKunde.PCer.Where(PC => PC.pcnavn == thisPC.pcnavn).FirstOrDefault());
                    }
                    lstMachines.Items.Refresh();
                }
                // Only on success does the edited clone replace the global customer, and the
                // window returns to read-only mode.
                Global.Kunde = tmpKunde;
                DisableEdit();
                txtResponse.Text = "Ændringerne blev gemt...";
                txtResponse.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                txtResponse.Visibility = Visibility.Visible;
            }
            kundeFactory = null;
            // Started on both paths, so either message disappears after 5 seconds.
            Responsetimer.Start();
        }

        public void ShowLogin()
        {
            // Hides the main panels and the Edit, Email and Close buttons, so the login panel is
            // the only thing the user can act on until HideLogin.
            panLeft.Visibility = Visibility.Collapsed;
            panRight.Visibility = Visibility.Collapsed;
            btnEdit.Visibility = Visibility.Collapsed;
            btnEmail.Visibility = Visibility.Collapsed;
            btnClose.Visibility = Visibility.Collapsed;
            panLogin.Visibility = Visibility.Visible;
            txtLoginEmail.Focus();
        }

        #endregion Methods

        #region Remove X (close) from form

        /// <summary>
        /// MF_BYCOMMAND is 0, so passing MF_GRAYED alone already addresses the menu item by its
        /// command id, SC_CLOSE.
        /// </summary>
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        private const uint SC_CLOSE = 0xF060;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Greys the Close item in the window's system menu, which also disables the title-bar X;
        /// the window is then left through btnClose and its unsaved-changes warning.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only once the HWND source is initialized, which is why this
            // runs in OnSourceInitialized and after the base call.
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Passing false returns the window's own system menu, not a reset to the default menu;
            // a zero handle means there is no menu and nothing is changed.
            var menu = GetSystemMenu(hwnd, false);
            if (menu != IntPtr.Zero)
            {
                EnableMenuItem(menu, SC_CLOSE, MF_GRAYED);
            }
        }

        #endregion Remove X (close) from form
    }
}
