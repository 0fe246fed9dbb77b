/*
 * Named playlist with creation and change timestamps; Songs starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace Songs.Models
{
    public class Playlist
    {
        public int playlistID { get; set; }
        public string navn { get; set; }
        public DateTime dato { get; set; }
        public DateTime changedato { get; set; }
        public List<Sang> Songs { get; set; } = new List<Sang>();
    }
}
