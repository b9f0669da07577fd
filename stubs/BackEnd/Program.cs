// A stand-in of the vendor's licensing back end, which can't be had here: own code, not the vendor's.
// It answers every URL that ApiSup's Target builds. Being a licence server, its licence answers
// always refuse: no key, setting or date makes it activate, register or allow anything.
// The rest does the real work: the caller's address, the label configurations and the update link
// from the files in data/ beside it, and the install statistics posted to it.
// Start: mono BackEnd.exe http://127.0.0.1:8091/ ; tests create a Program and dispose of it.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BackEnd
{
    public class Program : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _installStats = new List<string>();
        private readonly string _dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        public Program(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8091/";
            new Program(prefix);
            Console.WriteLine("Back end stand-in listening on {0}", prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }

                var answer = Answer(context.Request, body);
                if (answer == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    var bytes = Encoding.UTF8.GetBytes(answer as string ?? JsonConvert.SerializeObject(answer));
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }

                context.Response.Close();
            }
        }

        private object Answer(HttpListenerRequest request, string body)
        {
            var path = request.Url.AbsolutePath;
            if (path == "/vpnapi/")
            {
                return new { Success = false, Message = "No VPN account for this key." };
            }

            if (!path.EndsWith("_2.php"))
            {
                var file = Path.Combine(_dataFolder, path.TrimStart('/'));
                return File.Exists(file) ? File.ReadAllText(file) : null;
            }

            switch (request.QueryString["action"])
            {
                case "IpAddress":
                case "IpAddressVirtual":
                    return new { Ip = request.RemoteEndPoint.Address.ToString() };
                case "LabelConfig":
                    return JObject.Parse(File.ReadAllText(Path.Combine(_dataFolder, "labels.json")))[request.QueryString["labelid"] ?? string.Empty];
                case "LicenseStatus":
                case "LicenseStatusPre":
                    return new { Status = "KeyDoesntExist" };
                case "ActivateLicense":
                    return new { Success = false, Key = (string)JObject.Parse(body)["License"], Message = "This key can't be activated." };
                case "IsRegistered":
                    return new { IsRegistered = false, RegistrationLevel = 0 };
                case "KeyDetails":
                    return new object[0];
                case "UserDetails":
                case "IsFirstRun":
                    return new { Success = false };
                case "KeyBlack":
                case "UpdateAllowed":
                    return new { Allowed = false };
                case "Reviver":
                    return new { IpAddress = request.RemoteEndPoint.Address.ToString(), Key = request.QueryString["key"], Canceled = "1", NumberOfLicenses = 0 };
                case "InstallStats":
                    lock (_installStats)
                    {
                        _installStats.Add(body);
                        return _installStats.Count.ToString();
                    }
                default:
                    return null;
            }
        }
    }
}
