// Stand-in for Xamarin.Essentials' Location and Geolocation (package Xamarin.Essentials): the phone's
// last position fix is set by the device stand-in (LastKnownLocation); distances are great-circle
// distances on the mean Earth radius.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        private const double EarthRadiusKilometers = 6371.0;
        private const double KilometersPerMile = 1.609344;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            double lat1 = ToRadians(locationStart.Latitude), lat2 = ToRadians(locationEnd.Latitude);
            double dLat = lat2 - lat1, dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double kilometers = EarthRadiusKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? kilometers / KilometersPerMile : kilometers;
        }

        /// <summary>
        /// Gives only "latitude, longitude", unlike Xamarin.Essentials, whose text names each
        /// field.
        /// </summary>
        public override string ToString()
        {
            return $"{Latitude}, {Longitude}";
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    public static class Geolocation
    {
        /// <summary>The phone's last position fix (set by the device stand-in); null before the first fix.</summary>
        public static Location LastKnownLocation { get; set; }

        /// <summary>
        /// Returns whatever LastKnownLocation holds, without a permission check or asking the
        /// platform, unlike Xamarin.Essentials, which asks the device and needs location
        /// permission.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Task.FromResult(LastKnownLocation);
        }
    }
}
