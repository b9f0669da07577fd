using ApiSup.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ApiSup.Responses
{
    // The Adaptee contains some useful behavior, but its interface is
    // incompatible with the existing client code. The Adaptee needs some
    // adaptation before the client code can use it.
    class Adaptee
    {
        /// <summary>
        /// Returns the response body as text; any failure is rethrown rather than turned into an
        /// empty result.
        /// </summary>
        public async Task<string> SpecificRequest(string url)
        {
            ServicePointManager.Expect100Continue = true; //needed or the site goes down for anti bot purpose
            // These ServicePointManager settings are process-wide, so they apply to every later
            // connection in the program, not only this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; //apparently needed for tls12 by default

            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(20);
                // The Uri is built before the try, so a malformed or null url throws without being
                // logged.
                var uri = new Uri(url);
                try
                {
                    return await client.GetStringAsync(uri);
                }
                catch (HttpRequestException a)
                {
                    // An HttpRequestException is logged only when it carries an inner exception;
                    // either way it is rethrown to the caller.
                    if (a.InnerException != null)
                    {
                        Logger.Write("SpecificRequest GetStringAsync HttpRequestException: " + a.Message + " InnerException: " + a.InnerException.Message, false);
                    }

                    throw a;
                }
                catch (TaskCanceledException e)
                {
                    // On this framework a timeout surfaces as a TaskCanceledException once the 20
                    // seconds set above run out.
                    Logger.Write("SpecificRequest GetStringAsync TaskCanceledException: " + e.Message + " StackTrace: " + e.StackTrace, false);

                    throw e;
                }
                catch (Exception a)
                {
                    Logger.Write("SpecificRequest GetStringAsync Exception: " + a.Message + " StackTrace: " + a.StackTrace, false);

                    throw a;
                }
            }
        }

        /// <summary>
        /// Returns the server's reply as text, or an empty string if no response object comes back.
        /// </summary>
        public async Task<string> ActivateRequest(string url, KeyActivateModel keyActivateModel)
        {

            ServicePointManager.Expect100Continue = true; //needed or the site goes down for anti bot purpose
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; //apparently needed for tls12 by default

            var httpContent = new StringContent(JsonConvert.SerializeObject(keyActivateModel), System.Text.Encoding.UTF8, "application/json");
            string jsonString = string.Empty;

            using (var client = new HttpClient())
            {
                
                var uri = new Uri(url);

                // No timeout is set here, so the HttpClient default applies. A non-success status
                // does not throw; its body is returned like any other reply.
                HttpResponseMessage response = await client.PostAsync(uri, httpContent);
                
                if (response != null)
                {
                    jsonString = await response.Content.ReadAsStringAsync();
                }
            }

            return jsonString;
        }

        /// <summary>
        /// Works like ActivateRequest, with the install statistics as the JSON body.
        /// </summary>
        public async Task<string> InstallStatsPost(string url, InstallStatsModel installStatsModel)
        {
            ServicePointManager.Expect100Continue = true; //needed or the site goes down for anti bot purpose
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; //apparently needed for tls12 by default

            var httpContent = new StringContent(JsonConvert.SerializeObject(installStatsModel), System.Text.Encoding.UTF8, "application/json");
            string jsonString = string.Empty;

            using (var client = new HttpClient())
            {

                var uri = new Uri(url);

                HttpResponseMessage response = await client.PostAsync(uri, httpContent);

                if (response != null)
                {
                    jsonString = await response.Content.ReadAsStringAsync();
                }
            }

            return jsonString;
        }
    }
}
