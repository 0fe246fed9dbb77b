/*
 * Song row with IDs, title, file type, audio bytes and up to three lyric pages. flip and flip2 are
 * the playback seconds at which SongPlayer switches to tekst2 and tekst3.
 */
namespace Songs.Models
{
    public class Sang
    {
        public int sangID { get; set; }
        public int gruppeID { get; set; }
        public int usbID { get; set; }
        /// <summary>
        /// Set to 1-based positions when a playlist is saved.
        /// </summary>
        public int sangOrder { get; set; }
        public string titel { get; set; }
        public string filtype { get; set; }
        public byte[] bytes { get; set; }
        public byte[] tekst { get; set; }
        public byte[] tekst2 { get; set; }
        public byte[] tekst3 { get; set; }
        public int flip { get; set; }
        public int flip2 { get; set; }
    }
}
