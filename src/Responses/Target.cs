using ApiSup.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ApiSup.Responses
{
    // The Target defines the domain-specific interface used by the client code: the shared state,
    // the back end's URLs and the local copies read when the back end can't be reached.
    public class Target
    {
        public enum ModelType
        {
            IpAddress,
            IpAddressVirtual,
            Reviver,
            LicenseStatus,
            LicenseStatusPre,
            LabelConfig,
            VpnApi,
            KeyBlack,
            UpdateAllowed,
            UpdateLink,
            IsRegistered,
            IsFirstRun,
            UserDetails,
            KeyDetails,
            ActivateLicense,
            InstallStats
        }

        /// <summary>
        /// The parameters of the last activation or licence status request.
        /// </summary>
        private static LicenseActivationUserParams _licenseActivationUserParams;

        public static IpCountryModel IpCountryModel { get; set; }
        public static IpCountryModelVirtual IpCountryModelVirtual { get; set; }
        public static ReviverConfiguration ReviverConfiguration { get; set; }
        public static KeyStatusEx KeyStatus { get; set; }
        public static LabelConfigurationModel LabelConfigurationModel { get; set; }
        public static VpnConfigurationModel VpnUserNameAndPassword { get; set; }
        public static KeyBlackVersion IsAllowedWithKey { get; set; }
        public static UpdateServerLink UpdateServer { get; set; }
        public static IsRegisteredModel IsRegisteredModel { get; set; }
        public static IsFirstRunModel IsFirstRun { get; set; }
        public static UserDetails UserDetails { get; set; }
        public static List<KeyDetailsModel> KeyDetailsProperty { get; set; }
        public static ActivationStatusModel KeyActivateStatusModel { get; set; }

        /// <summary>
        /// The activated key, kept in the registry beside LabelSetup's Custom1 value.
        /// </summary>
        public static string RegisteredKey
        {
            get { return Registry.GetValue(LabelSetup.RegistryKeyName, "RegisteredKey", null) as string; }
            private set { Registry.SetValue(LabelSetup.RegistryKeyName, "RegisteredKey", value); }
        }

        /// <summary>
        /// Whether the back end at LabelSetup.DomainInfo accepts a connection now.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                var uri = new Uri(LabelSetup.DomainInfo);
                try
                {
                    using (var client = new TcpClient())
                    {
                        return client.ConnectAsync(uri.Host, uri.Port).Wait(TimeSpan.FromSeconds(5)) && client.Connected;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public virtual void Request(ModelType modelType, Action<CallbackMessage> callback)
        {
        }

        public virtual Task<bool> RequestTaskAsync(ModelType modelType, Action<CallbackMessage> callback)
        {
            return Task.FromResult(false);
        }

        public virtual Task<bool> RequestActivate(LicenseActivationUserParams licenseActivationUserParams, Action<CallbackMessageActivation> action)
        {
            _licenseActivationUserParams = licenseActivationUserParams;
            return Task.FromResult(false);
        }

        public virtual Task<string> RequestInstallStats(InstallStatsModel model, Action<CallbackMessage> callback)
        {
            return Task.FromResult(string.Empty);
        }

        public virtual Task<bool> RequestLicenseStatus(LicenseActivationUserParams licenseActivationUserParams, Action<CallbackLicenseStatus> callback)
        {
            _licenseActivationUserParams = licenseActivationUserParams;
            return Task.FromResult(false);
        }

        /// <summary>
        /// The back end's API address for a model type, with this install's label id.
        /// </summary>
        public static string ApiStringFormat(ModelType modelType)
        {
            return string.Format("{0}?action={1}&labelid={2}", LabelSetup.BackofficeLink, modelType, LabelSetup.LabelId);
        }

        public string CreateUrlStringRequest(ModelType modelType)
        {
            switch (modelType)
            {
                case ModelType.UpdateLink:
                    return string.Format("{0}/{1}", LabelSetup.DomainInfo, LabelSetup.UpdateServerSuffix());
                case ModelType.VpnApi:
                    return string.Format("{0}?labelid={1}&key={2}", LabelSetup.VpnLink, LabelSetup.LabelId, Uri.EscapeDataString(RegisteredKey ?? string.Empty));
                case ModelType.LicenseStatusPre:
                    return ApiStringFormat(modelType) + "&key=" + Uri.EscapeDataString(_licenseActivationUserParams.License);
                default:
                    return ApiStringFormat(modelType) + "&key=" + Uri.EscapeDataString(RegisteredKey ?? string.Empty);
            }
        }

        /// <summary>
        /// Runs after a request: a successful activation makes the activated key the RegisteredKey.
        /// </summary>
        protected Task InnerTask(ModelType modelType)
        {
            if (modelType == ModelType.ActivateLicense && KeyActivateStatusModel != null && KeyActivateStatusModel.Success)
            {
                RegisteredKey = KeyActivateStatusModel.Key ?? _licenseActivationUserParams.License;
            }

            return Task.CompletedTask;
        }

        public static KeyActivateModel CreateLicenseJson()
        {
            return new KeyActivateModel
            {
                Email = _licenseActivationUserParams.Email,
                FirstName = _licenseActivationUserParams.FirstName,
                LastName = _licenseActivationUserParams.LastName,
                License = _licenseActivationUserParams.License
            };
        }

        /// <summary>
        /// A key is groups of five letters or digits joined by dashes, e.g. TRLVL-00030-....
        /// </summary>
        public bool CheckKeyFormat(string key)
        {
            return key != null && Regex.IsMatch(key, "^[A-Za-z0-9]{5}(-[A-Za-z0-9]{5})+$");
        }

        /// <summary>
        /// Completes a link given relative to the back end on LabelSetup.DomainInfo; a full link stays as it is.
        /// </summary>
        public static string FormatLink(string link)
        {
            if (link.Contains("://"))
            {
                return link;
            }

            return string.Format("{0}/{1}", LabelSetup.DomainInfo, link.TrimStart('/'));
        }

        public void WriteConfigFile()
        {
            File.WriteAllText(LocalCopyPath("reviver.json"), JsonConvert.SerializeObject(ReviverConfiguration));
        }

        public static ReviverConfiguration ReadReviverConfigFile()
        {
            return ReadLocalCopy<ReviverConfiguration>("reviver.json", false);
        }

        public static void SaveConfigParams(LabelConfigurationModel labelConfigurationModel)
        {
            File.WriteAllText(LocalCopyPath("labelconfig.json"), JsonConvert.SerializeObject(labelConfigurationModel));
        }

        /// <summary>
        /// Fills the model from the saved configuration; without one the model stays as given.
        /// </summary>
        public static void ReadConfigParams(ref LabelConfigurationModel labelConfigurationModel)
        {
            labelConfigurationModel = ReadLocalCopy<LabelConfigurationModel>("labelconfig.json", false) ?? labelConfigurationModel;
        }

        /// <summary>
        /// The VPN copy holds a password, so it is written encrypted.
        /// </summary>
        public static void WriteConfigFileVpn()
        {
            File.WriteAllText(LocalCopyPath("vpn.dat"), Crypto.EncryptStringAes(JsonConvert.SerializeObject(VpnUserNameAndPassword)));
        }

        public static VpnConfigurationModel ReadConfigFileVpn()
        {
            return ReadLocalCopy<VpnConfigurationModel>("vpn.dat", true);
        }

        private static string LocalCopyPath(string fileName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LabelSetup.CompanyNameNoSpace, LabelSetup.LabelNameNoSpace);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// A missing or unreadable copy reads as null.
        /// </summary>
        private static T ReadLocalCopy<T>(string fileName, bool encrypted) where T : class
        {
            try
            {
                var text = File.ReadAllText(LocalCopyPath(fileName));
                return JsonConvert.DeserializeObject<T>(encrypted ? Crypto.DecryptStringAes(text) : text);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
