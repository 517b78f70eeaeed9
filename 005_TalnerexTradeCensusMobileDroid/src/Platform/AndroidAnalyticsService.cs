/*
 * Sends analytics events and exceptions to HockeyApp's MetricsManager as named events that carry
 * string properties. Extra data arrives as key/value pairs and is copied into a dictionary before
 * the call. The two tracking methods treat a repeated key differently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnerex.TradeCensus.Mobile.Common;

namespace Talnerex.TradeCensus.Mobile.Droid.Platform
{
    public class AndroidAnalyticsService : IAnalyticsService
    {
        public void SendMetric(string metricsName, int metric)
        {
        }

        /// <summary>
        /// A null or empty eventDataList gives an event with no properties.
        /// </summary>
        public void TrackEvent(string eventName, params KeyValuePair<string, string>[] eventDataList)
        {
            var data = new Dictionary<string, string>();
            if (eventDataList != null && eventDataList.Any())
            {
                foreach (var extraData in eventDataList)
                {
                    // Dictionary.Add throws ArgumentException when a key repeats, so a duplicate
                    // key stops the event from being sent.
                    data.Add(extraData.Key, extraData.Value);
                }
            }
            // An empty measurements dictionary is passed, so the event carries only string
            // properties.
            HockeyApp.MetricsManager.TrackEvent(eventName, data, new Dictionary<string, double>());
        }

        /// <summary>
        /// The event is named after exception.Message. The indexer assignment below lets extra data
        /// overwrite the "Message" and "StackTrace" entries instead of throwing on a repeat.
        /// </summary>
        public void TrackException(Exception exception, params KeyValuePair<string, string>[] exceptionDataList)
        {
            var exceptionDictionary = new Dictionary<string, string> { { "Message", exception.Message ?? "Message Empty" }, { "StackTrace", exception.StackTrace ?? "StackTrace Empty" } }; 
            foreach (var extraData in exceptionDataList ?? new KeyValuePair<string, string>[0])
            {
                exceptionDictionary[extraData.Key] = extraData.Value;
            }
            HockeyApp.Android.Metrics.MetricsManager.TrackEvent(exception.Message, exceptionDictionary, null);
        }

        public void TrackPageView(string viewName, params KeyValuePair<string, string>[] pageViewDataList)
        {
        }
    }
}
