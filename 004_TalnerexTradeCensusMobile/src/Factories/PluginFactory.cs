using Plugin.Connectivity.Abstractions;
using Plugin.Geolocator.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Media;

namespace Talnerex.TradeCensus.Mobile.Factories
{
    /// <summary>
    /// Plugin Factory helper used for managing acc. to specific criteria(platform)
    /// </summary>
    public static class PluginFactory
    {
        /// <summary>
        /// Each plugin is created lazily from its Cross* singleton on first use and can be replaced
        /// through the setter.
        /// </summary>
        private static IConnectivity _connectivityPluginInstance;

        private static IMedia _mediaPluginInstance;
        private static IGeolocator _geolocatorPluginInstance;

        /// <summary>
        /// Connectivity Plugin variable and getter/setter
        /// </summary>
        public static IConnectivity ConnectivityPlugin
        {
            get
            {
                return _connectivityPluginInstance ?? (_connectivityPluginInstance = CrossConnectivity.Current);
            }
            set
            {
                // Setting null makes the next get fall back to CrossConnectivity.Current again.
                _connectivityPluginInstance = value;
            }
        }

        /// <summary>
        /// Media Plugin variable and getter/setter
        /// </summary>
        public static IMedia MediaPlugin
        {
            get
            {
                return _mediaPluginInstance ?? (_mediaPluginInstance = CrossMedia.Current);
            }
            set
            {
                // Setting null makes the next get fall back to CrossMedia.Current again.
                _mediaPluginInstance = value;
            }
        }

        /// <summary>
        /// Geolocation Plugin variable and getter/setter
        /// </summary>
        public static IGeolocator GeolocatorPlugin
        {
            get
            {
                return _geolocatorPluginInstance ?? (_geolocatorPluginInstance = CrossGeolocator.Current);
            }
            set
            {
                // Setting null makes the next get fall back to CrossGeolocator.Current again.
                _geolocatorPluginInstance = value;
            }
        }
    }
}
