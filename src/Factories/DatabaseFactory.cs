/*
 * Reads customer, group, song, script and postcode data from the server database through one
 * SQLFactory kept for the instance's lifetime. Every query goes through SetCommandText, which
 * clears the previous parameters first. Reader-based methods open the reader and close it again;
 * the count methods use ExecuteScalar instead. Several methods read or replace Global.Kunde
 * members, so Global.Kunde must already be set before GetPCnavne, GetGrupper or CountSongs is
 * called. Dispose releases the SQLFactory, so instances are meant for using blocks.
 */
using Songs.Models;
using System;
using System.Collections.Generic;

namespace Songs.Factories
{
    internal class DatabaseFactory : IDisposable
    {
        // DB Songs-server

        private const int mySongsPerBatch = 50;
        private SQLFactory mySQLFactory = new SQLFactory();

        /// <summary>
        /// Leaves Global.Kunde null when the connection has an error or when no row matches the
        /// email and password. On a match, it loads the full server record.
        /// </summary>
        public void LoginUser(string theEmail, string thePassword)
        {
            int kundeID = 0;
            Global.Kunde = null;

            if (mySQLFactory.Error == null)
            {
                SetCommandText("SELECT kundeID FROM kunder WHERE email=@email AND password=@password");
                mySQLFactory.AddParameter("email", theEmail);
                mySQLFactory.AddParameter("password", thePassword);
                mySQLFactory.CreateReader();

                if (mySQLFactory.Reader.Read())
                    kundeID = Convert.ToInt32(mySQLFactory.Reader["kundeID"]);

                mySQLFactory.CloseReader();
            }

            // kundeID stays 0 unless a row was read, so 0 acts as the "not found" value.
            if (kundeID > 0)
            {
                Global.Kunde = new Kunde();
                Global.Kunde.kundeID = kundeID;
                // A stub holding only the ID is assigned first; this call's result then replaces
                // it entirely, and its changes list is cleared.
                Global.Kunde = new KundeFactory().GetServerkundeInfo();
                Global.Kunde.changes = null;
            }
        }

        public List<PCnavn> GetPCnavne()
        {
            Global.Kunde.PCer = new KundeFactory().GetPCnavneFromServer();

            return Global.Kunde.PCer;
        }

        /// <summary>
        /// The kundeID argument filters the query, but the result always goes to
        /// Global.Kunde.Grupper, replacing any earlier list.
        /// </summary>
        public void GetGrupper(int kundeID)
        {
            SetCommandText("SELECT * FROM view_kunderoggrupper WHERE kundeID=@kundeID ORDER BY gruppeID");
            mySQLFactory.AddParameter("kundeID", kundeID);
            mySQLFactory.CreateReader();

            Global.Kunde.Grupper = new List<Gruppe>();
            while (mySQLFactory.Reader.Read())
            {
                Gruppe gruppe = new Gruppe();
                gruppe.gruppeID = Convert.ToInt32(mySQLFactory.Reader["gruppeID"]);
                gruppe.gruppenavn = mySQLFactory.Reader["gruppenavn"].ToString();
                // The server's approved column becomes the group's IsEnabled flag.
                gruppe.IsEnabled = Convert.ToBoolean(mySQLFactory.Reader["approved"]);
                Global.Kunde.Grupper.Add(gruppe);
            }

            mySQLFactory.CloseReader();
        }

        public List<SqlScript> GetScripts()
        {
            List<SqlScript> resu = new List<SqlScript>();

            SetCommandText("SELECT navn, script FROM sqlscripts ORDER BY scriptID");
            mySQLFactory.CreateReader();

            while (mySQLFactory.Reader.Read())
            {
                SqlScript script = new SqlScript();
                script.navn = mySQLFactory.Reader["navn"].ToString();
                script.sql = mySQLFactory.Reader["script"].ToString();
                resu.Add(script);
            }

            mySQLFactory.CloseReader();

            return resu;
        }

        public int CountSongs()
        {
            // Counts songs only in groups that the current customer has approved.
            // CountSongsInGroup, below, counts a group regardless of approval.
            SetCommandText("SELECT COUNT(*) FROM sange INNER JOIN KunderOgGrupper ON sange.gruppeID = KunderOgGrupper.gruppeID " +
                           "WHERE KunderOgGrupper.kundeID=@kundeID AND KunderOgGrupper.approved=1");
            mySQLFactory.AddParameter("kundeID", Global.Kunde.kundeID);

            return Convert.ToInt32(mySQLFactory.Command.ExecuteScalar());
        }

        public int CountSongsInGroup(int gruppeID)
        {
            SetCommandText("SELECT COUNT(*) FROM sange WHERE gruppeID=@gruppeID");
            mySQLFactory.AddParameter("gruppeID", gruppeID);

            return Convert.ToInt32(mySQLFactory.Command.ExecuteScalar());
        }

        /// <summary>
        /// Keyset paging: returns up to 50 songs with sangID above lastSongID, in ID order. For
        /// example, lastSongID 0 gives the first 50; passing the highest ID from that batch gives
        /// the next 50. An empty list means no songs remain.
        /// </summary>
        public List<Sang> GetSongs(int gruppeID, int lastSongID)
        {
            List<Sang> resu = new List<Sang>();

            SetCommandText($"SELECT * FROM sange WHERE gruppeID=@gruppeID AND sangID>@lastSongID ORDER BY sangID LIMIT {mySongsPerBatch}");
            mySQLFactory.AddParameter("gruppeID", gruppeID);
            mySQLFactory.AddParameter("lastSongID", lastSongID);
            mySQLFactory.CreateReader();

            while (mySQLFactory.Reader.Read())
            {
                Sang sang = SangFactory.ReadSang(mySQLFactory.Reader);
                // ReadSang leaves the audio out, so it is read separately here. It becomes null if
                // the column holds no byte array.
                sang.bytes = mySQLFactory.Reader["bytes"] as byte[];
                resu.Add(sang);
            }

            mySQLFactory.CloseReader();

            return resu;
        }

        public List<string[]> GetPostnr()
        {
            List<string[]> resu = new List<string[]>();

            SetCommandText("SELECT ponr, bynavn FROM postnumre ORDER BY ponr");
            mySQLFactory.CreateReader();

            while (mySQLFactory.Reader.Read())
            {
                // Each entry is a two-element pair of postcode and town name, both as text.
                resu.Add(new string[] { mySQLFactory.Reader["ponr"].ToString(), mySQLFactory.Reader["bynavn"].ToString() });
            }

            mySQLFactory.CloseReader();

            return resu;
        }

        public void Dispose()
        {
            mySQLFactory.Dispose();
        }

        /// <summary>
        /// Clearing first keeps parameters from the previous query off the new command.
        /// </summary>
        private void SetCommandText(string theSQL)
        {
            mySQLFactory.ClearParameters();
            mySQLFactory.SetCommandText(theSQL);
        }
    }
}
