using System;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Represents an external organization business object
    /// </summary>
    public class ExternalOrganization
    {
        /// <summary>
        /// Id of the external organization
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Name of the external organization
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// These endpoint values are kept as plain strings and are not checked for format here.
        /// </summary>
        public string CRMEndpoint { get; set; }

        public string CRMApiEndpoint { get; set; }

        public string CRMWebApiEndpoint { get; set; }

        public string CRMFriendlyName { get; set; }

        public string CRMUniqueName { get; set; }

        public string CRMUniqueId { get; set; }

        public Guid? CRMBusinessUnitId { get; set; }
    }
}
