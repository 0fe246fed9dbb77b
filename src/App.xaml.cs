/*
 * Picks the first window at startup. Without the local database file it opens the
 * database-creation window and stops. Otherwise it loads the customer from the local store and,
 * when online, takes newer master data from the server and logs in. It then shows either the main
 * window or the not-enabled window, depending on the customer's IsEnabled flag.
 */
using System.IO;
using System.Windows;

using Songs.Factories;
using Songs.Models;

namespace Songs
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // No local database: install on this PC
            if (!File.Exists(Global.DBFileName))
            {
                new CreateDatabaseWindow().Show();
                // Returning here skips the customer load, because there is no local store to read
                // from yet.
                return;
            }

            KundeFactory kundeFactory = new KundeFactory();
            Global.Kunde = kundeFactory.GetKundeInfo();
            if (Global.IsOnline())
            {
                // Newer master data on the server...
                Kunde serverKunde = kundeFactory.GetServerkundeInfo();
                // The server copy is applied only when its stamdatadato is strictly newer than the
                // local one. A null server result leaves the local data as it is.
                if (serverKunde != null && serverKunde.stamdatadato > Global.Kunde.stamdatadato)
                {
                    kundeFactory.UpdateStamdata(serverKunde);
                    // Reloaded from the local store after the update, so Global.Kunde holds what
                    // was actually written.
                    Global.Kunde = kundeFactory.GetKundeInfo();
                }

                // ...and the payment state
                kundeFactory.LoginUser();
            }

            // Read after the online steps, so the choice of window uses whatever those steps left
            // in Global.Kunde.
            if (Global.Kunde.IsEnabled)
            {
                new MainWindow().Show();
            }
            else
            {
                new NotEnabledWindow().Show();
            }
        }
    }
}
