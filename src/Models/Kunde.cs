/*
 * Customer record with contact, login, subscription and sync dates, plus the groups, PCs and
 * pending changes. App compares stamdatadato with the server's, and MainWindow compares
 * changesdato with the server's change date.
 */
using System;
using System.Collections.Generic;

namespace Songs.Models
{
    public class Kunde : ICloneable
    {
        public int kundeID { get; set; }
        public string kundenavn { get; set; }
        public string adresse { get; set; }
        public string sted { get; set; }
        public string postnr { get; set; }
        public string bynavn { get; set; }
        public string kontaktperson { get; set; }
        public string telefon { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public DateTime tilmeldt { get; set; }
        public DateTime lastpayment { get; set; }
        public bool IsEnabled { get; set; }
        public int abonnementer { get; set; }
        public DateTime stamdatadato { get; set; }
        public DateTime changesdato { get; set; }
        public bool IsLoggedIn { get; set; }
        public List<Gruppe> Grupper { get; set; }
        public List<PCnavn> PCer { get; set; }
        public Changes changes { get; set; }

        public object Clone()
        {
            // A shallow copy: the Grupper, PCer and changes objects are shared with the clone.
            return MemberwiseClone();
        }
    }
}
