/*
 * A PC name registered to a customer, with an enabled flag.
 */
namespace Songs.Models
{
    public class PCnavn
    {
        public int kundeID { get; set; }
        public string pcnavn { get; set; }
        public bool IsEnabled { get; set; }
    }
}
