/*
 * Data carriers for license calls: CallbackLicenseStatus pairs a KeyStatusEx with a success flag,
 * and Json.NET serializes LicenseActivationUserParams under the lowercase names its attributes
 * give.
 */
using ApiSup.Models;
using Newtonsoft.Json;

namespace ApiSup.Responses
{
    public class CallbackLicenseStatus
    {
        public KeyStatusEx KeyStatusExMessage { get; set; }

        /// <summary>
        /// Indicates whether or not the operation succeeded
        /// </summary>
        public bool JsonSuccess { get; set; }
    }

    public class LicenseActivationUserParams
    {
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "firstname")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "lastname")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "license")]
        public string License { get; set; }
    }
}
