// Stand-in for the Xam.Plugins.Notifier package: a shown notification is a line "<title>: <body>"
// appended to $TRADECENSUS_DEVICE_DIR/notifications.log, which the Device prints on its screen.
using TradeCensus.Stubs.Packages;

namespace Plugin.LocalNotifications.Abstractions
{
    /// <summary>Shows local notifications.</summary>
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id = 0);
    }
}

namespace Plugin.LocalNotifications
{
    using Plugin.LocalNotifications.Abstractions;

    /// <summary>The entry point of the plugin.</summary>
    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new DeviceNotifications();
    }

    internal class DeviceNotifications : ILocalNotifications
    {
        public void Show(string title, string body, int id = 0)
        {
            DeviceFolder.AppendLine("notifications.log", $"{title}: {body}");
        }
    }
}
