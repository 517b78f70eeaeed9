namespace Talnerex.SEM.SharePoint.Exceptions
{
    using System;
    using System.Net.Http;

    /// <summary>
    ///   Represents exceptions that occur in sales folder synchronization.
    /// </summary>
    public class SharePointException : Exception
    {
        #region Private Fields

        private string _errorDetails;

        private string _reasonPhrase;

        /// <summary>
        /// Kept as text rather than a number, so whatever form the creator passes, a code or a
        /// name, is stored unchanged.
        /// </summary>
        private string _statusCode;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="SharePointException" /> class.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <param name="reasonPhrase">The reason phrase.</param>
        /// <param name="errorDetails">The error details.</param>
        public SharePointException(
            string statusCode,
            string reasonPhrase,
            string errorDetails)
        {
            // No message is passed to the base, so Message is the runtime's default text; the
            // status code and reason phrase carry the detail.
            _statusCode = statusCode;
            _reasonPhrase = reasonPhrase;
            _errorDetails = errorDetails;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SharePointException" /> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="errorDetails">The error details.</param>
        public SharePointException(
            string message,
            string errorDetails)
            : base(message)
        {
            // With this constructor, StatusCode and ReasonPhrase stay null unless set later
            // through the properties.
            _errorDetails = errorDetails;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        ///   Gets or sets the error details.
        /// </summary>
        /// <value>
        ///   The error details.
        /// </value>
        public string ErrorDetails
        {
            // All three properties can be set after construction, so details can be added before
            // the exception is thrown.
            get
            {
                return _errorDetails;
            }

            set
            {
                _errorDetails = value;
            }
        }

        /// <summary>
        ///   Gets or sets the reason phrase.
        /// </summary>
        /// <value>
        ///   The reason phrase.
        /// </value>
        public string ReasonPhrase
        {
            get
            {
                return _reasonPhrase;
            }

            set
            {
                _reasonPhrase = value;
            }
        }

        /// <summary>
        ///   Gets or sets the status code.
        /// </summary>
        /// <value>
        ///   The status code.
        /// </value>
        public string StatusCode
        {
            get
            {
                return _statusCode;
            }

            set
            {
                _statusCode = value;
            }
        }

        #endregion Public Properties
    }
}
