// Stand-in for the device part of Xamarin.Essentials: the package's netstandard assembly throws on
// every device call, so the device program and the tests load this assembly of the same identity in
// its place. Only the members DewPoint calls. The device's position is the environment variable
// DEVICE_LOCATION ("latitude,longitude"); without it there is no fix.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        static readonly HashSet<Type> granted = new HashSet<Type>();

        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(granted.Contains(typeof(TPermission)) ? PermissionStatus.Granted : PermissionStatus.Unknown);
        }

        // The user taps Allow.
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            granted.Add(typeof(TPermission));
            return Task.FromResult(PermissionStatus.Granted);
        }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        static Location DeviceLocation()
        {
            string setting = Environment.GetEnvironmentVariable("DEVICE_LOCATION");
            if (string.IsNullOrWhiteSpace(setting))
            {
                return null;
            }
            string[] parts = setting.Split(',');
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }

        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Task.FromResult(DeviceLocation());
        }

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            return Task.FromResult(DeviceLocation());
        }
    }

    public static class Clipboard
    {
        static string text;

        public static Task SetTextAsync(string value)
        {
            text = value;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync()
        {
            return Task.FromResult(text);
        }
    }

    // The installed app's version is the version of the program that runs it, as Android reads it
    // from the package. The versions already launched are kept in a file beside the settings.
    public static class VersionTracking
    {
        static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Xamarin.Essentials", "versions.txt"); }
        }

        public static string CurrentVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version.ToString(3); }
        }

        public static bool IsFirstLaunchForCurrentVersion { get; private set; }

        public static void Track()
        {
            List<string> versions = File.Exists(FilePath) ? File.ReadAllLines(FilePath).ToList() : new List<string>();
            IsFirstLaunchForCurrentVersion = !versions.Contains(CurrentVersion);
            if (IsFirstLaunchForCurrentVersion)
            {
                versions.Add(CurrentVersion);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, versions);
            }
        }
    }
}
