/*
 * Data-holding classes for key and licence status, activation results, IP country lookups, label
 * configuration, user details and posted request bodies. Nearly all of them are plain
 * auto-properties with no behaviour, and several are typed with the enums from the same namespace.
 * Only LabelConfigurationModel has logic. Its six link properties store raw text and pass any
 * non-blank value through Responses.Target.FormatLink on every read. Its NeedsRenewal property is
 * recomputed from WillExpireInDays each time it is read.
 */
using System;

namespace ApiSup.Models
{
    /// <summary>
    /// Groups the format check result with the key's usage, dates, licence count and DeviceType;
    /// nothing here checks that the values agree with one another.
    /// </summary>
    public class KeyDetailsModel
    {
        public bool KeyFormatValid { get; set; }
        public string ClientIp { get; set; }
        public bool Enabled { get; set; }
        public int Used { get; set; }
        public DateTime ActivatedAt { get; set; }
        public DateTime Expiration { get; set; }
        public string CountryCode { get; set; }
        public int Batch { get; set; }
        public int Mark { get; set; }
        /// <summary>
        /// Durtion is used as spelled; renaming it changes the public property name, so any code
        /// that binds to it by name would have to change too.
        /// </summary>
        public int Durtion { get; set; }
        public int NumberOfLicenses { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
    }

    /// <summary>
    /// Holds a KeyStatusEnumEx together with an expiration; when unset, Status is KeyFree because
    /// that is the first enum member, with value 0.
    /// </summary>
    public class KeyStatusEx
    {
        public KeyStatusEnumEx Status { get; set; }
        public DateTime Expiration { get; set; }

    }

    /// <summary>
    /// WillLastFor, ActivatedAt and Expiration are stored independently; no code in this class
    /// derives one from the others.
    /// </summary>
    public class KeyModel
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public bool Enabled { get; set; }
        public int Used { get; set; }
        public string Mac { get; set; }
        public DateTime ActivatedAt { get; set; }
        public DateTime Expiration { get; set; }
        public int WillLastFor { get; set; }
        public string CountryCode { get; set; }
        public DateTime GeneratedAt { get; set; }
        public int LabelId { get; set; }
        public int Batch { get; set; }
        public int Mark { get; set; }
    }
    public class IsRegisteredModel
    {
        public bool IsRegistered { get; set; }
        public bool JsonSuccess { get; set; }
        public int RegistrationLevel { get; set; }
    }

    public class IsFirstRunModel
    {
        public bool Success { get; set; }
        public long TimeStamp { get; set; }
    }

    public class IpCountryModel
    {
        public string Ip { get; set; }
        public string Country { get; set; }
        public string CountryName { get; set; }
        /// <summary>
        /// The lower-case isInEu name is kept as it stands, because renaming it changes the public
        /// property name.
        /// </summary>
        public bool isInEu { get; set; }
        public string ContinentName { get; set; }
    }
    /// <summary>
    /// Has the same five properties as IpCountryModel but is a separate type, so moving values
    /// between the two needs an explicit copy.
    /// </summary>
    public class IpCountryModelVirtual
    {
        public string Ip { get; set; }
        public string Country { get; set; }
        public string CountryName { get; set; }
        public bool isInEu { get; set; }
        public string ContinentName { get; set; }
    }

    /// <summary>
    /// ActivationType defaults to Normal, the first member of ActivationTypeEnum, when it is never
    /// assigned.
    /// </summary>
    public class ActivationStatusModel
    {
        public bool Success { get; set; }
        public string Key { get; set; }
        public ActivationTypeEnum ActivationType { get; set; }
        public bool MultipleActivation { get; set; }
        public DateTime Expiration { get; set; }
        public string Message { get; set; }
        public int RegistrationLevel { get; set; }
    }

    public class LabelConfigurationModel
    {
        /// <summary>
        /// Labelid and Id are two separate integers; nothing in this class ties one to the other.
        /// </summary>
        public int Labelid { get; set; }
        public int Id { get; set; }
        public string Locale { get; set; }

        /// <summary>
        /// These backing fields keep each link exactly as it was set; formatting happens only on
        /// read, so every get calls FormatLink again.
        /// </summary>
        private string _buylink;
        private string _aboutus;
        private string _support;
        private string _linkAfterInstall;
        private string _linkafterUninstall;
        private string _buyrenew;

        private bool _needsRenewal;

        public string Buylink
        {
            get
            {
                // Null, empty or whitespace-only values are returned unchanged, so FormatLink only
                // ever receives non-blank text; for example "  " comes back as "  ".
                if (string.IsNullOrWhiteSpace(_buylink))
                {
                    return _buylink;
                }

                // The formatted result is returned but not stored, so _buylink keeps the raw
                // value.
                return Responses.Target.FormatLink(_buylink);
            }
            set { _buylink = value; }
        }

        public string Aboutus
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_aboutus))
                {
                    return _aboutus;
                }

                return Responses.Target.FormatLink(_aboutus);
            }
            set { _aboutus = value; }
        }

        public string Support
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_support))
                {
                    return _support;
                }

                return Responses.Target.FormatLink(_support);
            }
            set { _support = value; }
        }

        public string LinkafterInstall
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_linkAfterInstall))
                {
                    return _linkAfterInstall;
                }

                return Responses.Target.FormatLink(_linkAfterInstall);
            }
            set { _linkAfterInstall = value; }
        }

        public string LinkafterUninstall
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_linkafterUninstall))
                {
                    return _linkafterUninstall;
                }

                return Responses.Target.FormatLink(_linkafterUninstall);
            }
            set { _linkafterUninstall = value; }
        }

        public string BuyRenew
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_buyrenew))
                {
                    return _buyrenew;
                }

                return Responses.Target.FormatLink(_buyrenew);
            }
            set { _buyrenew = value; }
        }

        /// <summary>
        /// Banner and tip fields are plain pass-through strings with no formatting, unlike the link
        /// properties above; each _nd property has the same shape as its counterpart.
        /// </summary>
        public string Bannerhometrial { get; set; }
        public string Bannerhomelinktrial { get; set; }
        public string Bannerhomepremium { get; set; }
        public string Bannerhomelinkpremium { get; set; }
        public string Bannerfix { get; set; }
        public string Bannerlinkfix { get; set; }
        /// <summary>
        /// Splashpopuptime is not nullable, so an unset value is DateTime.MinValue, whereas
        /// ForcePopupTime below uses null to mean "not set".
        /// </summary>
        public DateTime Splashpopuptime { get; set; }
        public bool ShowSplash { get; set; }
        public decimal Revenue { get; set; }
        public string TipOfDay { get; set; }
        public bool ForceUpdate { get; set; }
        public string Bannerhometrial_nd { get; set; }
        public string Bannerhomelinktrial_nd { get; set; }
        public string Bannerhomepremium_nd { get; set; }
        public string Bannerhomelinkpremium_nd { get; set; }
        public string Bannerfix_nd { get; set; }
        public string Bannerlinkfix_nd { get; set; }
        public string PhoneNum { get; set; }
        public int WillExpireInDays { get; set; }
        public int Mark { get; set; }
        public string ForcePopupGuid { get; set; }
        public string ForcePopupImage { get; set; }
        public string ForcePopupLink { get; set; }
        public DateTime? ForcePopupTime { get; set; }

        public bool PushUpdate { get; set; }

        /// <summary>
        /// The getter derives this flag from WillExpireInDays; the backing field only caches the
        /// last computed answer.
        /// </summary>
        public bool NeedsRenewal
        {
            get
            {
                // The window is inclusive at both ends: 0 and 14 give true, 15 gives false, and a
                // negative value such as -1 also gives false.
                if (WillExpireInDays >= 0 && WillExpireInDays <= 14)
                {
                    _needsRenewal = true;
                }
                else
                {
                    _needsRenewal = false;
                }

                return _needsRenewal;
            }

            // A value stored here is overwritten on the next get, so readers always see the flag
            // derived from WillExpireInDays rather than the assigned one.
            set { _needsRenewal = value; }
        }

        public bool TrialEnabled { get; set; }
        public int TrialDays { get; set; }
    }

    /// <summary>
    /// Dates, flags, batch, mark and duration are all held as strings, while NumberOfLicenses is an
    /// int; no parsing or validation happens in this class.
    /// </summary>
    public class ReviverConfiguration
    {
        public string IpAddress { get; set; }
        public string Key { get; set; }
        public string ActivationDate { get; set; }
        public string ExpirationDate { get; set; }
        public string Canceled { get; set; }
        public string SoftReset { get; set; }
        public string CountryCode { get; set; }
        public string Batch { get; set; }
        public string Mark { get; set; }
        public string Duration { get; set; }
        public int NumberOfLicenses { get; set; }
        public bool JsonSuccess { get; set; }
    }

    /// <summary>
    /// Carries a success flag and message alongside a user name and password as plain string
    /// properties.
    /// </summary>
    public class VpnConfigurationModel
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool JsonSuccess { get; set; }
    }

    public class UpdateServerLink
    {
        public string Url { get; set; }
    }

    public class KeyBlackVersion
    {
        public bool Allowed { get; set; }
    }

    /// <summary>
    /// TimeStamp is a long, the same as in IsFirstRunModel; this class does not define what unit it
    /// counts in.
    /// </summary>
    public class UserDetails
    {
        public bool Success { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Mail { get; set; }
        public string CountryCode { get; set; }
        public long TimeStamp { get; set; }

    }

    /// <summary>
    /// The body posted to activate a key: the values of LicenseActivationUserParams.
    /// </summary>
    public class KeyActivateModel
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// License is a plain string; this body does no key format checking itself.
        /// </summary>
        public string License { get; set; }
    }

    /// <summary>
    /// The body posted with the install statistics.
    /// </summary>
    public class InstallStatsModel
    {
        /// <summary>
        /// LabelId is an int, matching the LabelId in KeyModel and the Labelid in
        /// LabelConfigurationModel.
        /// </summary>
        public int LabelId { get; set; }
        public string Version { get; set; }
        public string Os { get; set; }
    }
}
