/*
 * Central source of the product's fixed names, support links and the service URLs built from them.
 * The names yield whitespace-free and lowercase forms, which are used in the update-server
 * suffixes and the local endpoint. Server links combine DomainInfo, read from app settings with a
 * built-in fallback, with the numeric LabelId. UpdateServerSuffix picks one of two update paths
 * from the Custom1 value that GetCustom1Key reads from the registry.
 */
using Microsoft.Win32;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace ApiSup.Models
{
    public class LabelSetup
    {
        /// <summary>
        /// Numeric identifier reused in server paths and in the port text; for example, Port gives
        /// ":10001".
        /// </summary>
        public const int LabelId = 10001;

        public const string UserGuideLinkScreenUserPass =
                "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/cyber-privacy-suite-manual-support-3/";
        public const string UserGuideLinkScreenCredentialsManager = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/cyber-privacy-suite-manual-support-3/";
        public const string UserGuideLinkScreenProfile = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/cyber-privacy-suite-manual-support-4/";
        public const string UserGuideLinkScreenBrowserHist = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/cyber-privacy-suite-manual-support-5/";
        public const string UserGuideLinkScreenLocalDocuments = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/cyber-privacy-suite-manual-support-6/";
        public const string UserGuideLinkScreenTracking = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/cyber-privacy-suite-manual-support-7/";
        public const string UserGuideLinkScreenStatus = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/";
        public const string UserGuideLinkScreenDarkWeb = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/cyber-privacy-suite-manual-support-8/";
        public const string UserGuideLinkScreenAntivirus = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/";
        public const string UserGuideLinkScreenVPN = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/cyber-privacy-suite-manual-support-2/";
        public const string UserGuideLinkScreenSettings = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/cyber-privacy-suite-manual-support/";
        public const string UserGuideLinkScreenUpdates = "https://vendor.example/supportmain/cyber-privacy-suite-manual-support/cyber-privacy-suite-manual-support/";


        public static string LabelName { get { return "Cyber Privacy Suite"; } }
        public static string CompanyName { get { return  "EvdeVik"; } }

        private static int? Custom1 { get { return 1; } }

        /// <summary>
        /// Static fields initialize in textual order, so this field must stay above the two server
        /// suffixes that format it.
        /// </summary>
        public static readonly string LowercaseLabelName = LabelNameNoSpace.ToLower();
        public static readonly string ServerSuffixRegular = string.Format("idt/{0}/s/updates.txt", LowercaseLabelName);
        /// <summary>
        /// The doubled braces survive this first Format as a literal {0}, which UpdateServerSuffix
        /// later fills with a number.
        /// </summary>
        private static readonly string ServerSuffixMarkovi = string.Format("idt/{0}/mark{{0}}/s/updates.txt",
            LowercaseLabelName);

        public static string LabelNameNoSpace { get { return RemoveSpace(LabelName); } }
        public static string CompanyNameNoSpace { get { return RemoveSpace(CompanyName); } }

        /// <summary>
        /// A missing registry value counts as 0. Values 0 and 1 pick the regular path, and anything
        /// else an odd mark number, with even numbers raised by one. Example: 4 becomes 5, giving
        /// idt/&lt;lowercase name&gt;/mark5/s/updates.txt. Negative values also take this branch,
        /// so -2 becomes -1.
        /// </summary>
        public static string UpdateServerSuffix()
        {
            var custom1 = GetCustom1Key() ?? 0;
            if (custom1 >= 0 && custom1 <= 1)
                return ServerSuffixRegular;
            custom1 = (custom1 % 2 == 0) ? custom1 + 1 : custom1;
            return string.Format(ServerSuffixMarkovi, custom1);
        }

        /// <summary>
        /// The registry key that holds Custom1 and the registered key.
        /// </summary>
        public static readonly string RegistryKeyName = string.Format("HKEY_CURRENT_USER\\Software\\{0}\\{1}", CompanyName, LabelName);

        /// <summary>
        /// Registry.GetValue returns null when the key or the value is absent, which maps to null
        /// here. A stored string that is not numeric makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public static int? GetCustom1Key()
        {
            var custom1 = Registry.GetValue(RegistryKeyName, "Custom1", null);
            return custom1 == null ? (int?) null : Convert.ToInt32(custom1);

        }
        /// <summary>
        /// Example result: DomainInfo followed by /avrk/10001/HBEDV.KEY.
        /// </summary>
        public static string LicenseLink { get { return string.Format("{0}/avrk/{1}/HBEDV.KEY", DomainInfo, LabelId); } }

        /// <summary>
        /// Drops every character that char.IsWhiteSpace accepts, tabs and newlines included, not
        /// only spaces.
        /// </summary>
        private static string RemoveSpace(string fromWhat)
        {
            var ret = new StringBuilder();
            foreach (var c in fromWhat)
            {
                if (!char.IsWhiteSpace(c))
                    ret.Append(c);
            }
            return ret.ToString();
        }

        public static string Port { get { return string.Format(":{0}", LabelId); } }
        /// <summary>
        /// LabelId appears twice, e.g. DomainInfo/idt10001/idt10001_2.php; BugReportLink follows
        /// the same pattern ending in b.php.
        /// </summary>
        public static string BackofficeLink { get { return string.Format("{0}/idt{1}/idt{1}_2.php", DomainInfo, LabelId); } }
        public static string BugReportLink { get { return string.Format("{0}/idt{1}/idt{1}b.php", DomainInfo, LabelId); } }
        public static readonly string ExtensionEndpoint = "http://localhost/" + LabelNameNoSpace + "/";
        /// <summary>
        /// Read once at type initialization, falling back to the built-in address when the
        /// DomainInfo setting is missing. The link properties read it on every call.
        /// </summary>
        public static readonly string DomainInfo = ConfigurationManager.AppSettings["DomainInfo"] ?? "https://itp.licensing.example";
        public static string VpnLink
        {
            get { return string.Format("{0}/{1}/", DomainInfo, "vpnapi"); }
        }
        public static string Eula { get { return "http://vendor.example/eula/"; } }
        public static string PrivacyPolicy { get { return "https://vendor.example/privacy-policy/"; } }
        public static string UninstallInstructions { get { return "https://vendor.example/supportmain/product_support/"; } }
        public static string DatebaseUpdateCheck { get { return "https://itp.licensing.example/dbvercheck/check_f1.php"; } }

        public static string DarkWebApiUrl = "https://dw.darkwebcheck.example/api.php";

        public static string LogoCameraFilePath
        {
            get
            {
                // Returns null when the executing assembly's location has no directory part;
                // otherwise returns the bitmap path next to the assembly.
                var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (path != null)
                    return Path.Combine(path, "logo_camera.bmp");
                return null;
            }
        }

        public static string AssemblyName
        {
            get
            {
                // GetEntryAssembly can return null, for example when called from unmanaged code,
                // and the null-conditional operator then yields null.
                var asmName = Assembly.GetEntryAssembly()?.GetName().Name;
                return asmName;
            }
        }

        /// <summary>
        /// Minimal HTML page whose meta refresh, with a delay of 0 seconds, sends the browser
        /// straight to a block page.
        /// </summary>
        public static readonly string Content =
            "<!doctype html>\n" +
            "<html>\n" +
            "<meta http-equiv=\"refresh\" content=\"0; url=http://block.vendor.example/cps_blocked.html\"> \n" +
            "\t<head>\n" +
            "\t\t<title></title>\n" +
            "\t</head>\n" +
            "\t<body>\n" +
            "\t</body>\n" +
            "</html>\n";
    }
}
