/*
 * Process-wide state shared by windows and factories: the current customer, the loaded songs, the
 * selected playlist, the app version and the local database path, plus JSON helpers for Changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Songs.Factories;

namespace Songs.Models
{
    public static class Global
    {
        /// <summary>
        /// ToString(3) keeps major, minor and build; for example, 1.4.2.
        /// </summary>
        public static string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        public static Kunde Kunde;
        /// <summary>
        /// The local database sits in a nordlyd folder under the user's local application data.
        /// </summary>
        public static string DBFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "nordlyd", "songs.db");
        public static Playlist presentPlaylist;
        public static List<Sang> Sange;

        public static bool IsOnline()
        {
            // Each call creates a new KundeFactory and checks the connection again; nothing is
            // cached.
            return new KundeFactory().CheckConnection();
        }

        public static byte[] Serialize(Changes theChanges)
        {
            return JsonSerializer.SerializeToUtf8Bytes(theChanges);
        }

        public static Changes Deserialize(byte[] theBytes)
        {
            return JsonSerializer.Deserialize<Changes>(theBytes);
        }
    }
}
