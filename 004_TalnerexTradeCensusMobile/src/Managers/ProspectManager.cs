using Talnerex.TradeCensus.Mobile.Models;
using System.Collections.Generic;
using System.Linq;

namespace Talnerex.TradeCensus.Mobile.Managers
{
    /// <summary>
    /// In-memory rules on prospects.
    /// </summary>
    public class ProspectManager : IProspectManager
    {
        /// <summary>
        /// The prospects that no survey refers to.
        /// </summary>
        public IEnumerable<Prospect> FilterProspectsWithoutSurvey(IEnumerable<Prospect> prospects, IEnumerable<Survey> surveys)
        {
            var prospectIdsWithSurvey = new HashSet<System.Guid>(surveys.Select(s => s.ProspectId));
            return prospects.Where(p => !prospectIdsWithSurvey.Contains(p.Id));
        }
    }
}
