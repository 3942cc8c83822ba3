/*
 * Checks the when-in-use location permission and asks the user only if it is not already granted.
 * It returns the resulting status, which can still be denied.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DewPoint
{
    public class Permisions
    {
        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                 status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            return status;
        }
    }
}
