/*
 * Reads and writes customer data across two stores: a server database reached through SQLFactory
 * and a local database reached through SQLiteFactory. Server reads are keyed on
 * Global.Kunde.kundeID, so that shared customer must be loaded before those methods are called.
 * Local reads take the single admin view together with its Grupper and PCnavne tables. UpdateKunde
 * writes the same customer fields to both stores and, when a Changes object is attached, applies
 * its group and PC edits to both and records that object on the server. Failures caught during
 * updates are stored in Error through FillError rather than thrown.
 */
using Songs.Models;
using System;
using System.Collections.Generic;

namespace Songs.Factories
{
    internal class KundeFactory
    {
        /// <summary>
        /// Set only by the catch blocks of UpdateKunde and UpdateStamdata, or by a failed commit in
        /// UpdateKunde; the read methods have no try and let exceptions reach the caller.
        /// </summary>
        public ErrorMessage Error { get; set; }

        /// <summary>
        /// Creates a server factory, runs no query, and reports false when that factory holds an
        /// Error and true otherwise. This object's own Error property is not touched.
        /// </summary>
        public bool CheckConnection()
        {
            using (var sqlFactory = new SQLFactory())
            {
                if (sqlFactory.Error != null)
                    return false;
                else
                    return true;
            }
        }

        public Changes GetChanges()
        {
            // Stays null when the customer has no Changes row, so callers must handle a null
            // result.
            Changes resu = null;

            using (var sqlFactory = new SQLFactory())
            {
                // Sorting by dato descending with LIMIT 1 picks only the most recent change set
                // for the current customer.
                sqlFactory.SetCommandText($"SELECT * FROM Changes WHERE kundeID=@kundeID ORDER BY dato DESC LIMIT 1");
                sqlFactory.AddParameter("kundeID", Global.Kunde.kundeID);

                sqlFactory.CreateReader();

                if (sqlFactory.Reader.Read())
                {
                    // The blob is the serialized Changes object that UpdateKunde stores; kundeID
                    // and dato are then assigned from the row's own columns after deserializing.
                    resu = Global.Deserialize((byte[])sqlFactory.Reader["changes"]);
                    resu.kundeID = Convert.ToInt32(sqlFactory.Reader["kundeID"]);
                    resu.dato = (DateTime)sqlFactory.Reader["dato"];
                }
            }

            return resu;
           
        }
        /// <summary>
        /// Builds the locally stored customer from the first row of view_admin, then attaches its
        /// groups and PC names. When the view has no row, a blank Kunde is returned rather than
        /// null, and Grupper and PCer are never assigned.
        /// </summary>
        public Kunde GetKundeInfo()
        {
            Kunde resu = new Kunde();
            using (var sqLiteFactory = new SQLiteFactory())
            {
                sqLiteFactory.SetCommandText($"SELECT * FROM view_admin");

                sqLiteFactory.CreateReader();

                if (sqLiteFactory.Reader.Read())
                {
                    resu = new Kunde();

                    resu.kundeID = Convert.ToInt32(sqLiteFactory.Reader["kundeID"]);
                    resu.kundenavn = sqLiteFactory.Reader["kundenavn"].ToString();
                    resu.adresse = sqLiteFactory.Reader["adresse"].ToString();
                    // sted and lastpayment are the only nullable columns checked for DBNull; the
                    // other DateTime casts below expect a value in every row.
                    if (sqLiteFactory.Reader["sted"] != DBNull.Value)
                        resu.sted = sqLiteFactory.Reader["sted"].ToString();
                    resu.postnr = sqLiteFactory.Reader["postnr"].ToString();
                    resu.bynavn = sqLiteFactory.Reader["bynavn"].ToString();
                    resu.kontaktperson = sqLiteFactory.Reader["kontaktperson"].ToString();
                    resu.telefon = sqLiteFactory.Reader["telefon"].ToString();
                    resu.email = sqLiteFactory.Reader["email"].ToString();
                    resu.password = sqLiteFactory.Reader["password"].ToString();
                    resu.tilmeldt = (DateTime)sqLiteFactory.Reader["tilmeldt"];
                    if (sqLiteFactory.Reader["lastpayment"] != DBNull.Value)
                        resu.lastpayment = (DateTime)sqLiteFactory.Reader["lastpayment"];
                    resu.IsEnabled = Convert.ToBoolean(sqLiteFactory.Reader["IsEnabled"]);
                    resu.abonnementer = Convert.ToInt32(sqLiteFactory.Reader["abonnementer"]);
                    resu.stamdatadato = (DateTime)sqLiteFactory.Reader["stamdatadato"];
                    resu.changesdato = (DateTime)sqLiteFactory.Reader["changesdato"];

                    // The first reader is closed before the same factory is given the next query.
                    sqLiteFactory.CloseReader();

                    sqLiteFactory.SetCommandText($"SELECT * FROM Grupper");
                    sqLiteFactory.CreateReader();

                    // Groups are read from the local Grupper table with no customer filter, taking
                    // IsEnabled from the table itself.
                    resu.Grupper = new List<Gruppe>();
                    Gruppe gruppe = null;
                    while (sqLiteFactory.Reader.Read())
                    {
                        gruppe = new Gruppe();
                        gruppe.gruppeID = Convert.ToInt32(sqLiteFactory.Reader["gruppeID"]);
                        gruppe.gruppenavn = sqLiteFactory.Reader["gruppenavn"].ToString();
                        gruppe.IsEnabled = Convert.ToBoolean(sqLiteFactory.Reader["IsEnabled"]);
                        resu.Grupper.Add(gruppe);
                    }

                    sqLiteFactory.CloseReader();

                    // With two or more groups, an always-enabled pseudo-group with gruppeID -1 is
                    // put at index 0; for example groups 4 and 9 become the list -1, 4, 9, while a
                    // single group 4 stays as just 4.
                    if (resu.Grupper.Count > 1)
                    {
                        gruppe = new Gruppe();
                        gruppe.gruppeID = -1;
                        gruppe.gruppenavn = "Alle kategorier...";
                        gruppe.IsEnabled = true;
                        resu.Grupper.Insert(0, gruppe);
                    }

                    // PC names are read unsorted here, unlike GetPCnavne, which orders them by
                    // name.
                    sqLiteFactory.SetCommandText($"SELECT * FROM PCnavne");
                    sqLiteFactory.CreateReader();

                    resu.PCer = new List<PCnavn>();
                    PCnavn pcnavn = null;
                    while (sqLiteFactory.Reader.Read())
                    {
                        pcnavn = new PCnavn();
                        pcnavn.kundeID = Convert.ToInt32(sqLiteFactory.Reader["kundeID"]);
                        pcnavn.pcnavn = sqLiteFactory.Reader["pcnavn"].ToString();
                        pcnavn.IsEnabled = Convert.ToBoolean(sqLiteFactory.Reader["IsEnabled"]);

                        resu.PCer.Add(pcnavn);
                    }
                }
            }

            return resu;
        }

        /// <summary>
        /// Lists every PC name in the local store, sorted by name, with no kundeID filter; an empty
        /// table gives an empty list, not null.
        /// </summary>
        public List<PCnavn> GetPCnavne()
        {
            List<PCnavn> resu = new List<PCnavn>();
            PCnavn pcnavn = null;

            using (var sqLiteFactory = new SQLiteFactory())
            { 
                sqLiteFactory.SetCommandText($"SELECT * FROM PCnavne ORDER BY pcnavn");
                sqLiteFactory.CreateReader();

                while (sqLiteFactory.Reader.Read())
                { 
                    pcnavn = new PCnavn();
                    pcnavn.kundeID = Convert.ToInt32(sqLiteFactory.Reader["kundeID"]);
                    pcnavn.pcnavn = sqLiteFactory.Reader["pcnavn"].ToString();
                    pcnavn.IsEnabled = Convert.ToBoolean(sqLiteFactory.Reader["IsEnabled"]);

                    resu.Add(pcnavn);
                }
            }

            return resu;
        }
        /// <summary>
        /// Server counterpart of GetPCnavne, limited to rows belonging to Global.Kunde.kundeID and
        /// sorted by name; returns an empty list when there are none.
        /// </summary>
        public List<PCnavn> GetPCnavneFromServer()
        {
            List<PCnavn> resu = new List<PCnavn>();
            PCnavn pcnavn = null;

            using (var sqlFactory = new SQLFactory())
            {
                sqlFactory.SetCommandText($"SELECT * FROM PCnavne WHERE kundeID=@kundeID ORDER BY pcnavn");
                sqlFactory.AddParameter("kundeID", Global.Kunde.kundeID);

                sqlFactory.CreateReader();

                while (sqlFactory.Reader.Read())
                {
                    pcnavn = new PCnavn();
                    pcnavn.kundeID = Convert.ToInt32(sqlFactory.Reader["kundeID"]);
                    pcnavn.pcnavn = sqlFactory.Reader["pcnavn"].ToString();
                    pcnavn.IsEnabled = Convert.ToBoolean(sqlFactory.Reader["IsEnabled"]);

                    resu.Add(pcnavn);
                }
            }

            return resu;
        }

        /// <summary>
        /// Loads the current customer's full record from the server, including groups, PCs and the
        /// newest change set. Returns null when view_kunder has no row for Global.Kunde.kundeID;
        /// changesdato is not read here, unlike the local GetKundeInfo.
        /// </summary>
        public Kunde GetServerkundeInfo()
        {
            Kunde resu = null;
            using (var sqlFactory = new SQLFactory())
            {
                sqlFactory.SetCommandText($"SELECT * FROM view_kunder WHERE kundeID=@kundeID");
                sqlFactory.AddParameter("kundeID", Global.Kunde.kundeID);

                sqlFactory.CreateReader();

                if (sqlFactory.Reader.Read())
                {
                    resu = new Kunde();

                    resu.kundeID = Convert.ToInt32(sqlFactory.Reader["kundeID"]);
                    resu.kundenavn = sqlFactory.Reader["kundenavn"].ToString();
                    resu.adresse = sqlFactory.Reader["adresse"].ToString();
                    if (sqlFactory.Reader["sted"] != DBNull.Value)
                        resu.sted = sqlFactory.Reader["sted"].ToString();
                    resu.postnr = sqlFactory.Reader["postnr"].ToString();
                    resu.bynavn = sqlFactory.Reader["bynavn"].ToString();
                    resu.kontaktperson = sqlFactory.Reader["kontaktperson"].ToString();
                    resu.telefon = sqlFactory.Reader["telefon"].ToString();
                    resu.email = sqlFactory.Reader["email"].ToString();
                    resu.password = sqlFactory.Reader["password"].ToString();
                    resu.tilmeldt = (DateTime)sqlFactory.Reader["tilmeldt"];
                    if (sqlFactory.Reader["lastpayment"] != DBNull.Value)
                        resu.lastpayment = (DateTime)sqlFactory.Reader["lastpayment"];
                    resu.IsEnabled = Convert.ToBoolean(sqlFactory.Reader["IsEnabled"]);
                    resu.abonnementer = Convert.ToInt32(sqlFactory.Reader["abonnementer"]);
                    resu.stamdatadato = (DateTime)sqlFactory.Reader["stamdatadato"];

                    sqlFactory.CloseReader();

                    // The @kundeID parameter added for the first query is reused by this and the
                    // two later queries without being added again.
                    sqlFactory.SetCommandText($"SELECT * FROM view_kunderoggrupper WHERE kundeID=@kundeID");
                    sqlFactory.CreateReader();

                    resu.Grupper = new List<Gruppe>();
                    Gruppe gruppe = null;
                    while (sqlFactory.Reader.Read())
                    {
                        gruppe = new Gruppe();
                        gruppe.gruppeID = Convert.ToInt32(sqlFactory.Reader["gruppeID"]);
                        gruppe.gruppenavn = sqlFactory.Reader["gruppenavn"].ToString();
                        // On the server a group's IsEnabled comes from the approved column of the
                        // customer-group link, not from a flag on the group.
                        gruppe.IsEnabled = Convert.ToBoolean(sqlFactory.Reader["approved"]);
                        resu.Grupper.Add(gruppe);
                    }

                    sqlFactory.CloseReader();

                    sqlFactory.SetCommandText($"SELECT * FROM PCnavne WHERE kundeID=@kundeID");
                    sqlFactory.CreateReader();

                    resu.PCer = new List<PCnavn>();
                    PCnavn pcnavn = null;
                    while (sqlFactory.Reader.Read())
                    {
                        pcnavn = new PCnavn();
                        pcnavn.kundeID = Convert.ToInt32(sqlFactory.Reader["kundeID"]);
                        pcnavn.pcnavn = sqlFactory.Reader["pcnavn"].ToString();
                        pcnavn.IsEnabled = Convert.ToBoolean(sqlFactory.Reader["IsEnabled"]);

                        resu.PCer.Add(pcnavn);
                    }
                    
                    sqlFactory.CloseReader();

                    // Same newest-first lookup as GetChanges; resu.changes stays unassigned when
                    // the customer has no Changes row.
                    sqlFactory.SetCommandText($"SELECT * FROM Changes WHERE kundeID=@kundeID ORDER BY dato DESC LIMIT 1");
                    sqlFactory.CreateReader();

                    if (sqlFactory.Reader.Read())
                    {
                        resu.changes = Global.Deserialize((byte[])sqlFactory.Reader["changes"]);
                        resu.changes.kundeID = Convert.ToInt32(sqlFactory.Reader["kundeID"]);
                        resu.changes.dato = (DateTime)sqlFactory.Reader["dato"];
                    }
                }
            }

            return resu;
        }

        /// <summary>
        /// Refreshes lastpayment and IsEnabled on the shared Global.Kunde from the server row
        /// matching both its kundeID and email. With no matching row, Global.Kunde is left
        /// unchanged and nothing tells the caller.
        /// </summary>
        public void LoginUser()
        {
            using (var sqlFactory = new SQLFactory())
            {
                sqlFactory.SetCommandText($"SELECT lastpayment, isenabled FROM kunder WHERE kundeid=@kundeid AND email=@email");
                sqlFactory.AddParameter("kundeid", Global.Kunde.kundeID);
                sqlFactory.AddParameter("email", Global.Kunde.email);

                sqlFactory.CreateReader();

                if (sqlFactory.Reader.Read())
                {
                    if (sqlFactory.Reader["lastpayment"] != DBNull.Value)
                        Global.Kunde.lastpayment = Convert.ToDateTime(sqlFactory.Reader["lastpayment"]);
                    // isenabled is cast straight to bool, so the column is expected to hold a
                    // value; lastpayment is kept as it was when its column is NULL.
                    Global.Kunde.IsEnabled = (bool)sqlFactory.Reader["isenabled"];
                }
            }
        }
        /// <summary>
        /// Writes tmpKunde to the server kunder row and the local Admin row, each factory in its
        /// own transaction, then applies any attached Changes to both stores. Returns true only
        /// when both commits succeed; otherwise returns false with Error set.
        /// </summary>
        public bool UpdateKunde(Kunde tmpKunde)
        {
            // The using declaration keeps the local factory alive until the method returns,
            // outside the server factory's block.
            using var sqLiteFactory = new SQLiteFactory();
            using (var sqlFactory = new SQLFactory())
            {
                try
                {
                    sqlFactory.BeginTransaction();

                    sqlFactory.SetCommandText("UPDATE kunder SET kundenavn=@kundenavn, adresse=@adresse, sted=@sted, postnr=@postnr, kontaktperson=@kontaktperson, telefon=@telefon, email=@email, password=@password, abonnementer=@abonnementer, stamdatadato=@stamdatadato WHERE kundeid=@kundeid");
                    sqlFactory.AddParameter("kundenavn", tmpKunde.kundenavn);
                    sqlFactory.AddParameter("adresse", tmpKunde.adresse);
                    // A null or empty sted is written as DBNull so the column becomes NULL; the
                    // same rule is repeated for the local update.
                    if (!string.IsNullOrEmpty(tmpKunde.sted))
                        sqlFactory.AddParameter("sted", tmpKunde.sted);
                    else
                        sqlFactory.AddParameter("sted", DBNull.Value);
                    sqlFactory.AddParameter("postnr", tmpKunde.postnr);
                    sqlFactory.AddParameter("kontaktperson", tmpKunde.kontaktperson);
                    sqlFactory.AddParameter("telefon", tmpKunde.telefon);
                    sqlFactory.AddParameter("email", tmpKunde.email);
                    sqlFactory.AddParameter("password", tmpKunde.password);
                    sqlFactory.AddParameter("abonnementer", tmpKunde.abonnementer);
                    sqlFactory.AddParameter("stamdatadato", tmpKunde.stamdatadato);
                    sqlFactory.AddParameter("kundeid", tmpKunde.kundeID);

                    sqlFactory.SubmitChanges();

                    sqLiteFactory.BeginTransaction();

                    // This UPDATE has no WHERE clause, so every Admin row is rewritten; unlike the
                    // server update it also sets changesdato.
                    sqLiteFactory.SetCommandText("UPDATE Admin SET kundenavn=@kundenavn, adresse=@adresse, sted=@sted, postnr=@postnr, kontaktperson=@kontaktperson, telefon=@telefon, email=@email, password=@password, abonnementer=@abonnementer, stamdatadato=@stamdatadato, changesdato=@changesdato");
                    sqLiteFactory.AddParameter("kundenavn", tmpKunde.kundenavn);
                    sqLiteFactory.AddParameter("adresse", tmpKunde.adresse);
                    if (!string.IsNullOrEmpty(tmpKunde.sted))
                        sqLiteFactory.AddParameter("sted", tmpKunde.sted);
                    else
                        sqLiteFactory.AddParameter("sted", DBNull.Value);
                    sqLiteFactory.AddParameter("postnr", tmpKunde.postnr);
                    sqLiteFactory.AddParameter("kontaktperson", tmpKunde.kontaktperson);
                    sqLiteFactory.AddParameter("telefon", tmpKunde.telefon);
                    sqLiteFactory.AddParameter("email", tmpKunde.email);
                    sqLiteFactory.AddParameter("password", tmpKunde.password);
                    sqLiteFactory.AddParameter("abonnementer", tmpKunde.abonnementer);
                    sqLiteFactory.AddParameter("stamdatadato", tmpKunde.stamdatadato);
                    sqLiteFactory.AddParameter("changesdato", tmpKunde.changesdato);

                    sqLiteFactory.SubmitChanges();

                    // Group and PC edits run only when a Changes object is attached; without one,
                    // just the customer fields are written.
                    if (tmpKunde.changes != null)
                    {
                        // Each parameter is added once with a placeholder value and then set per
                        // item with SetParamValue, so one command serves every group in the loop.
                        sqlFactory.SetCommandText($"INSERT INTO KunderOgGrupper (kundeID, gruppeID, approved) VALUES (@kundeID, @gruppeID, @approved)");
                        sqlFactory.AddParameter("gruppeID", 0);
                        sqlFactory.AddParameter("approved", 1);

                        sqLiteFactory.SetCommandText("UPDATE Grupper SET IsEnabled=1 WHERE gruppeID=@gruppeID");
                        sqLiteFactory.AddParameter("kundeID", tmpKunde.kundeID);
                        sqLiteFactory.AddParameter("gruppeID", 0);

                        // Each added group is linked on the server with approved=1 and switched on
                        // locally; addGrupper holding groups 3 and 5 runs both statements twice,
                        // first with gruppeID 3, then with 5.
                        foreach (Gruppe grp in tmpKunde.changes.addGrupper)
                        {
                            sqlFactory.SetParamValue("gruppeID", grp.gruppeID);
                            sqlFactory.SubmitChanges();

                            sqLiteFactory.SetParamValue("gruppeID", grp.gruppeID);
                            sqLiteFactory.SubmitChanges();
                        }

                        // No parameter is added for these statements; the gruppeID parameter
                        // already on each command is set per removed group, deleting the server
                        // link and switching the local group off.
                        sqlFactory.SetCommandText($"DELETE FROM KunderOgGrupper WHERE kundeID=@kundeID AND gruppeID=@gruppeID");
                        sqLiteFactory.SetCommandText("UPDATE Grupper SET IsEnabled=0 WHERE gruppeID=@gruppeID");

                        foreach (Gruppe grp in tmpKunde.changes.removeGrupper)
                        {
                            sqlFactory.SetParamValue("gruppeID", grp.gruppeID);
                            sqlFactory.SubmitChanges();

                            sqLiteFactory.SetParamValue("gruppeID", grp.gruppeID);
                            sqLiteFactory.SubmitChanges();
                        }

                        sqlFactory.SetCommandText($"DELETE FROM PCnavne WHERE kundeID=@kundeID AND pcnavn=@pcnavn");
                        // pcnavn starts as null and is set for each entry in removePC, so the same
                        // PC name is deleted from both stores.
                        sqlFactory.AddParameter("pcnavn", null);
                        sqLiteFactory.SetCommandText($"DELETE FROM PCnavne WHERE kundeID=@kundeID AND pcnavn=@pcnavn");
                        sqLiteFactory.AddParameter("pcnavn", null);

                        foreach (PCnavn pcn in tmpKunde.changes.removePC)
                        {
                            sqlFactory.SetParamValue("pcnavn", pcn.pcnavn);
                            sqlFactory.SubmitChanges();

                            sqLiteFactory.SetParamValue("pcnavn", pcn.pcnavn);
                            sqLiteFactory.SubmitChanges();
                        }

                        // After the edits the whole Changes object is serialized and stored with
                        // the current time, so GetChanges and GetServerkundeInfo read it back as
                        // the newest entry.
                        sqlFactory.SetCommandText($"INSERT INTO Changes (kundeID, dato, changes) VALUES (@kundeID, @dato, @changes)");
                        sqlFactory.AddParameter("dato", DateTime.Now);
                        sqlFactory.AddParameter("changes", Global.Serialize(tmpKunde.changes));
                        sqlFactory.SubmitChanges();
                    }

                    // The server commit runs first; because || short-circuits, the local commit is
                    // not attempted when the server commit fails. Error takes the server error
                    // when present, else the local one.
                    if (!sqlFactory.CommitTransaction() || !sqLiteFactory.CommitTransaction())
                    {
                        this.Error = sqlFactory.Error ?? sqLiteFactory.Error;
                        return false;
                    }

                     return true;
                }
                catch (Exception ex)
                {
                    // Any exception records the message and stack trace and rolls back both
                    // transactions, local first; the method then returns false.
                    this.FillError("UpdateKunde", ex.Message.ToString(), ex.StackTrace.ToString());
                    sqLiteFactory.RollBackTransaction();
                    sqlFactory.RollBackTransaction();

                    return false;
                }
            }
        }

        /// <summary>
        /// Rewrites the customer fields in the local Admin table only, inside one transaction,
        /// leaving changesdato and the server data untouched.
        /// </summary>
        public void UpdateStamdata(Kunde theKunde)
        {
            using (var sqLiteFactory = new SQLiteFactory())
            {
                try
                {
                    sqLiteFactory.BeginTransaction();

                    sqLiteFactory.SetCommandText("UPDATE Admin SET kundenavn=@kundenavn, adresse=@adresse, sted=@sted, postnr=@postnr, kontaktperson=@kontaktperson, telefon=@telefon, email=@email, password=@password, abonnementer=@abonnementer, stamdatadato=@stamdatadato");
                    sqLiteFactory.AddParameter("kundenavn", theKunde.kundenavn);
                    sqLiteFactory.AddParameter("adresse", theKunde.adresse);
                    // A null or empty sted is written as DBNull, matching UpdateKunde.
                    if (!string.IsNullOrEmpty(theKunde.sted))
                        sqLiteFactory.AddParameter("sted", theKunde.sted);
                    else
                        sqLiteFactory.AddParameter("sted", DBNull.Value);
                    sqLiteFactory.AddParameter("postnr", theKunde.postnr);
                    sqLiteFactory.AddParameter("kontaktperson", theKunde.kontaktperson);
                    sqLiteFactory.AddParameter("telefon", theKunde.telefon);
                    sqLiteFactory.AddParameter("email", theKunde.email);
                    sqLiteFactory.AddParameter("password", theKunde.password);
                    sqLiteFactory.AddParameter("abonnementer", theKunde.abonnementer);
                    sqLiteFactory.AddParameter("stamdatadato", theKunde.stamdatadato);

                    sqLiteFactory.SubmitChanges();

                    sqLiteFactory.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // The method returns nothing, so a caught failure shows up only in Error.
                    this.FillError("UpdateStamData", ex.Message.ToString(), ex.StackTrace.ToString());
                    sqLiteFactory.RollBackTransaction();
                }
            }
        }

        /// <summary>
        /// Replaces Error with a new ErrorMessage stamped with the current time, this class's name
        /// and the failing method's name.
        /// </summary>
        private void FillError(string theFunction, string theException, string theStackTrace)
        {
            this.Error = new ErrorMessage();
            Error.Date = DateTime.Now;
            Error.Entity = "KundeFactory";
            Error.Function = theFunction;
            Error.Message = theException;
            Error.StackTrace = theStackTrace;
        }
    }
}
