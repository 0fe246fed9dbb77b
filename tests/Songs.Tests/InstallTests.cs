/*
 * Tests DatabaseFactory's server calls (login, groups, PCs, paged song fetches) and the local
 * install that SongsTest.Install builds from them. Each test starts from the server's test data
 * loaded anew and a fresh local database file. LoginUser fills Global.Kunde, which GetGrupper and
 * the later checks read, so login has to come first.
 */
using System;
using System.Linq;
using Songs.Factories;
using Songs.Models;
using Xunit;

namespace Songs.Tests
{
    public class InstallTests : SongsTest
    {
        [Fact]
        public void LoginUser_GivesTheServersCustomerOnlyForTheRightPassword()
        {
            using (var database = new DatabaseFactory())
            {
                // This password differs from the right one only in the case of its first letter,
                // and Global.Kunde stays null, so the password check is case-sensitive.
                database.LoginUser("kor@test.example", "hemmelig1");
                Assert.Null(Global.Kunde);

                database.LoginUser("kor@test.example", "Hemmelig1");
                Assert.Equal("Kirkekoret", Global.Kunde.kundenavn);
                Assert.Equal("Aarhus C", Global.Kunde.bynavn);
                Assert.Equal(new DateTime(2026, 11, 1), Global.Kunde.lastpayment);
                Assert.Equal(3, Global.Kunde.abonnementer);
                // The PC names are sorted before comparing, so the test does not depend on the
                // order the server returns them in.
                Assert.Equal(new[] { "KONTOR", "SALEN" }, database.GetPCnavne().Select(P => P.pcnavn).OrderBy(P => P));

                // GetGrupper stores the groups on Global.Kunde.Grupper, and the checks read them
                // there; the third group is not enabled for this customer.
                database.GetGrupper(Global.Kunde.kundeID);
                Assert.Equal(new[] { true, true, false }, Global.Kunde.Grupper.Select(G => G.IsEnabled));
                // The server count of 122 is more than the 120 songs of group 1 that the paging
                // test reads.
                Assert.Equal(122, database.CountSongs());
            }
        }

        [Fact]
        public void LoginUser_GivesNullWhenTheServerCannotBeReached()
        {
            WithoutServer(() =>
            {
                // Global.Kunde is set to a non-null value first, so the null checked below can
                // only come from the failed LoginUser.
                Global.Kunde = new Kunde();
                using (var database = new DatabaseFactory())
                {
                    database.LoginUser("kor@test.example", "Hemmelig1");
                }
                Assert.Null(Global.Kunde);
                Assert.False(Global.IsOnline());
            });
            // Once WithoutServer has restored SONGS_CONNECTION, IsOnline reports true again.
            Assert.True(Global.IsOnline());
        }

        [Fact]
        public void GetSongs_PagedAsTheWindowsPageIt_GivesEverySongOfTheGroupOnce()
        {
            using (var database = new DatabaseFactory())
            {
                // AllSongs passes the last sangID of each batch as the cursor for the next one;
                // IDs 1 to 120 in order show that no batch repeats or skips a song.
                var songs = AllSongs(database, 1);

                Assert.Equal(Enumerable.Range(1, 120), songs.Select(S => S.sangID));
                Assert.Equal(new byte[] { 0, 120 }, songs[119].bytes);
                Assert.Equal(40, songs[0].flip);
                // A missing tekst3 comes back as null, not as an empty array.
                Assert.Null(songs[0].tekst3);
            }
        }

        [Fact]
        public void Install_GivesALocalDatabaseThatTheProgramReads()
        {
            // Install writes the new local file that KundeFactory, SangFactory and PlaylistFactory
            // then read through Global.DBFileName.
            Install("kor@test.example", "Hemmelig1");

            Kunde kunde = new KundeFactory().GetKundeInfo();
            Assert.Equal("Kirkekoret", kunde.kundenavn);
            Assert.Equal("Aarhus C", kunde.bynavn);
            Assert.Null(kunde.sted);
            Assert.True(kunde.IsEnabled);
            Assert.Equal(new DateTime(2026, 1, 1), kunde.stamdatadato);
            // The local database has a group -1 as well as the server's three groups.
            Assert.Equal(new[] { -1, 1, 2, 3 }, kunde.Grupper.Select(G => G.gruppeID));
            Assert.Equal(2, kunde.PCer.Count);

            using (var sangFactory = new SangFactory())
            {
                sangFactory.GetSange();
            }
            // Install copies songs only for enabled groups: the 120 of group 1 plus the 2 of group
            // 2.
            Assert.Equal(122, Global.Sange.Count);

            Assert.Empty(new PlaylistFactory().GetPlaylists());
        }
    }
}
