/*
 * Computes the great-circle distance in kilometres between two points given in degrees, using the
 * haversine formula on a sphere of radius 6371 km.
 */
using System;

namespace DorteRel.Services.DistanceCalculation
{
    public enum GeoCodeCalcMeasurement
    {
        Kilometers = 1
    }

    /// <summary>
    /// Great-circle distances on a spherical earth.
    /// </summary>
    public static class GeoCodeCalc
    {
        public const double EarthRadiusInKilometers = 6371.0;

        public static double ToRadian(double degrees)
        {
            return degrees * (Math.PI / 180);
        }

        public static double CalcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
        {
            double dLat = ToRadian(lat2 - lat1);
            double dLng = ToRadian(lng2 - lng1);
            double a = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Pow(Math.Sin(dLng / 2), 2);
            // Math.Min keeps the argument of Asin at 1 or below when rounding pushes it over. For
            // example, (0,0) to (0,90) gives a = 0.5 and Asin(0.7071) = π/4, so the distance is
            // 6371 × π/2 ≈ 10008 km.
            return EarthRadiusInKilometers * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
