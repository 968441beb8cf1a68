#region Using Directives

using System.Collections.Generic;
using GalneLix.DirectDBSupport;
using Xunit;

#endregion

namespace Tests
{
    /// <summary>
    /// The component's jobs, called as the host calls them.
    /// </summary>
    public class DBSupportTests
    {
        #region Helpers

        /// <summary>
        /// A component with separate settings whose ExceptionEvent messages go to events.
        /// </summary>
        private static DBSupport Create(string provider, string datasource, List<string> events)
        {
            DBSupport dbSupport = new DBSupport();
            dbSupport.Provider = provider;
            dbSupport.Datasource = datasource;
            dbSupport.Database = "demo";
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
            List<string> events = new List<string>();
            DBSupport dbSupport = Create("SQL", "", events);

            dbSupport.getConnectionStatus();

            Assert.Equal("Error", dbSupport.Status);
            Assert.Equal("DBSupport.getConnectionStatus: Datasource is empty or null", dbSupport.ErrorDetails);
            Assert.Empty(events);
        }

        #endregion Validation
    }
}
