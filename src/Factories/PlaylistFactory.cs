/*
 * Manages playlists in the local SQLite store, using the shared Global.presentPlaylist as the
 * playlist to write. CreateNewPlaylist has to run before AddNewPlaylist, since it replaces
 * Global.presentPlaylist with an empty playlist holding the next free ID and the current time.
 * Each write runs in one transaction and keeps a Playlists row and its SongsOnPlaylist rows
 * together. Caught exceptions are stored in Error through FillError instead of thrown;
 * GetPlaylists and GetSongs then return null.
 */
using Songs.Models;
using System;
using System.Collections.Generic;

namespace Songs.Factories
{
    internal class PlaylistFactory
    {
        public ErrorMessage Error { get; private set; }

        /// <summary>
        /// Inserts Global.presentPlaylist and one SongsOnPlaylist row per song, keeping each song's
        /// own sangOrder; the playlistID parameter from the first insert is reused by the song
        /// inserts.
        /// </summary>
        public void AddNewPlaylist()
        {
            using (var sqLiteFactory = new SQLiteFactory())
            {
                try
                {
                    sqLiteFactory.BeginTransaction();

                    sqLiteFactory.SetCommandText($"INSERT INTO Playlists (playlistID, navn, dato, changedato) VALUES (@playlistID, @navn, @dato, @changedato)");
                    sqLiteFactory.AddParameter("playlistID", Global.presentPlaylist.playlistID);
                    sqLiteFactory.AddParameter("navn", Global.presentPlaylist.navn);
                    sqLiteFactory.AddParameter("dato", Global.presentPlaylist.dato);
                    sqLiteFactory.AddParameter("changedato", Global.presentPlaylist.changedato);

                    sqLiteFactory.SubmitChanges();

                    sqLiteFactory.SetCommandText($"INSERT INTO SongsOnPlaylist (playlistID, gruppeID, sangID, sangOrder) VALUES (@playlistID, @gruppeID, @sangID, @sangOrder)");
                    // Placeholder values added once; the loop below sets them per song so one
                    // command is reused for every row.
                    sqLiteFactory.AddParameter("gruppeID", 0);
                    sqLiteFactory.AddParameter("sangID", 0);
                    sqLiteFactory.AddParameter("sangOrder", 0);

                    foreach (Sang sang in Global.presentPlaylist.Songs)
                    {
                        sqLiteFactory.SetParamValue("sangID", sang.sangID);
                        sqLiteFactory.SetParamValue("gruppeID", sang.gruppeID);
                        sqLiteFactory.SetParamValue("sangOrder", sang.sangOrder);
                        sqLiteFactory.SubmitChanges();
                    }

                    // A failed commit copies the factory's Error rather than throwing.
                    if (!sqLiteFactory.CommitTransaction())
                        this.Error = sqLiteFactory.Error;
                }
                catch (Exception ex)
                {
                    sqLiteFactory.RollBackTransaction();
                    this.FillError("AddNewPlaylist", ex.Message.ToString(), ex.StackTrace.ToString());
                }
            }
        }
        /// <summary>
        /// Removes Global.presentPlaylist: its song links first, then its Playlists row, both in
        /// one transaction.
        /// </summary>
        public void DeletePlaylist()
        {
            using (var sqLiteFactory = new SQLiteFactory())
            {
                try
                {
                    sqLiteFactory.BeginTransaction();

                    sqLiteFactory.SetCommandText($"DELETE FROM SongsOnPlaylist WHERE playlistID=@playlistID");
                    sqLiteFactory.AddParameter("playlistID", Global.presentPlaylist.playlistID);

                    sqLiteFactory.SubmitChanges();

                    // Reuses the @playlistID parameter already added for the previous delete.
                    sqLiteFactory.SetCommandText($"DELETE FROM Playlists WHERE playlistID=@playlistID");
                    sqLiteFactory.SubmitChanges();

                    if (!sqLiteFactory.CommitTransaction())
                        this.Error = sqLiteFactory.Error;
                }
                catch (Exception ex)
                {
                    sqLiteFactory.RollBackTransaction();
                    this.FillError("DeletePlaylist", ex.Message.ToString(), ex.StackTrace.ToString());
                }
            }
        }
        /// <summary>
        /// Prepares the in-memory playlist only; nothing is written to the database until
        /// AddNewPlaylist runs.
        /// </summary>
        public void CreateNewPlaylist()
        {
            Global.presentPlaylist = new Playlist();
            Global.presentPlaylist.playlistID = this.GetNewID();
            Global.presentPlaylist.dato = DateTime.Now;
        }

        /// <summary>
        /// Lists every playlist, newest dato first; changedato stays unset when its column is NULL.
        /// Any exception gives null instead of a list.
        /// </summary>
        public List<Playlist> GetPlaylists()
        {
            List<Playlist> resu = new List<Playlist>();

            Playlist play = null;

            using (var sqLiteFactory = new SQLiteFactory())
            {
                try
                {
                    sqLiteFactory.SetCommandText($"SELECT * FROM playlists ORDER BY dato DESC");

                    sqLiteFactory.CreateReader();

                    while (sqLiteFactory.Reader.Read())
                    {
                        play = new Playlist();
                        play.playlistID = (int)sqLiteFactory.Reader["playlistID"];
                        play.navn = sqLiteFactory.Reader["navn"].ToString();
                        play.dato = (DateTime)sqLiteFactory.Reader["dato"];
                        if (sqLiteFactory.Reader["changedato"] != DBNull.Value)
                            play.changedato = (DateTime)sqLiteFactory.Reader["changedato"];

                        resu.Add(play);
                    }
                }
                catch (Exception ex)
                {
                    this.FillError("GetPlaylists", ex.Message.ToString(), ex.StackTrace.ToString());
                    resu = null;
                }
            }

            return resu;
        }
        /// <summary>
        /// Returns the songs of one playlist in sangOrder, read from view_songsonplaylist, or null
        /// when an exception occurs.
        /// </summary>
        public List<Sang> GetSongs(int playlistID)
        {
            List<Sang> resu = new List<Sang>();

            Sang sang = null;
            using (var sqLiteFactory = new SQLiteFactory())
            {
                try
                {
                    sqLiteFactory.SetCommandText($"SELECT * FROM view_songsonplaylist WHERE playlistID=@playlistID ORDER BY sangOrder");
                    sqLiteFactory.AddParameter("playlistID", playlistID);

                    sqLiteFactory.CreateReader();

                    while (sqLiteFactory.Reader.Read())
                    {
                        sang = new Sang();
                        sang.gruppeID = (int)sqLiteFactory.Reader["gruppeID"];
                        sang.sangID = (int)sqLiteFactory.Reader["sangID"];
                        sang.titel = sqLiteFactory.Reader["titel"].ToString();
                        sang.bytes = (byte[])sqLiteFactory.Reader["bytes"];
                        // tekst2 and flip are read only when tekst is present, so a song without
                        // tekst keeps both unset.
                        if (sqLiteFactory.Reader["tekst"] != DBNull.Value)
                        {
                            sang.tekst = (byte[])sqLiteFactory.Reader["tekst"];
                            if (sqLiteFactory.Reader["tekst2"] != DBNull.Value)
                                sang.tekst2 = (byte[])sqLiteFactory.Reader["tekst2"];
                            if (sqLiteFactory.Reader["flip"] != DBNull.Value)
                                sang.flip = (int)sqLiteFactory.Reader["flip"];
                        }
                        
                        sang.sangOrder = (int)sqLiteFactory.Reader["sangOrder"];

                        resu.Add(sang);
                    }
                }
                catch (Exception ex)
                {
                    this.FillError("GetSongs", ex.Message.ToString(), ex.StackTrace.ToString());
                    resu = null;
                }
            }
            return resu;
        }
        /// <summary>
        /// Updates the name and changedato, deletes every SongsOnPlaylist row for the playlist,
        /// then inserts the current song list, so removed or reordered songs end up matching
        /// Global.presentPlaylist.Songs.
        /// </summary>
        public void UpdatePlayList()
        {
            using (var sqLiteFactory = new SQLiteFactory())
            {
                try
                {
                    sqLiteFactory.BeginTransaction();

                    sqLiteFactory.SetCommandText($"UPDATE Playlists SET navn=@navn, changedato=@changedato WHERE playlistID=@playlistID");
                    sqLiteFactory.AddParameter("navn", Global.presentPlaylist.navn);
                    sqLiteFactory.AddParameter("changedato", Global.presentPlaylist.changedato);
                    sqLiteFactory.AddParameter("playlistID", Global.presentPlaylist.playlistID);

                    sqLiteFactory.SubmitChanges();

                    // The @playlistID parameter from the UPDATE is reused for the delete and the
                    // inserts below.
                    sqLiteFactory.SetCommandText($"DELETE FROM SongsOnPlaylist WHERE playlistID=@playlistID");

                    sqLiteFactory.SubmitChanges();

                    sqLiteFactory.SetCommandText($"INSERT INTO SongsOnPlaylist (PlaylistID, gruppeID, sangID, sangOrder) VALUES (@playlistID, @gruppeID, @sangID, @sangOrder)");
                    sqLiteFactory.AddParameter("gruppeID", 0);
                    sqLiteFactory.AddParameter("sangID", 0);
                    sqLiteFactory.AddParameter("sangOrder", 0);

                    foreach (Sang sang in Global.presentPlaylist.Songs)
                    {
                        sqLiteFactory.SetParamValue("gruppeID", sang.gruppeID);
                        sqLiteFactory.SetParamValue("sangID", sang.sangID);
                        sqLiteFactory.SetParamValue("sangOrder", sang.sangOrder);
                        sqLiteFactory.SubmitChanges();
                    }

                    if (!sqLiteFactory.CommitTransaction())
                        this.Error = sqLiteFactory.Error;
                }
                catch (Exception ex)
                {
                    sqLiteFactory.RollBackTransaction();
                    this.FillError("UpdatePlayList", ex.Message.ToString(), ex.StackTrace.ToString());
                }
            }
        }

        /// <summary>
        /// The next ID is the highest playlistID plus one; IDs 2, 5 and 7 give 8. An empty table
        /// makes MAX return NULL, so the default of 1 is kept.
        /// </summary>
        private int GetNewID()
        {
            int resu = 1;

            using (var sqLiteFactory = new SQLiteFactory())
            {

                sqLiteFactory.SetCommandText($"SELECT MAX(playlistID) AS maxID FROM Playlists");

                sqLiteFactory.CreateReader();

                if (sqLiteFactory.Reader.Read())
                {
                    if(sqLiteFactory.Reader["maxID"] != DBNull.Value)
                        resu = Convert.ToInt32(sqLiteFactory.Reader["maxID"]) + 1;
                }
            }

            return resu;
        }
        /// <summary>
        /// Replaces Error with a new ErrorMessage stamped with the current time, this class's name
        /// and the failing method's name.
        /// </summary>
        private void FillError(string theFunction, string theException, string theStackTrace)
        {
            this.Error = new ErrorMessage();
            Error.Date = DateTime.Now;
            Error.Entity = "PlaylistFactory";
            Error.Function = theFunction;
            Error.Message = theException;
            Error.StackTrace = theStackTrace;
        }
    }
}
