// Stand-in for Microsoft.AppCenter.Analytics, which NuGet does not serve here: only the member
// DewPoint uses. An event's name goes to standard error instead of the analytics service.
using System;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
            Console.Error.WriteLine("Analytics: " + name);
        }
    }
}
