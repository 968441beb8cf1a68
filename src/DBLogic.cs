/*
 * Does the database work for DBSupport: checks its connection settings, builds a connection string
 * from them, and runs statements through SQL Server or Oracle client objects. Validate must run
 * first because it fills in a default provider, which GetConnectionString and Factory then read.
 * GetConnectionString must run before any query method, because those methods connect with the
 * DBSupport's ConnectionString. Each query method opens and closes its own connection, sets Status
 * to Completed on success, and passes any exception up to its caller.
 */
using System.Data;
using System;
using log4net;
using Direct.Shared;

namespace GalneLix.DirectDBSupport
{
    internal class DBLogic
    {
        private static readonly ILog logArchitect = LogManager.GetLogger("LibraryObjects");
        /// <summary>
        /// Set only by the DBSupport.Provider setter; it picks the client library in Factory and
        /// the connection string form in GetConnectionString.
        /// </summary>
        public string Provider;

        /// <summary>
        /// Builds a new factory on every access. The test is an exact, case-sensitive match, so
        /// "SQL" gives SqlClient objects and any other value, including null or "sql", gives Oracle
        /// ones.
        /// </summary>
        private IDBFactory Factory
        {
            get
            {
                if (Provider == Constants.SQL)
                {
                    return new SQLFactory();
                }
                else
                {
                    return new OracleFactory();
                }
            }
        }

        /// <summary>
        /// Loads the whole result into a DataTable, then copies it into one DirectRow per row, with
        /// cells in column order. For example, 2 rows of 3 columns give 2 DirectRows of 3 cells
        /// each, and an empty result gives an empty collection.
        /// </summary>
        public DirectCollection<DirectRow> getRowUsingQuery(string sqlQuery, DBSupport dbSupport)
        {
            DirectCollection<DirectRow> table = new DirectCollection<DirectRow>();

            using (IDbConnection con = Factory.CreateConnection(dbSupport.ConnectionString))
            {
                IDbCommand cmd = Factory.CreateCommand(sqlQuery, con);
                con.Open();
                if (logArchitect.IsDebugEnabled)
                {
                    logArchitect.DebugFormat("DBSupport.getRowUsingQuery - Connection Opened");
                }
                DataTable dt = new DataTable();
                dt.Load(cmd.ExecuteReader());
                if (logArchitect.IsDebugEnabled)
                {
                    logArchitect.DebugFormat("DBSupport.getRowUsingQuery - Data Row- count " + Convert.ToString(dt.Rows.Count));
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DirectRow newRow = new DirectRow();
                    for (int j = 0; j < dt.Columns.Count; ++j)
                    {
                        // Convert.ToString turns a database null into an empty string and formats
                        // other values with the current culture.
                        newRow.Cells.Add(Convert.ToString(dt.Rows[i][j]));
                    }
                    table.Add(newRow);
                }

                // Status is set only after every row has been copied, so a failure partway leaves
                // Status to the caller's catch block.
                dbSupport.Status = "Completed";
                if (logArchitect.IsDebugEnabled)
                {
                    logArchitect.DebugFormat("DBSupport.getRowUsingQuery - Query Executed");
                }
                cmd.Dispose();
                con.Close();
            }
            return table;
        }
        
        /// <summary>
        /// Only ever returns true: when the connection can't be opened, Open throws to the caller,
        /// so Status becomes Connected only after a successful open.
        /// </summary>
        public bool VerifyConnection(DBSupport dbSupport)
        {
            using (IDbConnection con = Factory.CreateConnection())
            {
                con.ConnectionString = dbSupport.ConnectionString;
                con.Open();
                dbSupport.Status = "Connected";
            }
            return true;
        }

        public int ExecuteManipulationQuery(string sqlQuery, DBSupport dbSupport)
        {
            int execValue = 0;
            using (IDbConnection con = Factory.CreateConnection(dbSupport.ConnectionString))
            {
                IDbCommand cmd = Factory.CreateCommand(sqlQuery, con);
                con.Open();
                if (logArchitect.IsDebugEnabled)
                {
                    logArchitect.DebugFormat("DBSupport.executeManipulationQuery - Connection Opened");
                }

                // The returned count is whatever the provider reports for the statement; it is
                // passed back unchanged.
                execValue = cmd.ExecuteNonQuery();

                dbSupport.Status = "Completed";
                if (logArchitect.IsDebugEnabled)
                {
                    logArchitect.DebugFormat("DBSupport.executeManipulationQuery - Query Executed");
                }
                cmd.Dispose();
                con.Close();
            }
            return execValue;
        }

        /// <summary>
        /// The scalar is converted to its text, so a database null or no row comes back as an
        /// empty string.
        /// </summary>
        public string GetStringUsingQuery(string sqlQuery, DBSupport dbSupport)
        {
            string value = string.Empty;
            using (IDbConnection con = Factory.CreateConnection(dbSupport.ConnectionString))
            {
                IDbCommand cmd = Factory.CreateCommand(sqlQuery, con);
                con.Open();
                if (logArchitect.IsDebugEnabled)
                {
                    logArchitect.DebugFormat("DBSupport.getStringUsingQuery - Connection Opened");
                }

                 // ExecuteScalar returns the first column of the first row and ignores the rest of
                 // the result.
                 value = Convert.ToString(cmd.ExecuteScalar());
                 
                dbSupport.Status = "Completed";
                if (logArchitect.IsDebugEnabled)
                {
                    logArchitect.DebugFormat("DBSupport.getStringUsingQuery - Query Executed");
                }
                cmd.Dispose();
                con.Close();
            }
            return value;
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first blank one: Datasource, then
        /// Database unless the provider is Oracle, then UserName, then Password. When
        /// UseConnectionString is set, only ConnectionString is checked. A failure writes the text
        /// to ErrorDetails and ExceptionParams, sets Status to Error, logs it and returns false,
        /// without throwing.
        /// </summary>
        public bool Validate(string funcName, DBSupport dbObj)
        {
            // Both branches go through the DBSupport.Provider setter, which also sets its
            // DBLogic's Provider field. When DBSupport calls in, that DBLogic is this object, so
            // the Provider read below is never blank, and a blank provider becomes SQL.
            dbObj.Provider = (string.IsNullOrWhiteSpace(dbObj.Provider)) ? Constants.SQL : dbObj.Provider;
            
            if (!dbObj.UseConnectionString)
            {   if (string.IsNullOrWhiteSpace(dbObj.Datasource))
                {
                    string errorText = "DBSupport." + funcName + ": Datasource is empty or null";
                    dbObj.ErrorDetails = errorText;
                    dbObj.Status = "Error";
                    ExceptionParams.Set(errorText);
                    if (logArchitect.IsErrorEnabled)
                    {
                        logArchitect.Error(errorText);
                    }

                    return false;
                }
                // Only a provider that upper-cases to ORACLE skips the Database check, because the
                // Oracle connection string has no catalog part.
                if (Provider.ToUpper() != Constants.ORACLE )
                {
                   if (string.IsNullOrWhiteSpace(dbObj.Database))
                    {
                        string errorText = "DBSupport." + funcName + ": Database name is empty or null";
                        dbObj.ErrorDetails = errorText;
                        dbObj.Status = "Error";
                        ExceptionParams.Set(errorText);
                        if (logArchitect.IsErrorEnabled)
                        {
                            logArchitect.Error(errorText);
                        }
                        return false;
                    }
                }
                if (string.IsNullOrWhiteSpace(dbObj.UserName))
                {
                    string errorText = "DBSupport." + funcName + ": Username is empty or null";
                    dbObj.ErrorDetails = errorText;
                    dbObj.Status = "Error";
                    ExceptionParams.Set(errorText);
                    if (logArchitect.IsErrorEnabled)
                    {
                        logArchitect.Error(errorText);
                    }

                    return false;
                }

                if (string.IsNullOrWhiteSpace(dbObj.Password))
                {
                    string errorText = "DBSupport." + funcName + ": User Password is empty or null";
                    dbObj.ErrorDetails = errorText;
                    dbObj.Status = "Error";
                    ExceptionParams.Set(errorText);
                    if (logArchitect.IsErrorEnabled)
                    {
                        logArchitect.Error(errorText);
                    }

                    return false;
                }


            }
            else
            {
                // With a ready-made connection string, the separate fields are not checked and may
                // be empty.
                if (string.IsNullOrWhiteSpace(dbObj.ConnectionString))
                {
                    string errorText = "DBSupport." + funcName + ": Connection String is empty or null";
                    dbObj.ErrorDetails = errorText;
                    dbObj.Status = "Error";
                    ExceptionParams.Set(errorText);
                    if (logArchitect.IsErrorEnabled)
                    {
                        logArchitect.Error(errorText);
                    }

                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds ConnectionString from the separate fields only when UseConnectionString is false;
        /// otherwise the string set by the user is kept. Example with user u, password p, data
        /// source ds and database db: SQL gives "user id=u;password=p;data source=ds;initial
        /// catalog=db;", and any other provider gives "user id=u;password=p;data source=ds;".
        /// </summary>
        public void GetConnectionString(DBSupport dbObj)
        {
            if (!dbObj.UseConnectionString)
            {
                if (Provider == Constants.SQL)
                {
                    dbObj.ConnectionString = "user id=" + dbObj.UserName + ";password=" +
                                                dbObj.Password + ";data source=" + dbObj.Datasource + ";initial catalog=" +
                                                dbObj.Database + ";";
                }
                else
                {
                    dbObj.ConnectionString = "user id=" + dbObj.UserName + ";password=" +
                                                dbObj.Password + ";data source=" + dbObj.Datasource + ";";
                    // The privilege part is added only in the non-SQL form and only when
                    // DBAPrivilege is not blank; for example, SYSDBA appends "DBA
                    // Privilege=SYSDBA;".
                    if (!string.IsNullOrWhiteSpace(dbObj.DBAPrivilege))
                    {
                        dbObj.ConnectionString = dbObj.ConnectionString  + "DBA Privilege=" + dbObj.DBAPrivilege + ";";
                    }

                }
            }
         
        }
    }
}
