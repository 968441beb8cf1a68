/*
 * Holds the provider names that DBLogic compares against Provider.
 */
namespace GalneLix.DirectDBSupport
{
    public class Constants
    {
        public const string SQL = "SQL";
        public const string ORACLE = "ORACLE";
    }
}
