// Stand-in for the Xam.Plugin.Geolocator package (2.x shape: GetPositionAsync takes the timeout in
// milliseconds). The device's position is its setting in $TRADECENSUS_DEVICE_DIR/location.txt,
// "<latitude> <longitude>" in invariant culture; a missing or empty file means no position is available,
// and GetPositionAsync fails with GeolocationError.PositionUnavailable as the real one does.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using TradeCensus.Stubs.Packages;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>Why a position could not be had.</summary>
    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    /// <summary>A position failure.</summary>
    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    /// <summary>The error of the PositionError event.</summary>
    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    /// <summary>A position fix.</summary>
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>The device's position source.</summary>
    public interface IGeolocator
    {
        /// <summary>Raised on errors while listening for position changes.</summary>
        event EventHandler<PositionErrorEventArgs> PositionError;

        Task<Position> GetPositionAsync(int timeoutMilliseconds = Timeout.Infinite, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    /// <summary>The entry point of the plugin.</summary>
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new DeviceGeolocator();
    }

    internal class DeviceGeolocator : IGeolocator
    {
        // No listening is offered here, so the event is never raised; it stays for its subscribers.
#pragma warning disable 67
        public event EventHandler<PositionErrorEventArgs> PositionError;
#pragma warning restore 67

        public Task<Position> GetPositionAsync(int timeoutMilliseconds = Timeout.Infinite, CancellationToken? token = null, bool includeHeading = false)
        {
            var file = DeviceFolder.Combine("location.txt");
            var parts = File.Exists(file) ? File.ReadAllText(file).Split((char[])null, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            if (parts.Length < 2)
            {
                return Task.FromException<Position>(new GeolocationException(GeolocationError.PositionUnavailable));
            }
            return Task.FromResult(new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture)
            });
        }
    }
}
