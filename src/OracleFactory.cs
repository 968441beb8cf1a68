/*
 * Supplies Oracle managed-client connections and commands to DBLogic through IDBFactory; Factory
 * picks it whenever Provider is anything but SQL.
 */
using System.Data;
using Oracle.ManagedDataAccess.Client;


namespace GalneLix.DirectDBSupport
{
    internal class OracleFactory : IDBFactory
    {

        #region IDbFactory Members

        public IDbCommand CreateCommand()
        {
            return new OracleCommand();
        }

        public IDbCommand CreateCommand(string commandText,
                                        IDbConnection connection)
        {
            // The cast requires an OracleConnection, so any other connection type throws
            // InvalidCastException.
            return new OracleCommand(commandText, (OracleConnection)connection);

        }

        public IDbConnection CreateConnection()
        {
            return new OracleConnection();

        }

        public IDbConnection CreateConnection(string connString)
        {
            return new OracleConnection(connString);

        }

        #endregion
    }
}
