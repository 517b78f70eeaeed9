/*
 * Records one sync run with its name, details, error flag, version and time; LogDetails is cut to
 * DetailsLength characters whenever it is assigned.
 */
using System;



namespace Talnerex.SEM.Synchronization.Users
{
    public sealed class SyncLog : Entity
    {
        public const int DetailsLength = 50000;

        public string Name { get; set; }

        private string logDetails;
        public string LogDetails
        {
            get { return this.logDetails; }
            set
            {
                this.logDetails = value;

                // A 60,000-character log keeps only its first 50,000 characters.
                if (this.logDetails != null && this.logDetails.Length > SyncLog.DetailsLength)
                {
                    this.logDetails = this.logDetails.Substring(0, SyncLog.DetailsLength);
                }    
            }
        }

        public bool HasErrors { get; set; }

        public string SemVersionNumber { get; set; }

        public DateTime SyncTime { get; set; }
    }
}
