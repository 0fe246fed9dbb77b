/*
 * Tests how SangFactory chooses songs: GetSange reads only the songs of groups enabled in the
 * local database, while GetBaggrundsmusik uses the group IDs it is given and ignores IsEnabled.
 * GetBaggrundsSang returns the bytes of a single song, looked up by song and group.
 */
using System.Collections.Generic;
using System.Linq;
using Songs.Factories;
using Songs.Models;
using Xunit;

namespace Songs.Tests
{
    public class SangTests : SongsTest
    {
        [Fact]
        public void SongsAndBackgroundMusic_ComeFromTheRightGroups()
        {
            Install("kor@test.example", "Hemmelig1");
            // Group 1 is disabled locally after the install, so its 120 songs are still in the
            // Sange table.
            Local("UPDATE Grupper SET IsEnabled=0 WHERE gruppeID=1");

            using (var sangFactory = new SangFactory())
            {
                sangFactory.GetSange();
                Assert.Equal(new[] { "Folkesang A", "Folkesang B" }, Global.Sange.Select(S => S.titel));
                Assert.Equal(new byte[] { 0x0D }, Global.Sange[1].tekst3);
                Assert.Equal(60, Global.Sange[1].flip2);

                // Group 1 is disabled yet all 120 of its songs come back, so this call filters
                // only by the IDs passed in.
                List<BaggrundsSang> sange = sangFactory.GetBaggrundsmusik(new List<int> { 1 });
                Assert.Equal(120, sange.Count);
                Assert.All(sange, S => Assert.Equal(1, S.gruppeID));
                // An empty ID list gives an empty result.
                Assert.Empty(sangFactory.GetBaggrundsmusik(new List<int>()));

                Assert.Equal(new byte[] { 0xB2, 0xB2 }, sangFactory.GetBaggrundsSang(202, 2));
            }
        }
    }
}
