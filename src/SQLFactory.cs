/*
 * Declares IDBFactory, the connection and command constructors that let DBLogic's query code work
 * with either client library, and implements it for SQL Server through System.Data.SqlClient.
 */
using System.Data;
using System.Data.SqlClient;

namespace GalneLix.DirectDBSupport
{
    public interface IDBFactory
    {

        IDbConnection CreateConnection(string connString);

        IDbConnection CreateConnection();

        IDbCommand CreateCommand();

        IDbCommand CreateCommand(string commandText, IDbConnection connection);
    }

    internal class SQLFactory : IDBFactory
    {
        #region IDbFactory Members

        public IDbCommand CreateCommand()
        {
            return new SqlCommand();
        }

        public IDbCommand CreateCommand(string commandText,
                                        IDbConnection connection)
        {
            // The cast requires a SqlConnection, so passing a connection from the Oracle factory
            // throws InvalidCastException.
            return new SqlCommand(commandText, (SqlConnection)connection);

        }

        public IDbConnection CreateConnection()
        {
            return new SqlConnection();
        }

        public IDbConnection CreateConnection(string connString)
        {
            return new SqlConnection(connString);

        }

        #endregion
    }
}
