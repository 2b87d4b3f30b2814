// The server started on this machine for the tests, and the steps of a user on the stand-in device.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.StandIn;
using Newtonsoft.Json.Linq;
using welviTec;
using welviTec.Droid;
using Xamarin.Auth;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace welviTec.Tests
{
    [CollectionDefinition("device")]
    public class DeviceCollection : ICollectionFixture<Server>
    {
    }

    public class Server : IDisposable
    {
        public static string Url;
        readonly Process process;

        public Server()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var bin = AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("stubs", "Server", "bin"));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (var arg in new[] { Path.Combine(bin, "Server.dll"), "--port", port.ToString(), "--state", Path.Combine(Path.GetTempPath(), "welvitec-state-" + port + ".json") })
            {
                start.ArgumentList.Add(arg);
            }
            process = Process.Start(start);
            while (!(process.StandardOutput.ReadLine() ?? throw new Exception("the server did not start")).StartsWith("listening"))
            {
            }
            Url = "http://127.0.0.1:" + port;
            App.base_url = Url;
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    public static class User
    {
        public static readonly HttpClient Http = new HttpClient();

        // A fresh install: an empty data folder, online, then Android starts MainActivity.
        public static MainActivity Start(bool keepData = false)
        {
            Phone.Close();
            if (!keepData)
            {
                Phone.DataFolder = Path.Combine(Path.GetTempPath(), "welvitec-device-" + Guid.NewGuid().ToString("N"));
            }
            // What a new app process starts with: none of the last app's pages still listening, no first-run flag, no chart,
            // no open database.
            App.Current = null;
            Application.Current = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            App.FirstStart = false;
            App.Festivals = new System.Collections.ObjectModel.ObservableCollection<Model.FestivalChartResult>();
            typeof(App).GetField("database", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Phone.Online = true;
            Phone.Errors.Clear();
            return Phone.Launch<MainActivity>();
        }

        // A new streaming account signed in through the sign-in page, its setup not saved yet (user_config.NewUser null).
        public static JObject SignIn()
        {
            var page = Http.GetStringAsync(Server.Url + "/api/Account/ExternalLogin?provider=Spotify&redirect_uri=signedin://authcomplete.html&user=new").Result;
            var allow = page.Split("href=\"").Select(h => h.Split('"')[0]).First(h => h.Contains("external_access_token"));
            var query = Core.HttpUtility.ParseQueryString(allow);
            var token = JObject.Parse(Http.GetStringAsync(Server.Url + "/api/account/ObtainLocalAccessToken/?provider=Spotify&externalaccesstoken=" + query["external_access_token"]).Result);
            token["external_refresh_token"] = query["external_refresh_token"];
            return token;
        }

        // A new streaming account signed in and set up, as the server holds it.
        public static JObject SignUp()
        {
            var token = SignIn();
            Call(HttpMethod.Post, "/api/users/config/", token, "{\"SearchSavedTracks\":false,\"AddToPlaylist\":true,\"FollowAddedArtists\":false}");
            while ((bool?)JObject.Parse(Call(HttpMethod.Get, "/api/users/config/", token))["NewUser"] != false)
            {
                Thread.Sleep(200);
            }
            token["user_config"] = JObject.Parse(Call(HttpMethod.Get, "/api/users/config/", token));
            return token;
        }

        // The web API as the server answers it for that token.
        public static string Call(HttpMethod method, string path, JObject token, string json = null)
        {
            var request = new HttpRequestMessage(method, Server.Url + path);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            return Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        // A fresh install that holds the account of an earlier start.
        public static void StartWith(JObject token)
        {
            Phone.DataFolder = Path.Combine(Path.GetTempPath(), "welvitec-device-" + Guid.NewGuid().ToString("N"));
            AccountStore.Create(Android.App.Application.Context).Save(new Account { Username = (string)token["user_name"], Properties = { { "token", token.ToString() } } }, "rennozo");
            Start(keepData: true);
        }

        // A signed-up user whose account the device keeps from an earlier start, so the app opens at home.
        public static JObject StartSignedIn()
        {
            var token = SignUp();
            StartWith(token);
            Phone.WaitFor("Your top festivals");
            return token;
        }

        // Taps what the screen shows once it shows it.
        public static void Tap(string target)
        {
            Phone.WaitUntil(() => Phone.Find(target) != null || Phone.Screen.Contains("[" + target + "]"));
            Phone.Tap(target);
        }

        // Opens a section from the menu drawer.
        public static void Open(string section)
        {
            Tap("≡");
            Tap(section);
        }
    }
}
