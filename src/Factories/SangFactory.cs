/*
 * Reads songs from the local SQLite store through one SQLiteFactory kept for the instance's
 * lifetime. GetSange fills the shared Global.Sange list, and the other methods return their
 * results. Each query clears parameters before setting its text. ReadSang is static and is also
 * used by DatabaseFactory for server rows.
 */
using Songs.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace Songs.Factories
{
    internal class SangFactory : IDisposable
    {
        // DB Locall

        private SQLiteFactory mySQLiteFactory = new SQLiteFactory();

        public void GetSange()
        {
            // Replaced rather than appended to, so a second call reloads the list completely.
            Global.Sange = new List<Sang>();

            mySQLiteFactory.ClearParameters();
            // Only songs of enabled groups, sorted by title. The audio column is not selected, so
            // the audio is fetched per song with GetBaggrundsSang.
            mySQLiteFactory.SetCommandText("SELECT sangID, Sange.gruppeID, usbID, titel, filtype, tekst, tekst2, tekst3, flip, flip2 FROM Sange " +
                                           "INNER JOIN Grupper ON Sange.gruppeID = Grupper.gruppeID WHERE Grupper.IsEnabled = 1 ORDER BY titel");
            mySQLiteFactory.CreateReader();

            while (mySQLiteFactory.Reader.Read())
            {
                Global.Sange.Add(ReadSang(mySQLiteFactory.Reader));
            }

            mySQLiteFactory.CloseReader();
        }

        public List<BaggrundsSang> GetBaggrundsmusik(List<int> gruppeIDs)
        {
            List<BaggrundsSang> resu = new List<BaggrundsSang>();

            mySQLiteFactory.ClearParameters();
            // The IDs are joined into the IN list; for example, [3, 7] gives "IN (3,7)".
            mySQLiteFactory.SetCommandText("SELECT sangID, gruppeID, titel FROM Sange WHERE gruppeID IN (" + string.Join(",", gruppeIDs) + ")");
            mySQLiteFactory.CreateReader();

            while (mySQLiteFactory.Reader.Read())
            {
                BaggrundsSang sang = new BaggrundsSang();
                sang.sangID = Convert.ToInt32(mySQLiteFactory.Reader["sangID"]);
                sang.gruppeID = Convert.ToInt32(mySQLiteFactory.Reader["gruppeID"]);
                sang.titel = mySQLiteFactory.Reader["titel"].ToString();
                resu.Add(sang);
            }

            mySQLiteFactory.CloseReader();

            return resu;
        }

        public byte[] GetBaggrundsSang(int sangID, int gruppeID)
        {
            mySQLiteFactory.ClearParameters();
            mySQLiteFactory.SetCommandText("SELECT bytes FROM Sange WHERE sangID=@sangID AND gruppeID=@gruppeID");
            mySQLiteFactory.AddParameter("sangID", sangID);
            mySQLiteFactory.AddParameter("gruppeID", gruppeID);

            // Returns null when no row matches or the value is not a byte array.
            return mySQLiteFactory.Command.ExecuteScalar() as byte[];
        }

        public void Dispose()
        {
            mySQLiteFactory.Dispose();
        }

        // All of a song but its bytes, from the local or the server database
        public static Sang ReadSang(IDataRecord theReader)
        {
            Sang sang = new Sang();
            sang.sangID = Convert.ToInt32(theReader["sangID"]);
            sang.gruppeID = Convert.ToInt32(theReader["gruppeID"]);
            sang.usbID = Convert.ToInt32(theReader["usbID"]);
            sang.titel = theReader["titel"].ToString();
            sang.filtype = theReader["filtype"].ToString();
            // Each lyric page becomes null when its column is not a byte array, for example a
            // database null.
            sang.tekst = theReader["tekst"] as byte[];
            sang.tekst2 = theReader["tekst2"] as byte[];
            sang.tekst3 = theReader["tekst3"] as byte[];
            // A null flip or flip2 leaves the property at 0.
            if (theReader["flip"] != DBNull.Value)
                sang.flip = Convert.ToInt32(theReader["flip"]);
            if (theReader["flip2"] != DBNull.Value)
                sang.flip2 = Convert.ToInt32(theReader["flip2"]);

            return sang;
        }
    }
}
