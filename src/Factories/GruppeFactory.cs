/*
 * Reads every group from the local SQLite store in ID order, including disabled ones. It opens and
 * disposes its own SQLiteFactory on each call.
 */
using Songs.Models;
using System;
using System.Collections.Generic;

namespace Songs.Factories
{
    internal class GruppeFactory
    {
        public List<Gruppe> GetOrgGrupper()
        {
            List<Gruppe> resu = new List<Gruppe>();

            using (var sqLiteFactory = new SQLiteFactory())
            {
                sqLiteFactory.SetCommandText($"SELECT * FROM Grupper ORDER BY gruppeID");
                sqLiteFactory.CreateReader();

                while (sqLiteFactory.Reader.Read())
                {
                    Gruppe gruppe = new Gruppe();
                    gruppe.gruppeID = Convert.ToInt32(sqLiteFactory.Reader["gruppeID"]);
                    gruppe.gruppenavn = sqLiteFactory.Reader["gruppenavn"].ToString();
                    // Locally the enabled state is stored in an IsEnabled column, unlike the
                    // server's approved column.
                    gruppe.IsEnabled = Convert.ToBoolean(sqLiteFactory.Reader["IsEnabled"]);
                    resu.Add(gruppe);
                }
            }

            return resu;
        }
    }
}
