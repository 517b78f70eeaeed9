namespace Talnerex.SEM.SharePoint.Exceptions
{
    using System.Net.Http;

    /// <summary>
    ///   Represents exceptions that occur in network connection.
    /// </summary>
    public sealed class NetworkException : System.Exception
    {
        #region Private Fields

        private HttpRequestException exc;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="NetworkException" /> class.
        /// </summary>
        /// <param name="exc">The exception.</param>
        public NetworkException(HttpRequestException exc)
            : base("Network exception occured", exc)
        {
            // The same exception also becomes InnerException through the base constructor, so
            // FormatException(Exception) reports its message and stack trace.
            this.exc = exc;
        }

        #endregion Public Constructors
    }
}
