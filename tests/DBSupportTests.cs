/*
 * Tests the DBSupport component against a TdsServer that the class fixture starts once on a free
 * loopback port. The server runs each batch on SQLite, in a file named after the login's database
 * inside a new temporary folder. Each test builds its own component through Create and checks
 * Status, ErrorDetails, results and the ExceptionEvent messages it collects. Tests that create
 * tables use their own database name so that they get separate SQLite files. The Oracle test
 * points at a port with no listener to reach the client's error path.
 */
#region Using Directives

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GalneLix.DirectDBSupport;
using SqlServer;
using Xunit;

#endregion

namespace Tests
{
    /// <summary>
    /// The component's jobs, called as the host calls them.
    /// </summary>
    public class DBSupportTests : IClassFixture<DBSupportTests.Server>
    {
        #region Helpers

        /// <summary>
        /// The SQL Server replacement, on a free port with a new data folder.
        /// </summary>
        public class Server
        {
            /// <summary>
            /// Port 0 lets the listener take a free port, which Tds.Port reads back only after
            /// Start has run.
            /// </summary>
            public readonly TdsServer Tds = new TdsServer(0, Directory.CreateTempSubdirectory().FullName);

            public Server()
            {
                // Started here so the port is known before any test instance builds its
                // datasource.
                Tds.Start();
            }
        }

        private readonly string datasource;
        /// <summary>
        /// xUnit makes a new instance per test, so each test sees only its own events.
        /// </summary>
        private readonly List<string> events = new List<string>();

        public DBSupportTests(Server server)
        {
            // Host and port joined by a comma, the SQL Server client's form of a data source with
            // a port.
            datasource = "127.0.0.1," + server.Tds.Port;
        }

        /// <summary>
        /// A component with separate settings whose ExceptionEvent messages go to events.
        /// </summary>
        private DBSupport Create(string provider, string datasource, string database = "demo")
        {
            DBSupport dbSupport = new DBSupport();
            dbSupport.Provider = provider;
            dbSupport.Datasource = datasource;
            dbSupport.Database = database;
            dbSupport.UserName = "sa";
            dbSupport.Password = "pw";
            dbSupport.ExceptionEvent += (sender, e) => events.Add(e.Message);
            return dbSupport;
        }

        #endregion Helpers

        #region Validation

        [Fact]
        public void MissingSettingFailsValidationWithoutEvent()
        {
            // A null Datasource: the test expects an error that names the method and the setting,
            // and no ExceptionEvent.
            DBSupport dbSupport = Create("SQL", null);

            dbSupport.getConnectionStatus();

            Assert.Equal("Error", dbSupport.Status);
            Assert.Equal("DBSupport.getConnectionStatus: Datasource is empty or null", dbSupport.ErrorDetails);
            Assert.Empty(events);
        }

        #endregion Validation

        #region Oracle

        [Fact]
        public void OracleReachesTheClientWithOrWithoutDBAPrivilege()
        {
            // The listener binds a free port and is stopped at once, so the Oracle source names a
            // port where nothing listens.
            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            string oracleSource = "127.0.0.1:" + ((IPEndPoint)unused.LocalEndpoint).Port + "/XE";
            unused.Stop();
            DBSupport dbSupport = Create("Oracle", oracleSource);

            dbSupport.getConnectionStatus();

            Assert.Equal("Error", dbSupport.Status);
            Assert.Contains("ORA-", dbSupport.ErrorDetails);
            Assert.Single(events);
            // Expected form: UserName, Password and Datasource each end with ';', and Database
            // does not appear.
            Assert.Equal("user id=sa;password=pw;data source=" + oracleSource + ";", dbSupport.ConnectionString);

            dbSupport.DBAPrivilege = "SYSDBA";
            // A second call is expected to rebuild the string with 'DBA Privilege=SYSDBA;' at the
            // end.
            dbSupport.getConnectionStatus();
            Assert.EndsWith(";DBA Privilege=SYSDBA;", dbSupport.ConnectionString);
        }

        #endregion Oracle

        #region SQL Server

        [Fact]
        public void GetConnectionStatusConnects()
        {
            DBSupport dbSupport = Create("SQL", datasource);

            dbSupport.getConnectionStatus();

            Assert.Equal("Connected", dbSupport.Status);
        }

        [Fact]
        public void ExecuteManipulationQueryReturnsAffectedRows()
        {
            DBSupport dbSupport = Create("SQL", datasource, "manipulation");
            dbSupport.executeManipulationQuery("CREATE TABLE fruit (name TEXT)");

            // TdsServer's DONE carries the rise in SQLite's total_changes(), so two inserted rows
            // give 2.
            Assert.Equal(2, dbSupport.executeManipulationQuery("INSERT INTO fruit VALUES ('apple'), ('pear')"));
            Assert.Equal("Completed", dbSupport.Status);
        }

        [Fact]
        public void GetStringUsingQueryReturnsText()
        {
            DBSupport dbSupport = Create("SQL", datasource, "string");
            // Both statements go to TdsServer as one batch and run in one SqliteCommand.
            dbSupport.executeManipulationQuery("CREATE TABLE fruit (name TEXT); INSERT INTO fruit VALUES ('apple')");

            Assert.Equal("apple", dbSupport.getStringUsingQuery("SELECT name FROM fruit"));
            // COUNT(*) arrives as an 8-byte integer and is expected back as the text '1'.
            Assert.Equal("1", dbSupport.getStringUsingQuery("SELECT COUNT(*) FROM fruit"));
        }

        [Fact]
        public void GetRowUsingQueryReturnsCellsAsText()
        {
            DBSupport dbSupport = Create("SQL", datasource, "rows");
            // The NULL name keeps that column NVARCHAR, and price is sent as an 8-byte float
            // because both values are reals.
            dbSupport.executeManipulationQuery("CREATE TABLE fruit (id INTEGER, name TEXT, price REAL); INSERT INTO fruit VALUES (1, 'apple', 1.5), (2, NULL, 2.25)");

            IEnumerable<string> rows = dbSupport.getRowUsingQuery("SELECT * FROM fruit ORDER BY id").Select(row => string.Join("|", row.Cells));

            // The NULL cell is expected as empty text.
            Assert.Equal(new[] { "1|apple|1.5", "2||2.25" }, rows);
        }

        [Fact]
        public void ConnectionStringIsUsedAsGiven()
        {
            // With UseConnectionString the string is used as it is, and initial catalog=given
            // opens given.db.
            string connectionString = "user id=sa;password=pw;data source=" + datasource + ";initial catalog=given;";
            DBSupport dbSupport = new DBSupport { UseConnectionString = true, ConnectionString = connectionString };

            // SELECT 'x', 2 needs no table, so it works on a new file.
            Assert.Equal("x|2", string.Join("|", dbSupport.getRowUsingQuery("SELECT 'x', 2").Single().Cells));
            Assert.Equal(connectionString, dbSupport.ConnectionString);
        }

        [Fact]
        public void SqlErrorRaisesOneEvent()
        {
            DBSupport dbSupport = Create("SQL", datasource);

            // SQLite throws on the missing table, and TdsServer sends that as an ERROR token with
            // SQLite's message.
            dbSupport.getRowUsingQuery("SELECT * FROM missing");

            Assert.Equal("Error", dbSupport.Status);
            Assert.StartsWith("DBSupport.getRowUsingQuery: Error-", dbSupport.ErrorDetails);
            Assert.Contains("no such table: missing", dbSupport.ErrorDetails);
            Assert.Single(events);
        }

        #endregion SQL Server
    }
}
