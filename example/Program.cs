/*
 * Runs the library's jobs one after another against the back end set in LabelSetup, inside an open
 * Logger session. Run discards most callbacks and, after each awaited request, prints the static
 * Target properties that the Adapter fills. Order matters: licence status and activation store the
 * user's parameters in Target, and Target turns a successful activation into the RegisteredKey
 * that the later key-detail, Reviver and VPN requests put in their URLs.
 */
using ApiSup.Models;
using ApiSup.Responses;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using static ApiSup.Responses.Target;

namespace Example
{
    // Runs each job of the library once, as the product calls it, and prints what came back.
    // Usage: Example.exe KEY EMAIL FIRSTNAME LASTNAME
    public static class Program
    {
        public static void Main(string[] args)
        {
            var log = Path.Combine(Path.GetTempPath(), "apisup-example.log");
            Logger.Open(log);
            // Needs four arguments: key, email, first name and last name, in that order; fewer
            // throws IndexOutOfRangeException before any request. Wait() blocks Main until the
            // last job ends, so the log closes after the last write.
            Run(new LicenseActivationUserParams { License = args[0], Email = args[1], FirstName = args[2], LastName = args[3] }).Wait();
            Logger.Close();
            Console.WriteLine("Log: " + log);
        }

        private static void Print(string job, object value)
        {
            // Json.NET writes anonymous objects by their property names, so each line shows the
            // job label and the named Target values.
            Console.WriteLine("{0}: {1}", job, JsonConvert.SerializeObject(value));
        }

        private static Task<CallbackMessage> Request(Adapter adapter, ModelType modelType)
        {
            // Adapter.Request reports only through its callback, so the TaskCompletionSource turns
            // that callback into an awaitable task; a second callback for the same request would
            // make SetResult throw InvalidOperationException.
            var done = new TaskCompletionSource<CallbackMessage>();
            adapter.Request(modelType, message => done.SetResult(message));
            return done.Task;
        }

        private static async Task Run(LicenseActivationUserParams user)
        {
            var adapter = new Adapter();
            // Most jobs are awaited only for what they leave in Target's static properties, so
            // their callbacks do nothing.
            Action<CallbackMessage> ignore = message => { };

            await adapter.RequestTaskAsync(ModelType.IpAddress, ignore);
            await adapter.RequestTaskAsync(ModelType.IpAddressVirtual, ignore);
            Print("1 Connection info", new { Target.IpCountryModel, Target.IpCountryModelVirtual });

            await adapter.RequestTaskAsync(ModelType.LabelConfig, ignore);
            Print("2 Label configuration", new { Target.LabelConfigurationModel.Buylink, Target.LabelConfigurationModel.Support, Target.LabelConfigurationModel.WillExpireInDays, Target.LabelConfigurationModel.NeedsRenewal });

            await adapter.RequestTaskAsync(ModelType.UpdateLink, ignore);
            // For these jobs the bool from RequestTaskAsync is printed beside what Target holds.
            var updateAllowed = await adapter.RequestTaskAsync(ModelType.UpdateAllowed, ignore);
            var keyBlack = await adapter.RequestTaskAsync(ModelType.KeyBlack, ignore);
            Print("3 Updates", new { Target.UpdateServer, UpdateAllowed = updateAllowed, KeyBlack = keyBlack });

            CallbackLicenseStatus status = null;
            // Only the callback sets status, so it stays null if the callback never runs.
            await adapter.RequestLicenseStatus(user, message => status = message);
            Print("4 Licence status", status);

            var registered = await adapter.RequestTaskAsync(ModelType.IsRegistered, ignore);
            Print("5 Registration", new { IsRegistered = registered, Target.IsRegisteredModel });

            CallbackMessageActivation activation = null;
            await adapter.RequestActivate(user, message => activation = message);
            Print("6 Activation", activation);

            await adapter.RequestTaskAsync(ModelType.KeyDetails, ignore);
            Print("7 Key details", Target.KeyDetailsProperty);

            // Reviver and VpnApi go through Request, whose end is the callback rather than a task
            // of its own.
            await Request(adapter, ModelType.Reviver);
            Print("8 Reviver configuration", Target.ReviverConfiguration);

            await Request(adapter, ModelType.VpnApi);
            Print("9 VPN credentials", new { Target.VpnUserNameAndPassword.Success, Target.VpnUserNameAndPassword.Message, Target.VpnUserNameAndPassword.UserName });

            await adapter.RequestTaskAsync(ModelType.IsFirstRun, ignore);
            await adapter.RequestTaskAsync(ModelType.UserDetails, ignore);
            Print("10 First run and user details", new { Target.IsFirstRun, Target.UserDetails });

            var installStats = await adapter.RequestInstallStats(new InstallStatsModel { LabelId = LabelSetup.LabelId, Version = "1.0", Os = Environment.OSVersion.ToString() }, message => { });
            Print("11 Install statistics", installStats);
        }
    }
}
