/*
 * Checks the parts of the library that work without the back end: Crypto's AES, XOR and
 * CryptoJS-formatted forms, Logger's output and rollover, the update suffix chosen by the Custom1
 * registry value, and LabelConfigurationModel's links and renewal flag. The assembly attribute
 * turns off parallel runs because these tests and the network ones share Target's static
 * properties, the registry key and the files under AppData.
 */
using ApiSup.Models;
using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApiSup.Tests
{
    public class LocalJobsTests
    {
        [Fact]
        public void CryptoRoundTripsAndRefusesBlankInput()
        {
            var cipher = Crypto.EncryptStringAes("user:secret");
            Assert.NotEqual("user:secret", cipher);
            Assert.Equal("user:secret", Crypto.DecryptStringAes(cipher));
            // Text that isn't a cipher text decrypts to an empty string instead of throwing, while
            // whitespace-only or empty input throws ArgumentNullException.
            Assert.Equal(string.Empty, Crypto.DecryptStringAes("not a cipher text"));
            Assert.Throws<ArgumentNullException>(() => Crypto.EncryptStringAes(" "));
            Assert.Throws<ArgumentNullException>(() => Crypto.DecryptStringAes(""));

            var crypto = new Crypto(1234);
            Assert.NotEqual("hello", crypto.Xor("hello"));
            // XOR with the same seed applied twice gives back the input.
            Assert.Equal("hello", crypto.Xor(crypto.Xor("hello")));

            var cryptoJs = Crypto.EncryptStringAES_CryptoJS_Formated("hello");
            // The CryptoJS-formatted output is the same on each call for the same input, and five
            // characters fit in one 16-byte AES block.
            Assert.Equal(cryptoJs, Crypto.EncryptStringAES_CryptoJS_Formated("hello"));
            Assert.Equal(16, Convert.FromBase64String(cryptoJs).Length);
            Assert.Throws<ArgumentNullException>(() => Crypto.EncryptStringAES_CryptoJS_Formated(""));
        }

        [Fact]
        public void LoggerWritesEachFormAndRollsOverABigFile()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var log = Path.Combine(folder, "log.txt");
            // One byte over 1 MiB makes Open roll the old file over to log1.txt; the asserts below
            // check that the new log holds none of the x's and that log1.txt keeps the old file's
            // exact length.
            File.WriteAllText(log, new string('x', 1024 * 1024 + 1));

            Assert.True(Logger.Open(log));
            Logger.Write("plain line");
            Logger.Write(new InvalidOperationException("boom"));
            Logger.Write("Program started", new[] { "-a", "-b" });
            Logger.Write("message", "description");
            Logger.Write("File.cs", 42, "text", "exception message");
            Logger.Close();

            var text = File.ReadAllText(log);
            foreach (var line in new[] { "plain line", "boom", "Started with params: -a, -b", "message: ", "\tdescription", "File.cs at line 42: text", "exception message", "Logging session closed." })
            {
                Assert.Contains(line, text);
            }
            Assert.DoesNotContain("xxx", text);
            Assert.Equal(1024 * 1024 + 1, new FileInfo(Path.Combine(folder, "log1.txt")).Length);
        }

        [Fact]
        public void UpdateServerSuffixFollowsCustom1()
        {
            var key = LabelSetup.RegistryKeyName;
            try
            {
                // Assumes Custom1 is absent at the start; absent and 1 both give the regular
                // suffix, while 4 and 7 pick the paths asserted below.
                Assert.Equal(LabelSetup.ServerSuffixRegular, LabelSetup.UpdateServerSuffix());
                Registry.SetValue(key, "Custom1", 1);
                Assert.Equal(LabelSetup.ServerSuffixRegular, LabelSetup.UpdateServerSuffix());
                Registry.SetValue(key, "Custom1", 4);
                Assert.Equal("idt/cyberprivacysuite/mark5/s/updates.txt", LabelSetup.UpdateServerSuffix());
                Registry.SetValue(key, "Custom1", 7);
                Assert.Equal("idt/cyberprivacysuite/mark7/s/updates.txt", LabelSetup.UpdateServerSuffix());
            }
            finally
            {
                // Substring(18) drops the 18-character HKEY_CURRENT_USER\ prefix so the rest opens
                // under Registry.CurrentUser; deleting Custom1 here keeps later tests on the
                // regular suffix.
                Registry.CurrentUser.OpenSubKey(key.Substring(18), true).DeleteValue("Custom1");
            }

            // The back end links point at the local port that the network tests listen on.
            Assert.Equal("http://127.0.0.1:8091", LabelSetup.DomainInfo);
            Assert.Equal("http://127.0.0.1:8091/idt10001/idt10001_2.php", LabelSetup.BackofficeLink);
            Assert.Equal("http://127.0.0.1:8091/vpnapi/", LabelSetup.VpnLink);
        }

        [Fact]
        public void LabelConfigurationLinksAndRenewal()
        {
            var model = new LabelConfigurationModel { Buylink = "/buy/10001", Support = "https://vendor.example/support/", Aboutus = " ", WillExpireInDays = 14 };
            // A relative buy link gets DomainInfo put in front, while a full link and a blank
            // value stay unchanged; an unset BuyRenew stays null.
            Assert.Equal("http://127.0.0.1:8091/buy/10001", model.Buylink);
            Assert.Equal("https://vendor.example/support/", model.Support);
            Assert.Equal(" ", model.Aboutus);
            Assert.Null(model.BuyRenew);
            // NeedsRenewal follows WillExpireInDays: true at 14 and 0 days, false at 15 and -1.
            // Setting it true at 15 days doesn't change that.
            Assert.True(model.NeedsRenewal);
            model.WillExpireInDays = 0;
            Assert.True(model.NeedsRenewal);
            model.WillExpireInDays = 15;
            model.NeedsRenewal = true;
            Assert.False(model.NeedsRenewal);
            model.WillExpireInDays = -1;
            Assert.False(model.NeedsRenewal);
        }
    }
}
