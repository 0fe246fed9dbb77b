/*
 * Light song entry with ID, group and title only, with no audio or lyrics, as returned by
 * GetBaggrundsmusik.
 */
namespace Songs.Models
{
    public class BaggrundsSang
    {
        public int sangID { get; set; }
        public int gruppeID { get; set; }
        public string titel { get; set; }
    }
}
