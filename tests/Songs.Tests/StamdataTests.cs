/*
 * Tests KundeFactory.UpdateKunde, which takes an edited copy of the customer together with a
 * Changes record, applies it to the server and the local database, and records the changes.
 * EditedKunde builds that copy from the locally stored customer. The failing cases (a server that
 * rejects the edit, a locked local database, an unreachable server) return false, set
 * Error.Function to the failing step and leave the data unchanged.
 */
using System;
using System.Linq;
using Songs.Factories;
using Songs.Models;
using Xunit;

namespace Songs.Tests
{
    public class StamdataTests : SongsTest
    {
        private static Kunde EditedKunde()
        {
            // Global.Kunde is loaded before cloning, so the edits go to the copy and Global.Kunde
            // keeps the stored values.
            Global.Kunde = new KundeFactory().GetKundeInfo();
            Kunde tmpKunde = (Kunde)Global.Kunde.Clone();
            tmpKunde.telefon = "99887766";
            tmpKunde.abonnementer = 4;
            tmpKunde.stamdatadato = DateTime.Now;
            // The edit holds three changes: one licence change, one added group and one removed
            // PC.
            tmpKunde.changes = new Changes();
            tmpKunde.changes.changeLicenses = 1;
            tmpKunde.changes.addGrupper.Add(tmpKunde.Grupper.Single(G => G.gruppeID == 3));
            tmpKunde.changes.removePC.Add(tmpKunde.PCer.Single(P => P.pcnavn == "SALEN"));

            return tmpKunde;
        }

        [Fact]
        public void UpdateKunde_ChangesServerAndLocalRowsAndRecordsTheChanges()
        {
            Install("kor@test.example", "Hemmelig1");
            Kunde tmpKunde = EditedKunde();
            KundeFactory kundeFactory = new KundeFactory();

            Assert.True(kundeFactory.UpdateKunde(tmpKunde));

            Assert.Equal("99887766", Server("SELECT telefon FROM kunder WHERE kundeID=1"));
            Assert.Equal(4, Server("SELECT abonnementer FROM kunder WHERE kundeID=1"));
            // COUNT comes back from the server as a long, hence 1L.
            Assert.Equal(1L, Server("SELECT COUNT(*) FROM KunderOgGrupper WHERE kundeID=1 AND gruppeID=3 AND approved=1"));
            Assert.Equal(0L, Server("SELECT COUNT(*) FROM PCnavne WHERE kundeID=1 AND pcnavn='SALEN'"));
            Assert.Equal("99887766", kundeFactory.GetKundeInfo().telefon);
            Assert.True(new GruppeFactory().GetOrgGrupper().Single(G => G.gruppeID == 3).IsEnabled);
            Assert.Equal(new[] { "KONTOR" }, kundeFactory.GetPCnavne().Select(P => P.pcnavn));

            Changes changes = kundeFactory.GetChanges();
            Assert.Equal(1, changes.kundeID);
            Assert.True(changes.dato > DateTime.Now.AddMinutes(-1));
            Assert.Equal(1, changes.changeLicenses);
            Assert.Equal(3, changes.addGrupper.Single().gruppeID);
            Assert.Empty(changes.removeGrupper);
            Assert.Equal("SALEN", changes.removePC.Single().pcnavn);
            // Three changes: the licence change, group 3 and the PC.
            Assert.Equal(3, changes.changeCount);
        }

        [Fact]
        public void UpdateKunde_ThatFailsOnTheServer_ChangesNothing()
        {
            Install("kor@test.example", "Hemmelig1");
            Kunde tmpKunde = EditedKunde();
            // Adding group 1 as well makes the server step fail; the checks below show that no
            // server or local row changed and no Changes record was kept.
            tmpKunde.changes.addGrupper.Add(tmpKunde.Grupper.Single(G => G.gruppeID == 1));
            KundeFactory kundeFactory = new KundeFactory();

            Assert.False(kundeFactory.UpdateKunde(tmpKunde));

            Assert.Equal("UpdateKunde", kundeFactory.Error.Function);
            // 11223344 is the telephone number from before the edit.
            Assert.Equal("11223344", Server("SELECT telefon FROM kunder WHERE kundeID=1"));
            Assert.Equal(0L, Server("SELECT COUNT(*) FROM KunderOgGrupper WHERE kundeID=1 AND gruppeID=3"));
            Assert.Null(kundeFactory.GetChanges());
            Assert.Equal("11223344", kundeFactory.GetKundeInfo().telefon);
            Assert.False(new GruppeFactory().GetOrgGrupper().Single(G => G.gruppeID == 3).IsEnabled);
        }

        [Fact]
        public void UpdateKunde_ThatCannotBeSaved_ReportsTheError()
        {
            Install("kor@test.example", "Hemmelig1");
            Kunde tmpKunde = EditedKunde();
            KundeFactory kundeFactory = new KundeFactory();

            WhileLocked(() => Assert.False(kundeFactory.UpdateKunde(tmpKunde)));
            Assert.Equal("CommitTransaction", kundeFactory.Error.Function);
            // The local telephone number is unchanged after the failed commit.
            Assert.Equal("11223344", kundeFactory.GetKundeInfo().telefon);

            // A new factory, so the Error from the locked attempt is not what gets checked.
            kundeFactory = new KundeFactory();
            WithoutServer(() => Assert.False(kundeFactory.UpdateKunde(tmpKunde)));
            Assert.Equal("UpdateKunde", kundeFactory.Error.Function);
        }

        [Fact]
        public void ChangeCount_CountsTheLicenceChangeToo()
        {
            Changes changes = new Changes();
            Assert.Equal(0, changes.changeCount);
            changes.changeLicenses = -1;
            // A licence change of -1 counts as one change, just as +1 does.
            Assert.Equal(1, changes.changeCount);
        }
    }
}
