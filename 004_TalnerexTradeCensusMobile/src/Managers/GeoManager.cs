/*
 * Computes great-circle distances on a sphere of fixed radius. The public distance method
 * delegates to the haversine calculation, which converts degree inputs to radians before applying
 * the formula.
 */
using System;

namespace Talnerex.TradeCensus.Mobile.Managers
{
    /// <summary>
    /// Distances between geo coordinates.
    /// </summary>
    public class GeoManager : IGeoManager
    {
        /// <summary>
        /// The result comes out in the unit of this radius, so changing it changes the unit of
        /// every returned distance.
        /// </summary>
        private const double EarthRadiusInKm = 6371;

        /// <summary>
        /// Distance in kilometres.
        /// </summary>
        public double CalculateDistanceBetweenCoordinates(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd)
        {
            return HaversineInKm(latitudeStart, longitudeStart, latitudeEnd, longitudeEnd);
        }

        /// <summary>
        /// Great-circle distance in kilometres by the haversine formula.
        /// </summary>
        public double HaversineInKm(double lat1, double long1, double lat2, double long2)
        {
            var dLat = ToRadians(lat2 - lat1);
            var dLong = ToRadians(long2 - long1);
            // a is the squared half-chord between the points; it grows from 0 for identical points
            // toward 1 for opposite points on the sphere.
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLong / 2) * Math.Sin(dLong / 2);
            // Example: two points one degree of latitude apart on a meridian give a ≈ 0.0000762
            // and a distance of about 111.2 km. Atan2 keeps the angle well behaved as a nears 1.
            return EarthRadiusInKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
