/*
 * Sends HTTP requests to a URL the caller supplies and returns the response body as text: a GET,
 * and two POSTs that serialize a model to JSON. Before each request it sets process-wide
 * ServicePointManager settings, then creates and disposes its own HttpClient. Beyond those global
 * settings, no state carries over between calls.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ApiSup.Models;
using Newtonsoft.Json;

namespace ApiSup
{
	internal class ApiClient
	{
		public async Task<string> FetchTextAsync(string url)
		{
			string result;
			ServicePointManager.Expect100Continue = true;
			// These protocol flags are process-wide, so they also apply to other requests in the
			// process.
			ServicePointManager.SecurityProtocol = (SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
			using (HttpClient httpClient = new HttpClient())
			{
				// A GET that runs past 20 seconds is cancelled and shows up as
				// TaskCanceledException, which the first catch logs.
				httpClient.Timeout = TimeSpan.FromSeconds(20.0);
				Uri uri = new Uri(url);
				try
				{
					result = await httpClient.GetStringAsync(uri);
				}
				catch (TaskCanceledException ex)
				{
					// Both catches log the failure and then rethrow it, so callers still see the
					// exception.
					Logger.Write("SpecificRequest GetStringAsync TaskCanceledException: " + ex.Message + " StackTrace: " + ex.StackTrace, false);
					throw ex;
				}
				catch (Exception ex2)
				{
					Logger.Write("SpecificRequest GetStringAsync Exception: " + ex2.Message + " StackTrace: " + ex2.StackTrace, false);
					throw ex2;
				}
			}
			return result;
		}

		public async Task<string> ActivateKeyAsync(string url, KeyActivateModel model)
		{
			string result;
			ServicePointManager.Expect100Continue = true;
			ServicePointManager.SecurityProtocol = (SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
			StringContent stringContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
			// If the response is null, the caller gets this empty string.
			result = string.Empty;
			using (HttpClient httpClient = new HttpClient())
			{
				Uri requestUri = new Uri(url);
				// No timeout is set here, so HttpClient's default applies. The status code isn't
				// checked, so an error response's body is returned like a success.
				HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(requestUri, stringContent);
				if (httpResponseMessage != null)
				{
					result = await httpResponseMessage.Content.ReadAsStringAsync();
				}
			}
			return result;
		}

		public async Task<string> SendInstallStatsAsync(string url, InstallStatsModel model)
		{
			string result;
			ServicePointManager.Expect100Continue = true;
			ServicePointManager.SecurityProtocol = (SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
			StringContent stringContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
			result = string.Empty;
			using (HttpClient httpClient = new HttpClient())
			{
				Uri requestUri = new Uri(url);
				// Works the same as the activation POST, with an InstallStatsModel body.
				HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(requestUri, stringContent);
				if (httpResponseMessage != null)
				{
					result = await httpResponseMessage.Content.ReadAsStringAsync();
				}
			}
			return result;
		}
	}
}
