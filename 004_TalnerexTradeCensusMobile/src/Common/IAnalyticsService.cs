/*
 * Callers pass extra data as zero or more name/value pairs through params arrays; SendMetric takes
 * one integer value under a name.
 */
using System;
using System.Collections.Generic;

namespace Talnerex.TradeCensus.Mobile.Common
{
    /// <summary>
    /// Usage and crash analytics, implemented per platform.
    /// </summary>
    public interface IAnalyticsService
    {
        void SendMetric(string metricsName, int metric);

        void TrackEvent(string eventName, params KeyValuePair<string, string>[] eventDataList);

        void TrackException(Exception exception, params KeyValuePair<string, string>[] exceptionDataList);

        void TrackPageView(string viewName, params KeyValuePair<string, string>[] pageViewDataList);
    }
}
