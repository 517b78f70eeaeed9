namespace Talnerex.SEM.SharePoint.Exceptions
{
    using Resources;
    using System;

    /// <summary>
    ///   Represents exception that occur when SharePoint denies access.
    /// </summary>
    public sealed class SharePointAuthenticationException : Exception
    {
        #region Private Fields

        /// <summary>
        /// Kept apart from Message, which is always the InvalidPermissions resource text.
        /// </summary>
        private readonly string diagnostics;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="SharePointAuthenticationException" /> class.
        /// </summary>
        /// <param name="diagnostics">Diagnostic message.</param>
        public SharePointAuthenticationException(string diagnostics)
            : this()
        {
            // The chained parameterless constructor runs first and fixes Message, so the
            // diagnostics text never appears in it.
            this.diagnostics = diagnostics;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SharePointAuthenticationException" /> class.
        /// </summary>
        public SharePointAuthenticationException()
            : base(Resources.InvalidPermissions)
        {
        }

        #endregion Public Constructors
    }
}
