namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model
    /// Response of the external survey API token retrieval
    /// </summary>
    public class TokenRetrieval
    {
        /// <summary>
        /// Bearer token for the requested resource
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// The external user the token was issued for
        /// </summary>
        public ExternalUser ExternalUser { get; set; }
    }
}
