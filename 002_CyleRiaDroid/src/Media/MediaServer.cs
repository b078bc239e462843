/*
 * Serves files from one local folder over HTTP so that a network receiver can fetch media by URL.
 * CreateWebServer must run first: it picks a free port, builds an EmbedIO server that listens on
 * all interfaces and mounts a file module at the given route. Run then blocks until Stop cancels
 * its token. GetMediaUri rewrites a local URI into a URL on the device's Wi-Fi address, using the
 * port and route from the last CreateWebServer call.
 */
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using EmbedIO;
using EmbedIO.Files;
using Java.Math;
using Java.Net;
using System;
using System.Threading;
using System.Threading.Tasks;
using CyleRia.Contracts.Media;
using CyleRia.Extensions;
using CyleRia.Helpers;

namespace CyleRia.Droid.Media
{
    public class MediaServer : IMediaServer
    {

        private WebServer _webServer;
        private string _fileSystemPath;
        private int _port;
        private string _urlPrefix;
        private string _baseRoute;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Active is true only while a created server reports the Listening state.
        /// </summary>
        public bool Active => _webServer != null && _webServer.State == WebServerState.Listening;

        public MediaServer()
        {
            _fileSystemPath = FileExtension.GetFolderPath(Settings.StoreDateOnCd);
        }

        public void CreateWebServer(string baseRoute)
        {
            // The file module is built before any old server is stopped, and uses the folder
            // resolved once in the constructor.
            var fileModule = new FileModule(baseRoute, new FileSystemProvider(_fileSystemPath, true));

            if (_webServer != null) { Stop(); }

            _port = GetFreeTcpPort();
            // The asterisk host binds every interface, not only loopback, so devices on the
            // network can connect.
            _urlPrefix = $"http://*:{_port}";

            _webServer = new WebServer(o => o.WithUrlPrefix(_urlPrefix).WithMode(HttpListenerMode.EmbedIO)).WithCors().WithModule(fileModule);
            _baseRoute = baseRoute;
        }

        public async Task Run()
        {
            if (_webServer != null)
            {
                _cancellationTokenSource = new CancellationTokenSource();

                // Completes when the token is cancelled by Stop or when the server stops on its
                // own.
                await _webServer.RunAsync(_cancellationTokenSource.Token);
            }
            else {
                LogHelper.Warn($"Media Server is not created. Running stopped");
            }       
        }

        public void Stop()
        {
            _cancellationTokenSource?.Cancel();
            // Throws if no server was created, because _webServer is dereferenced without a null
            // check.
            _webServer.Dispose();
            _webServer = null;
        }

        private int GetFreeTcpPort()
        {
            // Port 0 asks the OS to assign a free port; the listener is stopped right away so that
            // the web server can bind the same number.
            var tcpListener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);

            tcpListener.Start();
            var port = ((System.Net.IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();

            return port;
        }

        private string GetUrlPrefix(Context context)
        {
            WifiManager wifiManager = (WifiManager)context.GetSystemService(Context.WifiService);

            // The Wi-Fi address is an int with the first octet in the lowest byte.
            int ip = wifiManager.ConnectionInfo.IpAddress;

            // ToByteArray returns the bytes highest first, so the reversal puts the first octet at
            // index 0, as GetByAddress expects.
            byte[] ipAddress = BigInteger.ValueOf(ip).ToByteArray();

            System.Array.Reverse(ipAddress);

            InetAddress inetAddress = InetAddress.GetByAddress(ipAddress);

            string host = inetAddress.HostAddress;

            return $"http://{host}:{_port}";
        }

        public Android.Net.Uri GetMediaUri(Android.Net.Uri uri, Context context)
        {
            string fileName = uri.LastPathSegment;

            string httpPrifix = GetUrlPrefix(context);

            string newUrl = string.Format("{0}{1}/{2}", httpPrifix, _baseRoute, fileName);

            return Android.Net.Uri.Parse(newUrl);
        }
    }
}
