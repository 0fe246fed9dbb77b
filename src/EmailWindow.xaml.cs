/*
 * Lets the user compose a message and send it over SMTP with MailKit, from the customer held in
 * Global.Kunde to fixed recipients. The key-up handlers enable btnSend once txtEmne and txtMail
 * hold text. btnSend_Click checks txtEmne and calls SendEmail, which builds an HTML MimeMessage,
 * sends it, and shows a green or red status in txtResponse. Responsetimer hides that status five
 * seconds later. btnSend being enabled marks an unsent message, which decides whether closing asks
 * for confirmation; closing always shows Owner again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MailKit.Net.Smtp;
using MimeKit;
using MimeKit.Text;
using Songs.Models;

namespace Songs
{
    public partial class EmailWindow : Window
    {
        /// <summary>
        /// The one timer for the window, created in InitializeTimer and restarted after every send
        /// attempt to hide the status text.
        /// </summary>
        DispatcherTimer Responsetimer;

        public EmailWindow(Window theParent)
        {
            InitializeComponent();
            // Must run before any send, because both outcomes of SendEmail call
            // Responsetimer.Start.
            InitializeTimer();
            // btnClose_Click calls Owner.Show, so the window needs a non-null parent.
            Owner = theParent;
            Title = "Songs " + Global.AppVersion;
            txtAfsender.Text = "Songs - " + Global.Kunde.kundenavn + " <" + Global.Kunde.email + ">";
            txtModtager.Text = "Example Studio <support@studio.example>";
            txtEmne.Focus();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // SendEmail disables btnSend only after a successful send, so an enabled button means
            // typed text has not gone out yet; answering No keeps the window open.
            if (btnSend.IsEnabled == true)
            {
                if (MessageBox.Show("Hvis du lukker vinduet nu, sendes Emailen ikke!" + Environment.NewLine + "Vil du fortsætte...", "Advarsel!", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    Close();
                    Owner.Show();
                }
            }
            else
            {
                Close();
                Owner.Show();
            }
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // An empty txtEmne stops the send and puts focus back in it; any non-empty text goes
            // straight to SendEmail.
            if (txtEmne.Text.Length == 0)
            {
                if (MessageBox.Show("Feltet 'Emne' skal udfyldes...", "Fejl!", MessageBoxButton.OK, MessageBoxImage.Error) == MessageBoxResult.OK)
                {
                    txtEmne.Focus();
                    return;
                }
            }
            else
            {
                SendEmail();
            }
        }

        #region Events

        /// <summary>
        /// The timer stops itself on its first tick, so each Start shows the status for a single
        /// five-second period.
        /// </summary>
        private void Responsetimer_Tick(object sender, EventArgs e)
        {
            Responsetimer.Stop();
            txtResponse.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Return in a non-empty txtEmne moves focus to txtMail. It also enables btnSend when
        /// txtMail already has text, which covers filling txtEmne after the body.
        /// </summary>
        private void txtEmne_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (txtEmne.Text.Length > 0)
                {
                    txtMail.Focus();
                    if (txtMail.Text.Length > 0)
                    {
                        btnSend.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Enables btnSend once txtMail holds six or more characters. The handler only ever enables
        /// the button, so deleting text afterwards leaves it enabled.
        /// </summary>
        private void txtMail_KeyUp(object sender, KeyEventArgs e)
        {
            if (txtMail.Text.Length > 5)
            {
                btnSend.IsEnabled = true;
            }
        }
        #endregion

        #region Private

        private void InitializeTimer()
        {
            Responsetimer = new DispatcherTimer();
            Responsetimer.Interval = new TimeSpan(0, 0, 5);
            Responsetimer.Tick += new EventHandler(Responsetimer_Tick);
        }

        /// <summary>
        /// Runs on the UI thread from btnSend_Click, so the window waits for the whole SMTP
        /// exchange.
        /// </summary>
        private void SendEmail()
        {
            try
            {
                // The body is HTML: txtMail is HTML-encoded so typed markup shows as text, then
                // each Environment.NewLine becomes a br tag, e.g. "a<b", newline, "c" becomes
                // "a&lt;b<br />c"; a footer with kundeID and the encoded kundenavn is appended.
                MimeMessage message = new MimeMessage();
                // fra
                message.From.Add(new MailboxAddress("Songs - " + Global.Kunde.kundenavn, Global.Kunde.email));
                // til
                message.To.Add(new MailboxAddress("Example Studio", "support@studio.example"));
                // A copy also goes to a second address as Cc.
                message.Cc.Add(new MailboxAddress("Example Studio", "office@studio.example"));
                // emne
                message.Subject = txtEmne.Text;
                // tekst
                message.Body = new TextPart(TextFormat.Html) { Text = System.Net.WebUtility.HtmlEncode(txtMail.Text).Replace(Environment.NewLine, "<br />") + "<br /><br />Sendt fra kunde nr. " + Global.Kunde.kundeID.ToString() + " - " + System.Net.WebUtility.HtmlEncode(Global.Kunde.kundenavn) };

                using (var client = new SmtpClient())
                {
                    // With useSsl false, MailKit upgrades the connection with STARTTLS when the
                    // server offers it.
                    client.Connect("smtp.jubii.dk", 587, false);
                    client.Authenticate("office@studio.example", "SMTP_PASSWORD");
                    client.Send(message);
                    // Disconnect(true) ends the session politely; the using block disposes the
                    // client even when a step above throws.
                    client.Disconnect(true);
                }

                txtResponse.Text = "Emailen blev sendt...";
                txtResponse.Foreground = new SolidColorBrush(Colors.Green);
                txtResponse.Visibility = Visibility.Visible;
                Responsetimer.Start();
                // After a success, disabling btnSend lets btnClose_Click close without the warning
                // and blocks an immediate repeat until a key handler enables it again.
                btnSend.IsEnabled = false;
            }
            catch
            {
                // Any exception from building, connecting, authenticating or sending ends up here.
                // The details are dropped, and btnSend stays enabled so the user can retry.
                txtResponse.Text = "Noget gik galt - prøv igen...";
                txtResponse.Foreground = new SolidColorBrush(Colors.Red);
                txtResponse.Visibility = Visibility.Visible;
                Responsetimer.Start();
            }
        }
        #endregion

    }
}
