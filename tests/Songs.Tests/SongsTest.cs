/*
 * Base class for every test class here. Its constructor reloads the server's test data from
 * testdata.sql and points Global.DBFileName at a new temporary file, and Dispose deletes that
 * file. The helpers install a local database the way the program does, page through a group's
 * songs, run single statements on either database, and fake a locked local database or an
 * unreachable server. Tests share the static Global state and one server, so the assembly
 * attribute turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Songs.Factories;
using Songs.Models;
using Xunit;
using SQLiteFactory = Songs.Factories.SQLiteFactory;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Songs.Tests
{
    // Each test: the server's test data loaded anew, and a new local database file
    public abstract class SongsTest : IDisposable
    {
        protected SongsTest()
        {
            using (var sqlFactory = new SQLFactory())
            {
                // testdata.sql is read from the test output folder and sent as one command.
                sqlFactory.SetCommandText(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "testdata.sql")));
                sqlFactory.SubmitChanges();
            }
            Global.DBFileName = Path.Combine(Path.GetTempPath(), "songs-test-" + Guid.NewGuid() + ".db");
            // Global is static and would carry the previous test's customer and songs over.
            Global.Kunde = null;
            Global.Sange = null;
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the file open, and File.Delete would then fail.
            SQLiteConnection.ClearAllPools();
            File.Delete(Global.DBFileName);
        }

        // The install of CreateDatabaseWindow: login, the server's scripts, the songs of the enabled groups,
        // groups, postal codes, the customer and the PCs
        protected static void Install(string theEmail, string thePassword)
        {
            // CreateFile makes an empty database; the server's scripts create its tables.
            SQLiteConnection.CreateFile(Global.DBFileName);
            using (var database = new DatabaseFactory())
            using (var local = new SQLiteFactory())
            {
                // If login fails, Global.Kunde is null and the next line throws a
                // NullReferenceException.
                database.LoginUser(theEmail, thePassword);
                database.GetGrupper(Global.Kunde.kundeID);
                database.GetPCnavne();
                // The scripts run before any insert because the inserts need the tables they
                // create.
                foreach (SqlScript script in database.GetScripts())
                    Local(local, script.sql);

                foreach (Gruppe gruppe in Global.Kunde.Grupper)
                {
                    // The inserts use VALUES without column names, so each value list must match
                    // the column order the scripts give each table.
                    Local(local, "INSERT INTO Grupper VALUES (@p0, @p1, @p2)", gruppe.gruppeID, gruppe.gruppenavn, gruppe.IsEnabled);
                    if (gruppe.IsEnabled)
                    {
                        foreach (Sang sang in AllSongs(database, gruppe.gruppeID))
                            Local(local, "INSERT INTO Sange VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)", sang.sangID, sang.gruppeID,
                                  sang.usbID, sang.titel, sang.filtype, sang.bytes, sang.tekst, sang.tekst2, sang.tekst3, sang.flip, sang.flip2);
                    }
                }
                foreach (string[] by in database.GetPostnr())
                    Local(local, "INSERT INTO PonrBy VALUES (@p0, @p1)", by[0], by[1]);

                Kunde kunde = Global.Kunde;
                // The twelfth value, true, is stored locally as IsEnabled, whatever the server's
                // payment state; the last value is the install time.
                Local(local, "INSERT INTO Admin VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)", kunde.kundeID,
                      kunde.kundenavn, kunde.adresse, kunde.sted, kunde.postnr, kunde.kontaktperson, kunde.telefon, kunde.email, kunde.password,
                      kunde.tilmeldt, kunde.lastpayment, true, kunde.abonnementer, kunde.stamdatadato, DateTime.Now);
                foreach (PCnavn pc in Global.Kunde.PCer)
                    Local(local, "INSERT INTO PCnavne VALUES (@p0, @p1, @p2)", pc.kundeID, pc.pcnavn, pc.IsEnabled);
            }
        }

        // A group's songs, fetched batch after batch as the windows fetch them
        private protected static List<Sang> AllSongs(DatabaseFactory theDatabase, int gruppeID)
        {
            List<Sang> resu = new List<Sang>();
            // The count comes first; each pass adds one batch, starting at cursor 0 and then using
            // the last sangID fetched.
            int count = theDatabase.CountSongsInGroup(gruppeID);
            while (resu.Count < count)
                resu.AddRange(theDatabase.GetSongs(gruppeID, resu.Count == 0 ? 0 : resu[resu.Count - 1].sangID));

            return resu;
        }

        private static void Local(SQLiteFactory theLocal, string theSQL, params object[] theValues)
        {
            // One SQLiteFactory serves every statement, so the previous statement's parameters are
            // cleared first.
            theLocal.ClearParameters();
            theLocal.SetCommandText(theSQL);
            for (int i = 0; i < theValues.Length; i++)
                theLocal.AddParameter("p" + i, theValues[i] ?? DBNull.Value);
            theLocal.SubmitChanges();
        }

        // Runs theAction while another connection reads the local database, so that a commit in it waits a second and finds it locked
        protected static void WhileLocked(Action theAction)
        {
            string dbFileName = Global.DBFileName;
            using (var reader = new SQLiteConnection("Data Source=" + dbFileName))
            {
                reader.Open();
                // BEGIN followed by a read takes a shared lock that lasts until this connection is
                // disposed.
                using (var lockCommand = new SQLiteCommand("BEGIN; SELECT COUNT(*) FROM Admin;", reader)) lockCommand.ExecuteScalar();
                // The suffix takes effect only because DBFileName ends up in a connection string;
                // finally restores the plain name so Dispose deletes the right file.
                Global.DBFileName = dbFileName + ";Default Timeout=1";
                try { theAction(); }
                finally { Global.DBFileName = dbFileName; }
            }
        }

        // Runs theAction with SONGS_CONNECTION pointing at a port where no server answers
        protected static void WithoutServer(Action theAction)
        {
            string setting = Environment.GetEnvironmentVariable("SONGS_CONNECTION");
            // Port 1 with a two-second timeout makes the connection fail quickly; finally restores
            // the old value, even if it was unset.
            Environment.SetEnvironmentVariable("SONGS_CONNECTION", "Server=127.0.0.1;Port=1;Uid=songs;Connection Timeout=2;");
            try { theAction(); }
            finally { Environment.SetEnvironmentVariable("SONGS_CONNECTION", setting); }
        }

        protected static object Local(string theSQL)
        {
            using (var local = new SQLiteFactory())
            {
                local.SetCommandText(theSQL);
                // ExecuteScalar returns the first column of the first row; a COUNT comes back as a
                // long.
                return local.Command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Same as Local but runs on the server through SQLFactory.
        /// </summary>
        protected static object Server(string theSQL)
        {
            using (var sqlFactory = new SQLFactory())
            {
                sqlFactory.SetCommandText(theSQL);
                return sqlFactory.Command.ExecuteScalar();
            }
        }
    }
}
