/*
 * Named SQL script text, as read from the server's sqlscripts table.
 */
namespace Songs.Models
{
    public class SqlScript
    {
        public string navn { get; set; }
        public string sql { get; set; }
    }
}
