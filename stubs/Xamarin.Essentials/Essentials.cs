// Stand-in for the Xamarin.Essentials device APIs that the app calls (its served netstandard build throws for
// every device call). Only the called members; settings come from the environment of the phone host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>The machine's real state: Internet when an interface other than loopback is up.</summary>
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public static class Vibration
    {
        /// <summary>There is no motor here: does nothing.</summary>
        public static void Vibrate(double duration) { }
    }

    public static class Preferences
    {
        /// <summary>Each preference is the environment variable of the same name.</summary>
        public static string Get(string key, string defaultValue) => Environment.GetEnvironmentVariable(key) ?? defaultValue;
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>The position is the setting GPS ("latitude longitude", invariant culture); none without it.</summary>
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Read());

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Read());

        static Location Read()
        {
            var parts = (Environment.GetEnvironmentVariable("GPS") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) return null;
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            return new Location { Latitude = double.Parse(parts[0], ci), Longitude = double.Parse(parts[1], ci) };
        }
    }

    public class Placemark
    {
        public string CountryName { get; set; }
        public string AdminArea { get; set; }
        public string SubAdminArea { get; set; }
        public string SubLocality { get; set; }
        public string Locality { get; set; }
        public string FeatureName { get; set; }
        public string PostalCode { get; set; }
        public string SubThoroughfare { get; set; }
        public string Thoroughfare { get; set; }
    }

    public static class Geocoding
    {
        /// <summary>No geocoding service is reachable here, so every lookup fails.</summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) =>
            throw new NotSupportedException("Geocoding no disponible");
    }

    public enum DisplayOrientation { Unknown, Portrait, Landscape }

    public class DisplayInfo
    {
        public double Height { get; set; }
        public DisplayOrientation Orientation { get; set; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfo DisplayInfo { get; set; }
    }

    public static class DeviceDisplay
    {
        /// <summary>The host's screen never rotates, so this is never raised.</summary>
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
    }
}
