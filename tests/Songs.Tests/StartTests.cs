/*
 * Tests the start-up steps of KundeFactory against the server: LoginUser brings the server's
 * payment state onto Global.Kunde, and GetServerkundeInfo together with UpdateStamdata copies
 * newer master data into the local database. Each test first loads Global.Kunde from the local
 * database, because the methods under test work on it.
 */
using System;
using Songs.Factories;
using Songs.Models;
using Xunit;

namespace Songs.Tests
{
    public class StartTests : SongsTest
    {
        [Fact]
        public void LoginUser_TakesPaymentStateFromTheServer()
        {
            // This customer is closed on the server, yet Install stores IsEnabled as true locally.
            Install("lukket@test.example", "Hemmelig2");
            KundeFactory kundeFactory = new KundeFactory();
            Global.Kunde = kundeFactory.GetKundeInfo();
            Assert.True(Global.Kunde.IsEnabled);

            // LoginUser overwrites IsEnabled and lastpayment on Global.Kunde with the server's
            // values.
            kundeFactory.LoginUser();

            Assert.False(Global.Kunde.IsEnabled);
            Assert.Equal(new DateTime(2025, 1, 1), Global.Kunde.lastpayment);
        }

        [Fact]
        public void NewerServerStamdata_ReachTheLocalDatabase()
        {
            Install("kor@test.example", "Hemmelig1");
            // Only the name, postal code and date change on the server; the city name is not set
            // here, and the check below shows it follows the new postal code.
            Server("UPDATE kunder SET kundenavn='Domkirkekoret', postnr='8200', stamdatadato='2026-06-01' WHERE kundeID=1");
            KundeFactory kundeFactory = new KundeFactory();
            Global.Kunde = kundeFactory.GetKundeInfo();

            Kunde serverKunde = kundeFactory.GetServerkundeInfo();
            // This checks that the server's date is newer than the local one before the update
            // runs.
            Assert.True(serverKunde.stamdatadato > Global.Kunde.stamdatadato);
            kundeFactory.UpdateStamdata(serverKunde);

            Kunde kunde = kundeFactory.GetKundeInfo();
            Assert.Equal("Domkirkekoret", kunde.kundenavn);
            Assert.Equal("Aarhus N", kunde.bynavn);
            Assert.Equal(new DateTime(2026, 6, 1), kunde.stamdatadato);
        }

        [Fact]
        public void ServerCustomerWithoutAPayment_IsStillRead()
        {
            Install("kor@test.example", "Hemmelig1");
            // With lastpayment NULL on the server, the customer is still read, and the check below
            // shows LoginUser keeps the local payment date.
            Server("UPDATE kunder SET lastpayment=NULL WHERE kundeID=1");
            KundeFactory kundeFactory = new KundeFactory();
            Global.Kunde = kundeFactory.GetKundeInfo();

            Assert.Equal("Kirkekoret", kundeFactory.GetServerkundeInfo().kundenavn);
            kundeFactory.LoginUser();
            Assert.Equal(new DateTime(2026, 11, 1), Global.Kunde.lastpayment);
        }
    }
}
