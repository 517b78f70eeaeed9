namespace Talnerex.SEM.SharePoint.Providers
{
    public interface ISharePointProvider
    {
        #region Public Properties

        /// <summary>
        ///   Gets the webservice url.
        /// </summary>
        /// <value> The webservice URL for SharePoint. </value>
        string WebserviceUrl
        {
            // Read-only through this interface; callers cannot change the address here.
            get;
        }

        #endregion Public Properties
    }
}
