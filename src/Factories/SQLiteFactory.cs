/*
 * Runs SQL against a local SQLite database file named by Global.DBFileName, through one connection
 * and one reusable command. Callers set the command text, add parameters, then call SubmitChanges
 * or CreateReader, optionally inside a transaction. Failures while opening or committing are
 * stored in Error rather than thrown. Dispose releases the reader, the command and the connection
 * in that order.
 */
using Songs.Models;
using System;
using System.Data;
using System.Data.SQLite;

namespace Songs.Factories
{
    internal class SQLiteFactory : IDisposable
    {
        // DB Locall

        public SQLiteConnection Connection { get; set; }
        public SQLiteCommand Command;
        public SQLiteDataReader Reader;


        private ErrorMessage myError;
        public ErrorMessage Error { get { return myError; } }

        public SQLiteFactory()
        {
            Connection = new SQLiteConnection("Data Source=" + Global.DBFileName);
            Command = Connection.CreateCommand();
            try
            {
                Connection.Open();
            }
            catch (System.Exception ex)
            {
                // A failure to open is recorded, not thrown, and the connection stays closed, so
                // callers must check Error before issuing commands.
                FillError("Open Connection", ex.Message.ToString(), ex.StackTrace.ToString());
            }
        }


        public void AddParameter(string Name, object Value)
        {
            // There is no duplicate check here, so adding the same name twice leaves two
            // @-prefixed entries in the collection.
            Command.Parameters.Add(new SQLiteParameter("@" + Name, Value));
        }

        public void AddParameter(string Name, SQLiteParameter theType, object Value)
        {
            Command.Parameters.Add(new SQLiteParameter("@" + Name, theType));
            // The value assigned here is what the command sends, whatever theType put into the new
            // parameter.
            Command.Parameters["@" + Name].Value = Value;
        }

        public void BeginTransaction()
        {
            Command.Transaction = Connection.BeginTransaction();
        }

        public void ClearParameters()
        {
            Command.Parameters.Clear();
        }

        public void CloseReader()
        {
            if (Reader != null)
            {
                if (!Reader.IsClosed)
                {
                    Reader.Close();
                    // Reader is only cleared when it was still open, so a closed reader stays
                    // referenced.
                    Reader = null;
                }

            }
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
                // Returns false with Error filled, and the transaction is not rolled back here.
                return false;
            }

            return true;
        }

        public void CreateReader()
        {
            Reader = Command.ExecuteReader();
        }

        public void Dispose()
        {
            if (Reader != null && !Reader.IsClosed)
            {
                Reader.Close();
            }
            Reader = null;
            // The command is disposed before the connection is closed, and both references are
            // then cleared, so the instance cannot be reused.
            Command?.Dispose();

            if (Connection != null && Connection.State == ConnectionState.Open)
            {
                Connection.Close();
            }
            Connection = null;
            Command = null;
        }

        public void RollBackTransaction()
        {
            Command.Transaction?.Rollback();
        }

        public void SetCommandText(string theSQL)
        {
            Command.CommandText = theSQL;
        }

        public void SetParamValue(string paramName, object theValue)
        {
            string paraName = "@" + paramName;
            // Expects the parameter to have been added already under the same name without the @
            // prefix.
            Command.Parameters[paraName].Value = theValue;
        }

        public void SubmitChanges()
        {
            Command.ExecuteNonQuery();
        }

        private void FillError(string theFunction, string theException, string theStackTrace)
        {
            myError = new ErrorMessage();
            // firmaid is set to 1 for every error recorded by this class.
            myError.firmaid = 1;
            myError.Date = DateTime.Now;
            myError.Entity = "SQLiteFactory";
            myError.Function = theFunction;
            myError.Message = theException;
            myError.StackTrace = theStackTrace;
        }
    }
}
