/*
 * Drives each network job of Adapter against the back end program started in this process, then
 * again after it is disposed, to check the offline path. Offline, the jobs fall back to the copies
 * Target keeps under AppData, to defaults or to an unsuccessful message. The tests tell these
 * apart by the returned bool, the callback's JsonSuccess and Target's static properties. Those
 * properties, the copies and the registered key outlive a test, so tests set the property they
 * check to null first. Each back end is disposed before the next one listens on the same port.
 */
using ApiSup.Models;
using ApiSup.Responses;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using static ApiSup.Responses.Target;

namespace ApiSup.Tests
{
    /// <summary>
    /// The jobs that talk to the back end, through Adapter against the stand-in in stubs/BackEnd;
    /// "offline" is with the stand-in stopped.
    /// </summary>
    public class NetworkJobsTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// Adapter, while Target's static state carries over.
        /// </summary>
        private readonly Adapter _adapter = new Adapter();
        /// <summary>
        /// The same folder that Target.LocalCopyPath builds, so tests can read or delete the saved
        /// copies directly.
        /// </summary>
        private readonly string _copies = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LabelSetup.CompanyNameNoSpace, LabelSetup.LabelNameNoSpace);

        private static IDisposable StartBackEnd()
        {
            // The constructor starts listening and serving at once. Disposing closes the listener,
            // which makes the serve loop return, so leaving the using block takes the back end
            // offline.
            return new BackEnd.Program("http://127.0.0.1:8091/");
        }

        /// <summary>
        /// Request is async void: its end is the callback.
        /// </summary>
        private CallbackMessage Request(ModelType modelType)
        {
            var done = new TaskCompletionSource<CallbackMessage>();
            _adapter.Request(modelType, message => done.SetResult(message));
            // Fails the test if the callback hasn't come within 30 seconds, instead of hanging.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)));
            return done.Task.Result;
        }

        private async Task<CallbackMessage> RequestTaskAsync(ModelType modelType, bool expected)
        {
            CallbackMessage message = null;
            // Checks the returned bool and hands back the callback's message, which stays null
            // when the callback isn't called.
            Assert.Equal(expected, await _adapter.RequestTaskAsync(modelType, m => message = m));
            return message;
        }

        [Fact]
        public async Task ConnectionInfoHoldsTheAddressTheBackEndSaw()
        {
            using (StartBackEnd())
            {
                Assert.True((await RequestTaskAsync(ModelType.IpAddress, true)).JsonSuccess);
                // The back end answers with the caller's address, which is loopback because the
                // test connects locally.
                Assert.Equal("127.0.0.1", Target.IpCountryModel.Ip);
                // Clearing the property shows that Request fills it again itself and that the test
                // isn't reading the earlier value.
                Target.IpCountryModel = null;
                Assert.True(Request(ModelType.IpAddress).JsonSuccess);
                Assert.Equal("127.0.0.1", Target.IpCountryModel.Ip);
                var message = (CallbackMessageIpAddressVirtual)await RequestTaskAsync(ModelType.IpAddressVirtual, true);
                Assert.Equal("127.0.0.1", message.IpCountryModelVirtualMessage.Ip);
            }
        }

        [Fact]
        public async Task LabelConfigurationIsFetchedSavedAndReadBackOffline()
        {
            using (StartBackEnd())
            {
                await RequestTaskAsync(ModelType.LabelConfig, true);
            }
            // These asserts run offline on the model kept from the online request: the relative
            // buy link is completed, and the expiry in the back end's label data doesn't call for
            // renewal.
            Assert.Equal("http://127.0.0.1:8091/buy/10001", Target.LabelConfigurationModel.Buylink);
            Assert.Equal("https://vendor.example/supportmain/", Target.LabelConfigurationModel.Support);
            Assert.False(Target.LabelConfigurationModel.NeedsRenewal);

            Target.LabelConfigurationModel = null;
            // Offline the request reports failure, yet the model is read back from the
            // labelconfig.json copy saved while online.
            Assert.False(Request(ModelType.LabelConfig).JsonSuccess);
            Assert.Equal("http://127.0.0.1:8091/buy/10001", Target.LabelConfigurationModel.Buylink);
            Assert.Equal(30, Target.LabelConfigurationModel.WillExpireInDays);
        }

        [Fact]
        public async Task UpdatesFollowTheBackEndOrAllowOffline()
        {
            using (StartBackEnd())
            {
                await RequestTaskAsync(ModelType.UpdateLink, true);
                // The update link is a plain file that the back end serves from its data folder,
                // not an action of the API script.
                Assert.Equal("https://vendor.example/downloads/cyberprivacysuite/setup.exe", Target.UpdateServer.Url);
                // The back end refuses updates, so the job returns false. Offline both KeyBlack
                // and UpdateAllowed return true, and KeyBlack's message is unsuccessful.
                var message = (CallbackMessageAllowed)await RequestTaskAsync(ModelType.UpdateAllowed, false);
                Assert.False(message.KeyBlackVersionValue.Allowed);
                await RequestTaskAsync(ModelType.KeyBlack, false);
            }
            Assert.False((await RequestTaskAsync(ModelType.KeyBlack, true)).JsonSuccess);
            await RequestTaskAsync(ModelType.UpdateAllowed, true);
        }

        [Fact]
        public async Task LicenseStatusRefusesMalformedKeysAndAsksTheBackEnd()
        {
            var key = new LicenseActivationUserParams { License = "ABCDE-12345-FGHIJ" };
            CallbackLicenseStatus status = null;
            Target.KeyStatus = null;
            using (StartBackEnd())
            {
                // The second group has four characters, so the key fails the five-character group
                // format: the job returns false with an unsuccessful message and leaves
                // Target.KeyStatus unset.
                Assert.False(await _adapter.RequestLicenseStatus(new LicenseActivationUserParams { License = "ABCDE-1234" }, m => status = m));
                Assert.False(status.JsonSuccess);
                Assert.Null(Target.KeyStatus);

                Assert.False(await _adapter.RequestLicenseStatus(key, m => status = m));
                Assert.Equal(KeyStatusEnumEx.KeyDoesntExist, status.KeyStatusExMessage.Status);
                Target.KeyStatus = null;
                // Request(LicenseStatus) builds its URL from the registered key, not the given
                // parameters, and the back end answers KeyDoesntExist to any key.
                Assert.True(Request(ModelType.LicenseStatus).JsonSuccess);
                Assert.Equal(KeyStatusEnumEx.KeyDoesntExist, Target.KeyStatus.Status);
            }
            // Offline the well-formed key gets false and an unsuccessful message.
            Assert.False(await _adapter.RequestLicenseStatus(key, m => status = m));
            Assert.False(status.JsonSuccess);
        }

        [Fact]
        public async Task RegistrationComesFromTheBackEndOrTheRegisteredKey()
        {
            using (StartBackEnd())
            {
                // Online the answer arrives but says the install isn't registered, so the job
                // returns false with a successful message.
                Assert.True((await RequestTaskAsync(ModelType.IsRegistered, false)).JsonSuccess);
                Assert.True(Target.IsRegisteredModel.JsonSuccess);
            }
            Target.IsRegisteredModel = null;
            // Offline the model is rebuilt as not registered, at level 0.
            Assert.False((await RequestTaskAsync(ModelType.IsRegistered, false)).JsonSuccess);
            Assert.False(Target.IsRegisteredModel.IsRegistered);
            Assert.Equal(0, Target.IsRegisteredModel.RegistrationLevel);
        }

        [Fact]
        public async Task ActivationPostsTheParamsAndIsRefused()
        {
            var user = new LicenseActivationUserParams { Email = "jane@example.com", FirstName = "Jane", LastName = "Doe", License = "ABCDE-12345-FGHIJ" };
            CallbackMessageActivation message = null;
            // A fresh model lets the asserts show that the refusal leaves the install
            // unregistered.
            Target.IsRegisteredModel = new IsRegisteredModel();
            using (StartBackEnd())
            {
                Assert.False(await _adapter.RequestActivate(user, m => message = m));
            }
            // The message was captured while online. The back end echoes the posted License as
            // Key, and Target stores a RegisteredKey only after a successful activation, so the
            // refused key isn't stored.
            Assert.True(message.JsonSuccess);
            Assert.False(message.KeyActivateModel.Success);
            Assert.Equal(user.License, message.KeyActivateModel.Key);
            Assert.NotEmpty(message.KeyActivateModel.Message);
            Assert.False(Target.IsRegisteredModel.IsRegistered);
            Assert.NotEqual(user.License, Target.RegisteredKey);

            // Offline the activation returns false with an unsuccessful message.
            Assert.False(await _adapter.RequestActivate(user, m => message = m));
            Assert.False(message.JsonSuccess);
        }

        [Fact]
        public async Task KeyDetailsHoldTheBackEndsList()
        {
            Target.KeyDetailsProperty = null;
            using (StartBackEnd())
            {
                // The back end returns an empty array, so the job returns false even though the
                // message is successful, and the property becomes an empty list rather than null.
                Assert.True((await RequestTaskAsync(ModelType.KeyDetails, false)).JsonSuccess);
            }
            Assert.Empty(Target.KeyDetailsProperty);
        }

        [Fact]
        public async Task ReviverConfigurationIsFetchedWrittenAndReadBack()
        {
            using (StartBackEnd())
            {
                Assert.True(Request(ModelType.Reviver).JsonSuccess);
            }
            // The back end reports the configuration as canceled, and the answer is also written
            // to reviver.json.
            Assert.Equal("1", Target.ReviverConfiguration.Canceled);
            Assert.Equal("127.0.0.1", Target.ReviverConfiguration.IpAddress);

            Target.ReviverConfiguration = null;
            // Offline the saved copy is read back. Once it is deleted below, the job falls back to
            // a model with empty strings rather than null.
            Assert.False((await RequestTaskAsync(ModelType.Reviver, false)).JsonSuccess);
            Assert.Equal("127.0.0.1", Target.ReviverConfiguration.IpAddress);

            File.Delete(Path.Combine(_copies, "reviver.json"));
            Target.ReviverConfiguration = null;
            Assert.False(Request(ModelType.Reviver).JsonSuccess);
            Assert.Equal(string.Empty, Target.ReviverConfiguration.IpAddress);
            Assert.Equal(string.Empty, Target.ReviverConfiguration.Canceled);
        }

        [Fact]
        public void VpnCredentialsAreWrittenEncryptedAndReadBack()
        {
            using (StartBackEnd())
            {
                Request(ModelType.VpnApi);
            }
            Assert.Equal("No VPN account for this key.", Target.VpnUserNameAndPassword.Message);
            // The copy is encrypted with Crypto.EncryptStringAes, so the message text can't appear
            // in the file.
            Assert.DoesNotContain("VPN", File.ReadAllText(Path.Combine(_copies, "vpn.dat")));

            Target.VpnUserNameAndPassword = null;
            // Offline the credentials are decrypted from vpn.dat.
            Request(ModelType.VpnApi);
            Assert.Equal("No VPN account for this key.", Target.VpnUserNameAndPassword.Message);
            Assert.False(Target.VpnUserNameAndPassword.Success);
        }

        [Fact]
        public async Task FirstRunAndUserDetailsHoldTheBackEndsAnswers()
        {
            Target.IsFirstRun = null;
            Target.UserDetails = null;
            using (StartBackEnd())
            {
                // No callback comes for these jobs, yet Target's properties are still filled with
                // the back end's unsuccessful answers.
                Assert.Null(await RequestTaskAsync(ModelType.IsFirstRun, false));
                Assert.Null(await RequestTaskAsync(ModelType.UserDetails, false));
            }
            Assert.False(Target.IsFirstRun.Success);
            Assert.False(Target.UserDetails.Success);
        }

        [Fact]
        public async Task InstallStatsArePostedAndTheReplyReturned()
        {
            var called = false;
            using (StartBackEnd())
            {
                // Each new back end starts with an empty list and replies with the number of posts
                // so far, so the first post gets "1" and the second "2".
                Assert.Equal("1", await _adapter.RequestInstallStats(new InstallStatsModel { LabelId = LabelSetup.LabelId, Version = "1.0" }, m => called = true));
                Assert.Equal("2", await _adapter.RequestInstallStats(new InstallStatsModel(), m => called = true));
            }
            Assert.True(called);
            // Offline the job returns an empty string.
            Assert.Equal(string.Empty, await _adapter.RequestInstallStats(new InstallStatsModel(), m => { }));
        }
    }
}
