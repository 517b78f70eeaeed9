/*
 * Declares two distance calculations. Each takes a start point and an end point, given as latitude
 * then longitude in doubles.
 */
namespace Talnerex.TradeCensus.Mobile.Managers
{
    public interface IGeoManager
    {
        double CalculateDistanceBetweenCoordinates(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd);
        double HaversineInKm(double lat1, double long1, double lat2, double long2);
    }
}
