/*
 * Exposes database access as a component with design-time connection properties and four actions:
 * checking the connection, running a data-changing statement, reading one value and reading rows.
 * Each action runs the same sequence on its DBLogic: Validate, then GetConnectionString, then the
 * operation. Any exception becomes an Error status, an ErrorDetails text, an ExceptionParams
 * entry, a log record when error logging is on, and an ExceptionEvent when a handler is attached.
 * Validation failures set the same status and details but raise no event. Actions that return a
 * value return 0, an empty string or an empty collection on failure.
 */
#region Using Directives

using Direct.Shared;
using System;
using log4net;

#endregion

namespace GalneLix.DirectDBSupport
{
    ///<summary>
    /// A database support object
    ///</summary>
    [DirectDom("Database Support", "SQL DB", false)]
    public class DBSupport :
    DirectComponentBase
    {
        #region Class Data

        private static readonly ILog logArchitect = LogManager.GetLogger("LibraryObjects");
        private AppDomain ad;
        /// <summary>
        /// Each component owns its own logic object; the Provider setter keeps that object's
        /// Provider field in step with this component's.
        /// </summary>
        private DBLogic dbLogic = new DBLogic();
        
        #endregion Class Data

        #region Class Events
        #region ExceptionEvent Definition

        /// <summary>
        /// Raised only from the catch blocks of the four actions; the message carries the method
        /// name and the exception message.
        /// </summary>
        [DirectDom("Exception")]
        public event DBExceptionEventHandler ExceptionEvent;
        [DirectDom]
        public delegate void DBExceptionEventHandler(IDirectComponentBase sender, DBExceptionEventArgs e);


        #endregion ExceptionEvent Definition

        #endregion Class Events


        #region Constructors

        public DBSupport()
        {
        }

        public DBSupport(IProject project) : base(project) { }

        #endregion Constructors

        #region Class Methods

        /// <summary>
        /// Check the status of the connection to the database. Returns Connected or Error
        /// </summary>
        [DirectDom("Get Connection Status")]
        [DirectDomMethodAttribute("Get Connection Status")]
        [MethodDescriptionAttribute("Check the status of the connection to the database. Returns Connected or Error")]
        public void getConnectionStatus()
        {
            // On success Status ends as Connected, set by VerifyConnection; a validation failure
            // or an exception leaves it as Error.
            try
            {
                if (!dbLogic.Validate("getConnectionStatus", this))
                {
                    return;
                }

                // Must follow Validate, which turns a blank Provider into SQL before the
                // connection string form is chosen.
                dbLogic.GetConnectionString(this);
                dbLogic.VerifyConnection(this);
            }
            catch (Exception e)
            {
                string errorText = "DBSupport.getConnectionStatus: Error-" + e.Message;
                // Each catch block keeps the exception message in three places: ErrorDetails with
                // a method prefix, the log, and ExceptionParams without the prefix.
                ErrorDetails = errorText;
                Status = "Error";

                if (logArchitect.IsErrorEnabled)
                {
                    logArchitect.ErrorFormat("DBSupport.getConnectionStatus Error - {0}", e.Message);
                }
                ExceptionParams.Set(e.Message);

                // Both branches write an error entry without the IsErrorEnabled guard used above,
                // and one of them notes that no handler is attached. An exception thrown by a
                // handler is not caught here and reaches the caller.
                if (this.ExceptionEvent != null)
                {
                    logArchitect.ErrorFormat("DBSupport.getConnectionStatus not null Error - {0}", e.Message);
                    DBExceptionEventArgs e2 = new DBExceptionEventArgs(string.Format("DBSupport.getConnectionStatus Error - {0}", e.Message));
                    this.ExceptionEvent(this, e2);
                }
                else
                {
                    logArchitect.ErrorFormat("DBSupport.getConnectionStatus equal null Error - {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Execute a query to add, delete, or modify database data. Returns the number of lines affected
        /// </summary>
        [DirectDom("Execute Manipulation Query")]
        [DirectDomMethodAttribute("Execute manipulation query {Query}")]
        [MethodDescriptionAttribute("Execute a query to add, delete, or modify database data. Returns the number of lines affected")]
        public int executeManipulationQuery(string sqlQuery)
        {
            // Stays 0 when validation fails or the statement throws, so a failed call also returns
            // 0.
            int affectedRows = 0;
            try
            {
                if (!dbLogic.Validate("executeManipulationQuery", this))
                {
                    return 0;
                }

                // Fills ConnectionString from the separate fields unless UseConnectionString is
                // set; DBLogic connects with that string.
                dbLogic.GetConnectionString(this);
                if (logArchitect.IsDebugEnabled)
                {
                    logArchitect.DebugFormat("DBSupport.executeManipulationQuery - sql Query : " + sqlQuery);
                }

                affectedRows = dbLogic.ExecuteManipulationQuery(sqlQuery, this);
            }
            catch (Exception e)
            {
                string errorText = "DBSupport.executeManipulationQuery: Error-" + e.Message;
                ErrorDetails = errorText;
                Status = "Error";
                if (logArchitect.IsErrorEnabled)
                {
                    logArchitect.ErrorFormat("DBSupport.executeManipulationQuery Error - {0}", e.Message);
                }
                ExceptionParams.Set(e.Message);

                // When no handler is attached, the failure shows only through Status,
                // ErrorDetails, ExceptionParams and the log.
                if (this.ExceptionEvent != null)
                {
                    DBExceptionEventArgs e2 = new DBExceptionEventArgs(string.Format("DBSupport.executeManipulationQuery Error - {0}", e.Message));
                    this.ExceptionEvent(this, e2);
                }
            }

            return affectedRows;
        }

        /// <summary>
        /// Execute a query to retrieve a single string from the database
        /// </summary>
        [DirectDom("Get String Using Query")]
        [DirectDomMethodAttribute("Get string using query {Query}")]
        [MethodDescriptionAttribute("Execute a query to retrieve a single string from the database")]
        public string getStringUsingQuery(string sqlQuery)
        {
            // An error returns an empty string.
            string stringValue = string.Empty;
            try
            {
                // A validation failure returns an empty string, the same as a query that yields
                // null or no row, so Status is what tells Error from Completed.
                if (!dbLogic.Validate("getStringUsingQuery", this)) return "";

                dbLogic.GetConnectionString(this);
                if (logArchitect.IsDebugEnabled)
                {
                    logArchitect.DebugFormat("DBSupport.executeManipulationQuery - sql Query : " + sqlQuery);
                }

                stringValue = dbLogic.GetStringUsingQuery(sqlQuery, this);
            }
            catch (Exception e)
            {
                string errorText = "DBSupport.getStringUsingQuery: Error-" + e.Message;
                ErrorDetails = errorText;
                Status = "Error";
                if (logArchitect.IsErrorEnabled)
                {
                    logArchitect.ErrorFormat("DBSupport.getStringUsingQuery Error - {0}", e.Message);
                }
                ExceptionParams.Set(e.Message);

                if (this.ExceptionEvent != null)
                {
                    DBExceptionEventArgs e2 = new DBExceptionEventArgs(string.Format("DBSupport.getStringUsingQuery Error - {0}", e.Message));
                    this.ExceptionEvent(this, e2);
                }
            }

            return stringValue;
        }

        /// <summary>
        /// Execute a query to retrieve a list of rows from the database
        /// </summary>
        [DirectDom("Get Rows Using Query")]
        [DirectDomMethodAttribute("Get rows using query {Query}")]
        [MethodDescriptionAttribute("Execute a query to retrieve a list of rows from the database")]
        public DirectCollection<DirectRow> getRowUsingQuery(string sqlQuery)
        {
            // Returned as it is when validation fails or the query throws, so callers get an empty
            // collection rather than null; Status tells this apart from a query with no rows.
            DirectCollection<DirectRow> dsValue = new DirectCollection<DirectRow>();
            try
            {
                if (!dbLogic.Validate("getRowUsingQuery", this))
                {
                    return dsValue;
                }

                dbLogic.GetConnectionString(this);
                if (logArchitect.IsDebugEnabled)
                {
                    logArchitect.DebugFormat("DBSupport.executeManipulationQuery - sql Query : " + sqlQuery);
                }

                // The empty collection is replaced only when the whole read succeeds, so a failure
                // partway never returns partial rows.
                dsValue = dbLogic.getRowUsingQuery(sqlQuery, this);
            }
            catch (Exception e)
            {
                string errorText = "DBSupport.getRowUsingQuery: Error-" + e.Message;
                ErrorDetails = errorText;
                Status = "Error";
                if (logArchitect.IsErrorEnabled)
                {
                    logArchitect.ErrorFormat("DBSupport.getRowUsingQuery Error - {0}", e.Message);
                }
                ExceptionParams.Set(e.Message);

                if (this.ExceptionEvent != null)
                {
                    DBExceptionEventArgs e2 = new DBExceptionEventArgs(string.Format("DBSupport.getRowUsingQuery Error - {0}", e.Message));
                    this.ExceptionEvent(this, e2);
                }
            }

            return dsValue;
        }
        #endregion Class Methods

        #region Public Properties

        /// <summary>
        /// Backs Datasource, which Validate requires and GetConnectionString inserts as the data
        /// source part.
        /// </summary>
        protected PropertyHolder<string> _DataSource = new PropertyHolder<string>("DataSource");
        /// <summary>
        /// The user name for connecting to the database
        /// </summary>
        [DirectDom("User Name")]
        [DesignTimeInfo("User Name")]
        [MethodDescriptionAttribute("The user name for connecting to the database")]
        public string UserName
        {
            get
            {
                return _UserName.TypedValue;
            }
            set
            {
                this._UserName.TypedValue = value;
            }
        }

        /// <summary>
        /// Backs Database, which is required and used as the initial catalog only for the SQL
        /// provider.
        /// </summary>
        protected PropertyHolder<string> _Database = new PropertyHolder<string>("Database");
        /// <summary>
        /// Backs DBAPrivilege, which GetConnectionString reads only for a non-SQL provider.
        /// </summary>
        protected PropertyHolder<string> _DBAPrivilege = new PropertyHolder<string>("DBAPrivilege");
        /// <summary>
        /// Administrative privileges: SYSDBA or SYSOPER.
        /// </summary>
        [DirectDom("DBA Privilege")]
        [DesignTimeInfo("DBA Privilege")]
        [MethodDescriptionAttribute("Administrative privileges: SYSDBA or SYSOPER.")]
        public string DBAPrivilege
        {
            get
            {
                return _DBAPrivilege.TypedValue;
            }
            set
            {
                this._DBAPrivilege.TypedValue = value;
            }
        }

        /// <summary>
        /// Backs UserName, which Validate requires unless UseConnectionString is set.
        /// </summary>
        protected PropertyHolder<string> _UserName = new PropertyHolder<string>("UserName");
        /// <summary>
        /// The password for connecting to the database
        /// </summary>
        [DirectDom("Password")]
        [DesignTimeInfo("Password")]
        [MethodDescriptionAttribute("The password for connecting to the database")]
        public string Password
        {
            get
            {
                return _Password.TypedValue;
            }
            set
            {
                this._Password.TypedValue = value;
            }
        }

        /// <summary>
        /// Backs Password, which Validate requires unless UseConnectionString is set.
        /// </summary>
        protected PropertyHolder<string> _Password = new PropertyHolder<string>("Password"); 
        /// <summary>
        /// The name of the connection set-up to the database.
        /// </summary>
        [DirectDom("Data Source Name")]
        [DesignTimeInfo("Data Source Name")]
        [MethodDescriptionAttribute("The name of the connection set-up to the database.")]
        public string Datasource
        {
            get { return _DataSource.TypedValue; }
            set { _DataSource.TypedValue = value; }
        }
        
       /// <summary>
       /// The name of the database
       /// </summary>
        [DirectDom("Database Name")]
        [DesignTimeInfo("Database Name")]
        [MethodDescriptionAttribute("The name of the database")]
        public string Database
        {
            get { return _Database.TypedValue; }
            set { _Database.TypedValue = value; }
        }
        /// <summary>
        /// Backs Provider; DBLogic.Validate replaces a blank value with SQL at the start of each
        /// action.
        /// </summary>
        protected PropertyHolder<string> _Provider = new PropertyHolder<string>("Provider");
        /// <summary>
        /// Backs UseConnectionString: false means the separate fields are checked and the
        /// connection string is built from them, and true means ConnectionString is used as given.
        /// </summary>
        protected PropertyHolder<bool> _UseConnectionString = new PropertyHolder<bool>("UseConnectionString");

        /// <summary>
        /// Specifies whether to connect  to the database using the ConnectionString property (True), or to use the values of the other connection properties (False)
        /// </summary>
        [DirectDom("Use ConnectionString")]
        [DesignTimeInfo("Use ConnectionString")]
        [MethodDescriptionAttribute("Specifies whether to connect  to the database using the ConnectionString property (True), or to use the values of the other connection properties (False)")]
        public bool UseConnectionString
        {
            get
            {
                return _UseConnectionString.TypedValue;
            }
            set
            {
                this._UseConnectionString.TypedValue = value;
            }
        }

        /// <summary>
        /// Backs ConnectionString. When UseConnectionString is false, each action overwrites it
        /// with a string built from the separate fields, so a value set by hand is replaced.
        /// </summary>
        protected PropertyHolder<string> _ConnectionString = new PropertyHolder<string>("ConnectionString");
        /// <summary>
        /// The ConnectionString that stores information about the database and how to connect to it. Can be used as an alternative to specifying individual connection properties
        /// </summary>
        [DirectDom("ConnectionString")]
        [DesignTimeInfo("ConnectionString")]
        [MethodDescriptionAttribute("The ConnectionString that stores information about the database and how to connect to it. Can be used as an alternative to specifying individual connection properties")]
        public string ConnectionString
        {
            get
            {
                return _ConnectionString.TypedValue;
            }
            set
            {
                this._ConnectionString.TypedValue = value;
            }
        }

        /// <summary>
        /// The database provider, either SQL or Oracle
        /// </summary>
        [DirectDom("Provider")]
        [DesignTimeInfo("Provider")]
        [MethodDescriptionAttribute("The database provider, either SQL or Oracle")]
        public string Provider
        {
            get { return _Provider.TypedValue; }
            // Also copies the value into dbLogic.Provider, which picks the client library and the
            // connection string form; nothing else assigns that field.
            set { _Provider.TypedValue = value; dbLogic.Provider = value; }
        }
     
        /// <summary>
        /// Holds Connected, Completed or Error; every path through an action writes it, so it
        /// reflects the last action only.
        /// </summary>
        protected PropertyHolder<string> _Status = new PropertyHolder<string>("Status");
        /// <summary>
        /// The status of the last function executed on the database, either Completed or Error.  If Error, the error details are stored in the Error Details property
        /// </summary>
        [DirectDom("Status")]
        [DesignTimeInfo("Status")]
        [MethodDescriptionAttribute("The status of the last function executed on the database, either Completed or Error.  If Error, the error details are stored in the Error Details property")]
        public string Status
        {
            get
            {
                return _Status.TypedValue;
            }
            set
            {
                this._Status.TypedValue = value;
            }
        }

        /// <summary>
        /// No action clears ErrorDetails on success, so after an error it keeps the last failure
        /// text while Status moves on.
        /// </summary>
        protected PropertyHolder<string> _Error = new PropertyHolder<string>("ErrorDetails");
        /// <summary>
        /// The error details if the last function executed on the database resulted in an error
        /// </summary>
        [DirectDom("Error Details")]
        [DesignTimeInfo("Error Details")]
        [MethodDescriptionAttribute("The error details if the last function executed on the database resulted in an error")]
        public string ErrorDetails
        {
            get
            {
                return _Error.TypedValue;
            }
            set
            {
                this._Error.TypedValue = value;
            }
        }
        #endregion Public Properties
    }
}
