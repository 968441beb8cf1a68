#region Using Directives

using Direct.Shared;

#endregion

namespace GalneLix.DirectDBSupport
{
    /// <summary>
    /// Event args sent when a Database errors out
    /// </summary>
    [DirectDom, DirectSealed]
    public class DBExceptionEventArgs : DirectEventArgs
    {
        #region Private Data

        /// <summary>
        /// Fixed at construction; there is no setter.
        /// </summary>
        private string message = string.Empty;

        #endregion Private Data


        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DBExceptionEventArgs(string message)
        {
            this.message = message;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Message of the event
        /// </summary>
        [DirectDom("Message")]
        public string Message
        {
            get
            {
                return this.message;
            }
        }

        #endregion Properties
    }
}
