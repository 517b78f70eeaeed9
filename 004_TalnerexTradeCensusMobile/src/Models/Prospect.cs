using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Models.Enums.Prospect;
using SQLite;
using System;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Represents a prospect business object
    /// </summary>
    public sealed class Prospect : TrackableEntity
    {
        /// <summary>
        /// Name of the prospect outlet (account)
        /// </summary>
        public string Name { get; set; }

        public bool Completed { get; set; }

        /// <summary>
        /// State code of the prospect entry
        /// </summary>
        public StateCode StateCode { get; set; }

        /// <summary>
        /// Status code of the prospect entry
        /// </summary>
        public StatusCode StatusCode { get; set; }

        /// <summary>
        /// Refference to the Trade Census Territory in which the prospect is registed at
        /// </summary>
        public Guid? TradeCensusTerritoryId { get; set; }

        /// <summary>
        /// Street where do prospect is located
        /// </summary>
        public string Street { get; set; }

        /// <summary>
        /// Postal code of the address where is the prospect
        /// </summary>
        public string PostalCode { get; set; }

        /// <summary>
        /// City where is the prospect
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// State where is located the prospect
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// Geo Latitude coordinate where the prospect is located
        /// </summary>
        public double? Latitude { get; set; }

        /// <summary>
        /// Geo Longitude coordinate where the prospect is locted
        /// </summary>
        public double? Longitude { get; set; }

        /// <summary>
        /// The first name of the contact person from the prospect outlet
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// The last name of the contact person from the prospect outlet
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// The business phone to the outlet
        /// </summary>
        public string BusinessPhone { get; set; }

        /// <summary>
        /// The private phone of the contact person from the outlet
        /// </summary>
        public string MobilePhone { get; set; }

        /// <summary>
        /// The email address of the contact person from the outlet
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Outlet vat number
        /// </summary>
        public string VatNumber { get; set; }

        /// <summary>
        /// Outlet closing hour
        /// </summary>
        public int? ClosingHour
        {
            get { return _closingHour; }

            set
            {
                _closingHour = value;
                RaisePropertyChanged(nameof(ClosingHour));
            }
        }

        /// <summary>
        /// Outlet opening hour
        /// </summary>
        public int? OpeningHour
        {
            get { return _openingHour; }

            set
            {
                _openingHour = value;
                RaisePropertyChanged(nameof(OpeningHour));
            }
        }

        /// <summary>
        /// The minute properties raise no change notification, unlike the hour setters.
        /// </summary>
        public int? OpeningHourMinutes { get; set; }

        public int? ClosingHourMinutes { get; set; }

        /// <summary>
        /// Properties marked Ignore hold UI state only and are kept out of the SQLite table.
        /// </summary>
        [Ignore]
        public bool IsLastEntry
        {
            get { return _isLastEntry; }

            set
            {
                _isLastEntry = value;
                RaisePropertyChanged(nameof(IsLastEntry));
            }
        }

        [Ignore]
        public bool IsSelected
        {
            get { return _isSelected; }

            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        [Ignore]
        public string OpeningHours
        {
            get
            {
                var formatedTimes = string.Empty;
                // Each part is added only when both its hour and its minutes are set. When neither
                // pair is complete, the result is an empty string.
                if (OpeningHour.HasValue && OpeningHourMinutes.HasValue)
                {
                    formatedTimes += Resources.Resources.OpenFrom;
                    FormatTimes(ref formatedTimes, OpeningHour,
                        OpeningHourMinutes);
                }

                // The closing part is added independently, so a prospect with only closing times
                // shows just the "to" text.
                if (ClosingHour.HasValue && ClosingHourMinutes.HasValue)
                {
                    formatedTimes += Resources.Resources.OpenTo;
                    FormatTimes(ref formatedTimes, ClosingHour,
                        ClosingHourMinutes);
                }

                return formatedTimes;
            }
        }

        /// <summary>
        /// This is set without a change notification, so bindings do not refresh when the distance
        /// changes.
        /// </summary>
        [Ignore]
        public double? DistanceToUser
        {
            get { return distanceToUser; }
            set { distanceToUser = value; }
        }

        /// <summary>
        /// Callers must pass values whose HasValue is true, because .Value throws
        /// InvalidOperationException on null.
        /// </summary>
        private void FormatTimes(ref string timeString, int? hours, int? minutes)
        {
            // Both parts are padded to two digits. For example, hour 9 and minutes 5 give "09",
            // then the separator, then "05".
            timeString += hours.Value.ToString().PadLeft(2, ZeroAppender);
            timeString += Resources.Resources.TimeSeperator;
            timeString += minutes.Value.ToString().PadLeft(2, ZeroAppender);
        }

        private const Char ZeroAppender = '0';

        private bool _isSelected;
        private bool _isLastEntry;
        private int? _closingHour;
        private int? _openingHour;
        private double? distanceToUser;
    }
}
