/*
 * Exposes prospect queries and saves over the prospect and field data stores and the
 * synchronization context, mostly by passing calls straight through. It adds two pieces of logic
 * of its own. One derives a coverage percentage from all prospects. The other, used by
 * GetPrefilledValue, loads a field and a prospect by id and maps the field's logical name to the
 * matching prospect property to prefill a form value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.DataStores.Interfaces;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Models.Enums.Prospect;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;

namespace Talnerex.TradeCensus.Mobile.Services
{
    public class ProspectService : IProspectService
    {
        private readonly IProspectDataStore _prospectDataStore;
        private readonly ISynchronizationContext _synchronizationContext;
        private readonly IFieldDataStore _fieldDataStore;

        public ProspectService(IProspectDataStore prospectDataStore, ISynchronizationContext synchronizationContext, IFieldDataStore fieldDataStore)
        {
            _prospectDataStore = prospectDataStore;
            _synchronizationContext = synchronizationContext;
            _fieldDataStore = fieldDataStore;
        }
        
        public async Task<IList<Prospect>> RetrieveProspectsByState(StatusCode status)
        {
            return await _prospectDataStore.RetrieveProspectsByState(status);
        }

        public async Task<IList<Prospect>> RetrieveAllProspects()
        {
            return await _prospectDataStore.RetrieveAllProspects();
        }

        /// <summary>
        /// Gives the share of prospects with Contacted status as a whole percentage: 1 contacted
        /// out of 3 gives 33.33, which rounds to 33, and no prospects gives 0. Convert.ToInt32
        /// rounds a .5 value to the even integer, so 1 out of 8 (12.5) gives 12.
        /// </summary>
        public async Task<int> CalculateCoverageRatio()
        {
            var prospects = await _prospectDataStore.RetrieveAllProspects();

            if (prospects == null || !prospects.Any())
            {
                return 0;
            }

            var prospectsTotal = prospects.Count;
            var prospectsContacted = prospects.Count(p => p.StatusCode == StatusCode.Contacted);

            var percentage = prospectsContacted / (double)prospectsTotal * 100;

            return double.IsNaN(percentage) ? 0 : Convert.ToInt32(percentage);
        }

        public async Task<Prospect> RetrieveProspectById(Guid id)
        {
            return await _prospectDataStore.RetrieveProspectsById(id);
        }

        public async Task<bool> HasAnyProspects()
        {
            return await _prospectDataStore.HasAnyProspects();
        }

        /// <summary>
        /// Loads the field first, then the prospect, then maps the field to a value; nothing is
        /// written back to either store.
        /// </summary>
        public async Task<object> GetPrefilledValue(Guid prospectId, Guid fieldId)
        {
            var fieldDetails = await _fieldDataStore.GetFieldById(fieldId);
            var prospectDetails = await _prospectDataStore.RetrieveProspectsById(prospectId);
            return MapFieldNameToValue(prospectDetails, fieldDetails);
        }

        /// <summary>
        /// Saves through the synchronization context's UpdateAsync, not through the prospect data
        /// store that the reads use.
        /// </summary>
        public async Task SaveProspect(Prospect prospect)
        {
            await _synchronizationContext.UpdateAsync(prospect);
        }

        private static object MapFieldNameToValue(Prospect prospect, Field field)
        {
            // An unknown field id or prospect id from GetPrefilledValue ends up here as null and
            // gives a null value instead of an exception.
            if (field == null || prospect == null)
            {
                return null;
            }
            // Logical names are matched exactly, with case significant; any name not listed below
            // gives null.
            switch (field.LogicalName)
            {
                case "companyname":
                    return prospect.Name;
                case "address1_line1":
                    return prospect.Street;
                case "address1_postalcode":
                    return prospect.PostalCode;
                case "address1_city":
                    return prospect.City;
                // The country field is filled from the prospect's Region property.
                case "address1_country":
                    return prospect.Region;
                case "address1_latitude":
                    return prospect.Latitude;
                case "address1_longitude":
                    return prospect.Longitude;
                case "firstname":
                    return prospect.FirstName;
                case "lastname":
                    return prospect.LastName;
                case "telephone1":
                    return prospect.BusinessPhone;
                case "mobilephone":
                    return prospect.MobilePhone;
                case "emailaddress1":
                    return prospect.EmailAddress;
                case "hsem_vatnumber":
                    return prospect.VatNumber;
                // The hour field and the minutes field both receive the same combined text, built
                // without zero padding, so values 9 and 5 give "9:5".
                case "hsem_openinghourhour":
				case "hsem_openinghourminutes":
					return string.Format("{0}:{1}", prospect.OpeningHour, prospect.OpeningHourMinutes);
				// Closing time uses the same combined hour and minutes format as opening time.
				case "hsem_closinghourhour":
				case "hsem_closinghourminutes":
					return string.Format("{0}:{1}", prospect.ClosingHour, prospect.ClosingHourMinutes);
                default:
                    return null;
            }
        }
    }
}
