/*
 * Declares one filter that takes a sequence of prospects and a sequence of surveys and returns a
 * sequence of prospects.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System.Collections.Generic;

namespace Talnerex.TradeCensus.Mobile.Managers
{
	public interface IProspectManager
	{
		IEnumerable<Prospect> FilterProspectsWithoutSurvey(IEnumerable<Prospect> prospects, IEnumerable<Survey> surveys);
	}
}
