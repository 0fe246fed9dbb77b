/*
 * Song group; ToString returns its name, so list controls display it directly.
 */
namespace Songs.Models
{
    public class Gruppe
    {
        public int gruppeID { get; set; }
        public string gruppenavn { get; set; }
        public bool IsEnabled { get; set; }

        public override string ToString()
        {
            return gruppenavn;
        }
    }
}
