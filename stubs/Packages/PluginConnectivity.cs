// Stand-in for the Xam.Plugin.Connectivity package. The code only keeps the plugin's instance
// (PluginFactory.ConnectivityPlugin) and calls none of its members, so none are offered.
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>The device's network state.</summary>
    public interface IConnectivity
    {
    }
}

namespace Plugin.Connectivity
{
    /// <summary>The entry point of the plugin.</summary>
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new DeviceConnectivity();
    }

    internal class DeviceConnectivity : IConnectivity
    {
    }
}
