/*
 * Wraps one MySQL connection and a single reusable command for running parameterised statements.
 * The constructor opens the connection. Callers then set the command text and add parameters, and
 * either call SubmitChanges or call CreateReader and read through Reader. This can run inside
 * BeginTransaction followed by CommitTransaction or RollBackTransaction. Failures while opening or
 * committing are caught and stored in Error rather than thrown, while the other methods let
 * exceptions propagate, and Dispose closes the reader and the connection.
 */
using MySqlConnector;
using Songs.Models;
using System;
using System.Data;

namespace Songs.Factories
{
    public class SQLFactory : IDisposable
    {
        public MySqlDataReader Reader;
        public MySqlConnection Connection { get; set; }
        public MySqlCommand Command;
        public string ConnString;

        private ErrorMessage myError;
        /// <summary>
        /// Stays null until a caught failure, and each failure replaces the previous one, so only
        /// the latest is kept.
        /// </summary>
        public ErrorMessage Error { get { return myError; } }

        public SQLFactory()
        {
            // Falls back to the built-in string when the SONGS_CONNECTION environment variable is
            // unset.
            ConnString = Environment.GetEnvironmentVariable("SONGS_CONNECTION") ?? "SERVER=db.songs.example;Port=3306;DataBase=Songs;Uid=sa;Pwd=<password>;SSL Mode=Required;Convert Zero Datetime=True;charset=utf8mb4;Connection Timeout=2;";

            Connection = new MySqlConnection(ConnString);
            Command = new MySqlCommand(null, Connection);
            try
            {
                Connection.Open();
            }
            catch (System.Exception ex)
            {
                // The constructor does not throw when opening fails, so callers must check Error,
                // because the connection stays closed and later commands through it will fail.
                FillError("SQLFactory", ex.Message.ToString(), ex.StackTrace.ToString());
            }
        }

        public void BeginTransaction()
        {
            // Binding the transaction to the shared Command puts every later execution through
            // this instance inside it until commit or rollback.
            Command.Transaction = Connection.BeginTransaction();
        }

        public bool CommitTransaction()
        {
            try
            {
                Command.Transaction.Commit();
            }
            catch (System.Exception ex)
            {
                FillError("CommitTransaction", ex.Message.ToString(), ex.StackTrace.ToString());
                // Returns false with Error filled, and no rollback is attempted here.
                return false;
            }
            return true;
        }

        public void RollBackTransaction()
        {
            // Does nothing when no transaction was begun.
            Command.Transaction?.Rollback();
        }

        public void SetCommandText(string theSQL)
        {
            Command.CommandText = theSQL;
        }

        public void AddParameter(string Name, object Value)
        {

            // An existing parameter keeps its first value: AddParameter("id", 1) followed by
            // AddParameter("id", 2) leaves @id at 1, so use SetParamValue to change it.
            if (Command.Parameters == null || !Command.Parameters.Contains("@" + Name))
            {
                Command.Parameters.Add(new MySqlParameter("@" + Name, Value));
            }

        }

        public void AddParameter(string Name, MySqlDbType theType, object Value)
        {
            if (!Command.Parameters.Contains("@" + Name))
            {
                Command.Parameters.Add(new MySqlParameter("@" + Name, theType));
            }

            // Runs on every call, so unlike the untyped overload a repeated call updates the
            // value.
            Command.Parameters["@" + Name].Value = Value;
        }

        public void SubmitChanges()
        {
            Command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            if (Reader != null && !Reader.IsClosed)
            {
                Reader.Close();
            }
            Reader = null;

            if (Connection != null && Connection.State == ConnectionState.Open)
            {
                Connection.Close();
            }
            Connection = null;
            // With Command now null, the instance cannot be reused after disposal.
            Command = null;
        }

        public void CreateReader()
        {
            Reader = Command.ExecuteReader();
        }

        public void CloseReader()
        {
            if (Reader != null)
            {
                if (!Reader.IsClosed)
                {
                    Reader.Close();
                    // Reader is only cleared when it was still open, so an already closed reader
                    // stays referenced.
                    Reader = null;
                }

            }
        }

        public void ClearParameters()
        {
            Command.Parameters.Clear();
        }

        public void SetParamValue(string paramName, object theValue)
        {
            string paraName = "@" + paramName;
            // Expects the parameter to have been added already under the same name without the @
            // prefix.
            Command.Parameters[paraName].Value = theValue;
        }

        private void FillError(string theFunction, string theException, string theStackTrace)
        {
            myError = new ErrorMessage();
            myError.Date = DateTime.Now;
            myError.Entity = "SQLFactory";
            myError.Function = theFunction;
            myError.StackTrace = theStackTrace;
            myError.Message = theException;

        }
    }
}
