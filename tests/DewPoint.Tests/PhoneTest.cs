using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AndroidStandIn;
using DewPoint;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DewPoint.Tests
{
    // Each test starts the app afresh on the stand-in device, with the settings of a new install.
    public abstract class PhoneTest
    {
        /// <summary>
        /// The process id in the name keeps concurrent test runs from sharing or deleting each
        /// other's settings.
        /// </summary>
        static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "DewPoint.Tests." + Environment.ProcessId);
        /// <summary>
        /// Lazy, so the service starts only once and later tests reuse its url.
        /// </summary>
        static readonly Lazy<string> Weather = new Lazy<string>(StartWeatherService);

        protected Phone Phone;
        protected readonly StoreStandIn Store = new StoreStandIn();

        protected PhoneTest()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", null);
            HttpClient.DefaultProxy = new WebProxy(Weather.Value);
            CrossInAppBilling.Current = Store;
            App.IsAppStarted = true;
            Phone = new Phone();
        }

        // Starts the app and answers the new-feature notice; automatic weather is off unless asked.
        protected string Start(bool autoWeather = false)
        {
            Settings.EnableAutoWeatherDataFill = autoWeather;
            Phone.Start();
            return Phone.Do("ok");
        }

        // The app started again, as after the user closed it.
        protected string Restart()
        {
            App.IsAppStarted = true;
            Phone = new Phone();
            // Keeps the settings folder, so saved settings survive the restart. Unlike Start, it
            // answers no notice.
            return Phone.Start();
        }

        // A view of the current page, shown or not.
        protected T View<T>(string name) where T : class
        {
            return (T)Phone.CurrentPage.FindByName(name);
        }

        protected string Text(string name)
        {
            return View<EntryX>(name).Text;
        }

        protected string Do(params string[] commands)
        {
            string screen = null;
            foreach (string command in commands)
            {
                screen = Phone.Do(command);
            }
            return screen;
        }

        static string StartWeatherService()
        {
            // Binding port 0 lets the system pick a free port, which is then released for the
            // service to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Task.Run(() => WeatherService.Program.Main(new[] { "--urls", url }));
            using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
            {
                // Polls up to 100 times, 100 ms apart. Any HTTP reply, even an error status, ends
                // the wait, and the url is returned even if no reply came.
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        client.GetAsync(url + "/data/2.5/weather").Wait();
                        break;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            return url;
        }
    }
}
