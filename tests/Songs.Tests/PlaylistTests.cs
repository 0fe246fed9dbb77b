/*
 * Tests a playlist's life through PlaylistFactory, whose methods work on Global.presentPlaylist
 * instead of taking a playlist argument. CreateNewPlaylist sets that playlist up, the test fills
 * it, and AddNewPlaylist, UpdatePlayList and DeletePlaylist write it to the local database.
 * Failures are not thrown: they leave a record in Error whose Function names the step that failed.
 */
using System;
using System.IO;
using System.Linq;
using Songs.Factories;
using Songs.Models;
using Xunit;

namespace Songs.Tests
{
    public class PlaylistTests : SongsTest
    {
        [Fact]
        public void Playlist_IsCreatedReadChangedAndDeleted()
        {
            Install("kor@test.example", "Hemmelig1");
            using (var sangFactory = new SangFactory())
            {
                // GetSange fills Global.Sange, the list the test picks its songs from.
                sangFactory.GetSange();
            }
            PlaylistFactory playlistFactory = new PlaylistFactory();

            playlistFactory.CreateNewPlaylist();
            Global.presentPlaylist.navn = "Søndag";
            // Each song gets sangOrder 3, 2, 1 in the order it is added.
            foreach (Sang sang in Global.Sange.Where(S => S.gruppeID == 2 || S.sangID == 7))
            {
                sang.sangOrder = 3 - Global.presentPlaylist.Songs.Count;
                Global.presentPlaylist.Songs.Add(sang);
            }
            playlistFactory.AddNewPlaylist();

            Playlist playlist = playlistFactory.GetPlaylists().Single();
            Assert.Equal("Søndag", playlist.navn);
            // The stored date is compared to within a second rather than exactly.
            Assert.Equal(Global.presentPlaylist.dato, playlist.dato, TimeSpan.FromSeconds(1));
            var songs = playlistFactory.GetSongs(playlist.playlistID);
            Assert.Equal(new[] { 7, 202, 201 }, songs.Select(S => S.sangID));
            // The song's bytes, tekst2 and flip are read from the Sange row the install stored for
            // song 202.
            Assert.Equal(new byte[] { 0xB2, 0xB2 }, songs[1].bytes);
            Assert.Equal(new byte[] { 0x0C }, songs[1].tekst2);
            Assert.Equal(30, songs[1].flip);

            Global.presentPlaylist.navn = "Mandag";
            Global.presentPlaylist.changedato = DateTime.Now;
            // Index 0 is song 201, the first song added with sangOrder 3; after the update only 7
            // and 202 remain in the saved list.
            Global.presentPlaylist.Songs.RemoveAt(0);
            playlistFactory.UpdatePlayList();
            Assert.Equal("Mandag", playlistFactory.GetPlaylists().Single().navn);
            Assert.Equal(new[] { 7, 202 }, playlistFactory.GetSongs(playlist.playlistID).Select(S => S.sangID));

            playlistFactory.CreateNewPlaylist();
            // A new playlist takes the ID that follows the saved one.
            Assert.Equal(playlist.playlistID + 1, Global.presentPlaylist.playlistID);

            // DeletePlaylist deletes whatever presentPlaylist's ID points at, so the ID is set
            // back to the saved playlist.
            Global.presentPlaylist.playlistID = playlist.playlistID;
            playlistFactory.DeletePlaylist();
            Assert.Empty(playlistFactory.GetPlaylists());
            // The playlist's songs are deleted along with it.
            Assert.Empty(playlistFactory.GetSongs(playlist.playlistID));
            // Error stays null because every call above succeeded.
            Assert.Null(playlistFactory.Error);
        }

        [Fact]
        public void Playlist_ThatCannotBeSaved_ReportsTheError()
        {
            Install("kor@test.example", "Hemmelig1");
            string dbFileName = Global.DBFileName;
            PlaylistFactory playlistFactory = new PlaylistFactory();
            playlistFactory.CreateNewPlaylist();
            Global.presentPlaylist.navn = "Søndag";

            // While another connection holds the database, the commit fails; Error names
            // CommitTransaction, and the empty list shows that nothing was saved.
            WhileLocked(playlistFactory.AddNewPlaylist);
            Assert.Equal("CommitTransaction", playlistFactory.Error.Function);
            Assert.Empty(playlistFactory.GetPlaylists());

            // A database that cannot be opened
            playlistFactory = new PlaylistFactory();
            // The file would sit in a folder that does not exist, so the database cannot be opened
            // and the error is named after AddNewPlaylist itself.
            Global.DBFileName = Path.Combine(dbFileName + ".missing", "songs.db");
            playlistFactory.AddNewPlaylist();
            // The name is restored before the asserts, so Dispose deletes the file this test
            // created.
            Global.DBFileName = dbFileName;
            Assert.Equal("AddNewPlaylist", playlistFactory.Error.Function);
        }
    }
}
