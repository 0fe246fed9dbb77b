/*
 * Server change set for a customer, turned to and from JSON by Global.
 */
using System;
using System.Collections.Generic;

namespace Songs.Models
{
    public class Changes
    {
        public int kundeID { get; set; }
        public DateTime dato { get; set; }
        public int changeLicenses { get; set; }
        public List<Gruppe> addGrupper { get; set; } = new List<Gruppe>();
        public List<Gruppe> removeGrupper { get; set; } = new List<Gruppe>();
        public List<PCnavn> removePC { get; set; } = new List<PCnavn>();

        public int changeCount
        {
            // A nonzero license change counts as one change, plus one per list entry; for example,
            // a license change, 2 added groups and 1 removed PC give 4.
            get { return (changeLicenses != 0 ? 1 : 0) + addGrupper.Count + removeGrupper.Count + removePC.Count; }
        }
    }
}
