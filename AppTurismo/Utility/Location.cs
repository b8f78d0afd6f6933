using System;

namespace AppTurismo.Utility
{
    public static class Location
    {
        #region Math operations

        /// <summary>
        /// Example: 180 gives π and 90 gives π/2.
        /// </summary>
        public static double degreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        /// <summary>
        /// Returns the distance between two geographic coordinates
        /// </summary>
        /// <param name="lat1">Latitude 1</param>
        /// <param name="lon1">Longitude 1</param>
        /// <param name="lat2">Latitude 2</param>
        /// <param name="lon2">Longitude 2</param>
        /// <returns>Distance (in kilometers)</returns>
        public static double distanceInKmBetweenEarthCoordinates(double lat1, double lon1, double lat2, double lon2)
        {
            // Mean Earth radius on a spherical model. At this radius one degree of latitude is
            // about 111.19 km.
            double earthRadiusKm = 6371;

            double dLat = degreesToRadians(lat2 - lat1);
            double dLon = degreesToRadians(lon2 - lon1);

            lat1 = degreesToRadians(lat1);
            lat2 = degreesToRadians(lat2);

            // Haversine: a is the square of half the chord length between the points, and c is the
            // central angle in radians. Atan2 keeps c accurate for nearby points.
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Sin(dLon / 2) * Math.Sin(dLon / 2) * Math.Cos(lat1) * Math.Cos(lat2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return earthRadiusKm * c;
        }

        #endregion
    }
}
