/*
 * Fetches data for each ModelType through a private Adaptee, deserializes the returned JSON with
 * Newtonsoft.Json into static properties on Target, and reports each outcome by invoking a
 * caller-supplied callback. Every fetch builds a request string with CreateUrlStringRequest or
 * ApiStringFormat and runs the Adaptee call through RetryOnFault. After a successful await the
 * code reads the completed task's Result and sets the message's JsonSuccess flag. For some models
 * a failed fetch falls back to a local config file or to an all-empty default, so later readers of
 * those Target properties do not see null. Because the results live on Target rather than on this
 * instance, Request, RequestTaskAsync, RequestActivate and RequestLicenseStatus all read and
 * overwrite the same shared values.
 */
using ApiSup.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ApiSup.Responses
{

    /// <summary>
    /// Overrides Target's request entry points. For each model type it chooses which Target
    /// property receives the result, which fallback applies on failure, and whether the callback
    /// runs at all.
    /// </summary>
    public class Adapter : Target
    {
        /// <summary>
        /// Performs the raw requests (SpecificRequest, ActivateRequest, InstallStatsPost). It is
        /// created with the Adapter and is the only transport this class uses.
        /// </summary>
        private Adaptee adaptee = new Adaptee();

        /// <summary>
        /// Because this method is async void, callers cannot await it or catch its exceptions. They
        /// learn of completion only when the callback runs. The IpAddress, Reviver, LicenseStatus,
        /// LabelConfig and VpnApi cases call the callback once after their own fetch.
        /// LicenseStatusPre and any other model type return without calling it.
        /// </summary>
        public override async void Request(ModelType modelType, Action<CallbackMessage> callback)
        {
            switch (modelType)
            {
                case ModelType.IpAddress:
                    {
                        CallbackMessage callbackMessage = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            // The lambda stores each task it creates in response before
                            // RetryOnFault awaits it. The later Result read therefore uses the
                            // last attempt's task, which has already completed by the time the
                            // await returns normally.
                            Task<string> response = null;
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                // Overwrites the shared Target.IpCountryModel. JsonSuccess is set
                                // only when deserialization produces an object, so a JSON null
                                // leaves the flag false.
                                Target.IpCountryModel = JsonConvert.DeserializeObject<IpCountryModel>(response.Result);
                                if (Target.IpCountryModel != null)
                                {
                                    callbackMessage.JsonSuccess = true;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Reached when all three attempts fail or the JSON cannot be parsed.
                            // The exception is logged, not rethrown, so the callback below still
                            // runs, with JsonSuccess left false.
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception.Message), false);
                        }
                        callback(callbackMessage);
                        break;
                    }
                case ModelType.Reviver:
                    {
                        CallbackMessage callbackMessage1 = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            Task<string> response = null;
                            // Same three-attempt fetch as the IpAddress case. Here the outcome
                            // feeds a chain of fallbacks instead of only the success flag.
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.ReviverConfiguration = JsonConvert.DeserializeObject<ReviverConfiguration>(response.Result);
                                if (Target.ReviverConfiguration != null)
                                {
                                    callbackMessage1.JsonSuccess = true;
                                    // A freshly fetched configuration is persisted right away, so
                                    // the file-based fallback below can use it on a later offline
                                    // run.
                                    this.WriteConfigFile();
                                }
                            }
                            else
                            {
                                // A null response means the fetch produced no task (maxTries was
                                // not positive). In that case the last saved configuration file is
                                // used.
                                Target.ReviverConfiguration = Target.ReadReviverConfigFile();
                            }
                        }
                        catch (Exception exception1)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception1.Message), false);
                        }
                        // Also covers the exception path and a JSON null. The file is tried after
                        // any failure, not only when response is null.
                        if (Target.ReviverConfiguration == null)
                        {
                            Target.ReviverConfiguration = Target.ReadReviverConfigFile();
                        }
                        // Last resort when neither the server nor the file gives a configuration.
                        // Every field is set to an empty string, so Target.ReviverConfiguration is
                        // never null once this case finishes.
                        if (Target.ReviverConfiguration == null)
                        {
                            Target.ReviverConfiguration = new ReviverConfiguration()
                            {
                                SoftReset = string.Empty,
                                Mark = string.Empty,
                                Key = string.Empty,
                                IpAddress = string.Empty,
                                Duration = string.Empty,
                                ExpirationDate = string.Empty,
                                CountryCode = string.Empty,
                                Canceled = string.Empty,
                                Batch = string.Empty,
                                ActivationDate = string.Empty
                            };
                        }
                        callback(callbackMessage1);
                        break;
                    }
                case ModelType.LicenseStatus:
                    {
                        CallbackMessage callbackMessage2 = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            Task<string> response = null;
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.KeyStatus = JsonConvert.DeserializeObject<KeyStatusEx>(response.Result);
                                // Unlike the other cases, JsonSuccess is set as soon as
                                // deserialization returns, even if it yields null. The flag here
                                // means "a response arrived and parsed", not "a model exists".
                                callbackMessage2.JsonSuccess = true;
                            }
                        }
                        catch (Exception exception2)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception2.Message), false);
                        }
                        callback(callbackMessage2);
                        break;
                    }
                case ModelType.LabelConfig:
                    {
                        // Target's own Request runs first for this model type, before the fetch
                        // below. Its work is separate from this override's fetch, save and
                        // fallback steps.
                        base.Request(ModelType.LabelConfig, callback);
                        CallbackMessage callbackMessage3 = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            Task<string> response = null;
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.LabelConfigurationModel = JsonConvert.DeserializeObject<LabelConfigurationModel>(response.Result);
                                callbackMessage3.JsonSuccess = true;
                                // Saves the fetched label configuration so the ReadConfigParams
                                // fallback can restore it when a later fetch fails.
                                Target.SaveConfigParams(Target.LabelConfigurationModel);
                            }
                        }
                        catch (Exception exception3)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception3.Message), false);
                        }
                        // If no fetch in this process has ever produced a model, a new one is
                        // filled from the saved parameters through the ref argument. A model left
                        // by an earlier call is kept as it is.
                        if (Target.LabelConfigurationModel == null)
                        {
                            LabelConfigurationModel labelConfigurationModel = new LabelConfigurationModel();
                            Target.ReadConfigParams(ref labelConfigurationModel);
                            Target.LabelConfigurationModel = labelConfigurationModel;
                        }
                        callback(callbackMessage3);
                        break;
                    }
                case ModelType.VpnApi:
                    {
                        CallbackMessage callbackMessage4 = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            Task<string> response = null;
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.VpnUserNameAndPassword = JsonConvert.DeserializeObject<VpnConfigurationModel>(response.Result);
                                if (Target.VpnUserNameAndPassword != null)
                                {
                                    // Writes the credentials to the VPN config file only when the
                                    // JSON produced an object. This keeps the saved file from
                                    // being replaced with an empty result.
                                    Target.WriteConfigFileVpn();
                                    callbackMessage4.JsonSuccess = true;
                                }
                            }
                            else
                            {
                                // Same pattern as Reviver: file first, then an empty default.
                                // After this case Target.VpnUserNameAndPassword is never null.
                                Target.VpnUserNameAndPassword = Target.ReadConfigFileVpn();
                            }
                        }
                        catch (Exception exception4)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception4.Message), false);
                        }
                        if (Target.VpnUserNameAndPassword == null)
                        {
                            Target.VpnUserNameAndPassword = Target.ReadConfigFileVpn();
                        }
                        // The empty default has JsonSuccess and Success both false, so code
                        // inspecting it can tell that no real credentials were obtained.
                        if (Target.VpnUserNameAndPassword == null)
                        {
                            Target.VpnUserNameAndPassword = new VpnConfigurationModel()
                            {
                                UserName = string.Empty,
                                Password = string.Empty,
                                JsonSuccess = false,
                                Success = false
                            };
                        }
                        callback(callbackMessage4);
                        break;
                    }
                // Does nothing and does not call the callback. The pre-check status is fetched
                // only through RequestLicenseStatus.
                case ModelType.LicenseStatusPre:
                    {
                        break;
                    }
                // Model types without a case here are ignored, and the callback is never called
                // for them.
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Awaitable version of the fetches that returns a bool. The meaning of that bool depends
        /// on the case. For KeyBlack and UpdateAllowed it means "allowed". For IsRegistered it
        /// means "registered". For IsFirstRun and UserDetails it is the model's Success flag. For
        /// the others it is the JsonSuccess flag. The Reviver and KeyDetails cases, and any
        /// unhandled model type, always return false.
        /// </summary>
        public override async Task<bool> RequestTaskAsync(Target.ModelType modelType, Action<CallbackMessage> callback)
        {
            // The task returned by the base method is not awaited. Its work continues alongside
            // the switch below.
            base.RequestTaskAsync(modelType, callback);
            switch (modelType)
            {
                // The server's KeyBlackVersion is stored in the shared Target.IsAllowedWithKey and
                // also passed along in the callback message. The UpdateAllowed case writes the
                // same property.
                case ModelType.KeyBlack:
                    {
                        Task<string> response = null;
                        CallbackMessageAllowed callbackMessageAllowed = new CallbackMessageAllowed()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.IsAllowedWithKey = JsonConvert.DeserializeObject<KeyBlackVersion>(response.Result);
                                if (Target.IsAllowedWithKey != null)
                                {
                                    callbackMessageAllowed.JsonSuccess = true;
                                    callbackMessageAllowed.KeyBlackVersionValue = Target.IsAllowedWithKey;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception.Message), false);
                        }
                        callback(callbackMessageAllowed);
                        // When the answer is missing or unparsable the method returns true, so
                        // access is allowed. Only a parsed answer can deny it. For example, three
                        // failed attempts give JsonSuccess false and a return of true, while a
                        // parsed answer with Allowed false returns false.
                        return (!callbackMessageAllowed.JsonSuccess ? true : Target.IsAllowedWithKey != null && Target.IsAllowedWithKey.Allowed);
                    }
                // Identical to KeyBlack apart from the model type passed to
                // CreateUrlStringRequest. It shares the same allow-on-failure return rule and
                // overwrites the same Target.IsAllowedWithKey.
                case ModelType.UpdateAllowed:
                    {
                        Task<string> response = null;
                        CallbackMessageAllowed callbackMessageAllowed1 = new CallbackMessageAllowed()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.IsAllowedWithKey = JsonConvert.DeserializeObject<KeyBlackVersion>(response.Result);
                                if (Target.IsAllowedWithKey != null)
                                {
                                    callbackMessageAllowed1.JsonSuccess = true;
                                    callbackMessageAllowed1.KeyBlackVersionValue = Target.IsAllowedWithKey;
                                }
                            }
                        }
                        catch (Exception exception1)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception1.Message), false);
                        }
                        callback(callbackMessageAllowed1);
                        return (!callbackMessageAllowed1.JsonSuccess ? true : Target.IsAllowedWithKey != null && Target.IsAllowedWithKey.Allowed);
                    }
                case ModelType.IpAddress:
                    {
                        Task<string> response = null;
                        CallbackMessage callbackMessage = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.IpCountryModel = JsonConvert.DeserializeObject<IpCountryModel>(response.Result);
                                if (Target.IpCountryModel != null)
                                {
                                    callbackMessage.JsonSuccess = true;
                                }
                            }
                        }
                        catch (Exception exception2)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception2.Message), false);
                        }
                        callback(callbackMessage);
                        // Returns whether an IpCountryModel was obtained. A failure leaves any
                        // value from an earlier call in Target.IpCountryModel.
                        return callbackMessage.JsonSuccess;
                    }
                // Stores the parsed update server in Target.UpdateServer. The return value and
                // JsonSuccess are both true only when the JSON produced an object.
                case ModelType.UpdateLink:
                    {
                        Task<string> response = null;
                        CallbackMessage callbackMessage1 = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.UpdateServer = JsonConvert.DeserializeObject<UpdateServerLink>(response.Result);
                                if (Target.UpdateServer != null)
                                {
                                    callbackMessage1.JsonSuccess = true;
                                }
                            }
                        }
                        catch (Exception exception3)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception3.Message), false);
                        }
                        callback(callbackMessage1);
                        return callbackMessage1.JsonSuccess;
                    }
                case ModelType.LabelConfig:
                    {
                        Task<string> response = null;
                        CallbackMessage callbackMessage2 = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            // This is the only fetch in the file that allows five attempts instead
                            // of three. With each gap lasting 200 ms, a total failure waits about
                            // 800 ms in delays.
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 5);
                            if (response != null)
                            {
                                Target.LabelConfigurationModel = JsonConvert.DeserializeObject<LabelConfigurationModel>(response.Result);
                                if (Target.LabelConfigurationModel != null)
                                {
                                    callbackMessage2.JsonSuccess = true;
                                    // Unlike the Request version, the save happens only for a
                                    // non-null model, so a JSON null never reaches
                                    // SaveConfigParams.
                                    Target.SaveConfigParams(Target.LabelConfigurationModel);
                                }
                            }
                        }
                        catch (Exception exception4)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception4.Message), false);
                        }
                        if (Target.LabelConfigurationModel == null)
                        {
                            LabelConfigurationModel labelConfigurationModel = new LabelConfigurationModel();
                            Target.ReadConfigParams(ref labelConfigurationModel);
                            Target.LabelConfigurationModel = labelConfigurationModel;
                        }
                        callback(callbackMessage2);
                        return callbackMessage2.JsonSuccess;
                    }
                // The callback message carries the deserialized model itself. JsonSuccess is tied
                // directly to whether that model is non-null.
                case ModelType.IpAddressVirtual:
                    {
                        Task<string> response = null;
                        CallbackMessageIpAddressVirtual callbackMessageIpAddressVirtual = new CallbackMessageIpAddressVirtual()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.IpCountryModelVirtual = JsonConvert.DeserializeObject<IpCountryModelVirtual>(response.Result);
                                callbackMessageIpAddressVirtual.JsonSuccess = Target.IpCountryModelVirtual != null;
                                callbackMessageIpAddressVirtual.IpCountryModelVirtualMessage = Target.IpCountryModelVirtual;
                            }
                        }
                        catch (Exception exception5)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception5.Message), false);
                        }
                        callback(callbackMessageIpAddressVirtual);
                        return callbackMessageIpAddressVirtual.JsonSuccess;
                    }
                case ModelType.IsRegistered:
                    {
                        Task<string> response = null;
                        CallbackMessage callbackMessage3 = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.IsRegisteredModel = JsonConvert.DeserializeObject<IsRegisteredModel>(response.Result);
                                // Sets the same non-null result on both the shared model and the
                                // callback message.
                                Target.IsRegisteredModel.JsonSuccess = (callbackMessage3.JsonSuccess = Target.IsRegisteredModel != null);
                            }
                        }
                        catch (Exception exception6)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception6.Message), false);
                        }
                        // If neither the server nor an earlier call produced a model, registration
                        // is worked out locally from Target.RegisteredKey.
                        if (Target.IsRegisteredModel == null)
                        {
                            Target.IsRegisteredModel = new IsRegisteredModel();
                            string registeredKey = Target.RegisteredKey;
                            // Any non-blank key counts as registered. A null, empty or whitespace
                            // key gives IsRegistered false and leaves RegistrationLevel at its
                            // default.
                            Target.IsRegisteredModel.IsRegistered = !string.IsNullOrWhiteSpace(registeredKey);
                            // A non-blank key without the "TRLVL" prefix gets level 1. A key with
                            // the prefix takes its level from the digits that follow.
                            if (!string.IsNullOrWhiteSpace(registeredKey) && !registeredKey.StartsWith("TRLVL"))
                            {
                                Target.IsRegisteredModel.RegistrationLevel = 1;
                            }
                            else if (!string.IsNullOrWhiteSpace(registeredKey))
                            {
                                try
                                {
                                    // Reads the five characters starting at index 6, so index 5
                                    // right after the prefix is skipped. For example, if those
                                    // characters are "00030", the level is 30. A key shorter than
                                    // 11 characters, or non-numeric text there, throws. The
                                    // exception is logged and the level keeps its default.
                                    int num = Convert.ToInt32(registeredKey.Substring(6, 5));
                                    Target.IsRegisteredModel.RegistrationLevel = num;
                                }
                                catch (Exception exception7)
                                {
                                    Logger.Write(string.Concat("Exception model IsRegisteredModel == null ", modelType.ToString(), " Exception message: ", exception7.Message), false);
                                }
                            }
                        }
                        try
                        {
                            // Runs after the registration state is settled, so InnerTask sees the
                            // final Target.IsRegisteredModel. Its exceptions are logged so that
                            // the callback and the return still happen.
                            await this.InnerTask(modelType);
                        }
                        catch (Exception exception8)
                        {
                            Logger.Write(string.Concat("Exception model InnerTask ", modelType.ToString(), " Exception message: ", exception8.Message), false);
                        }
                        callback(callbackMessage3);
                        return (Target.IsRegisteredModel == null ? false : Target.IsRegisteredModel.IsRegistered);
                    }
                // Target's Request is called first for IsFirstRun with the same callback. The
                // callback below runs only when the fetched model reports Success, so a failed
                // fetch produces no callback from this case.
                case ModelType.IsFirstRun:
                    {
                        base.Request(ModelType.IsFirstRun, callback);
                        Task<string> response = null;
                        CallbackMessage callbackMessage4 = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.IsFirstRun = JsonConvert.DeserializeObject<IsFirstRunModel>(response.Result);
                            }
                        }
                        catch (Exception exception9)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception9.Message), false);
                        }
                        if (Target.IsFirstRun != null && Target.IsFirstRun.Success)
                        {
                            callback(callbackMessage4);
                        }
                        // Target.IsFirstRun keeps its previous value when the fetch fails. The
                        // return can therefore reflect an earlier successful result.
                        return (Target.IsFirstRun != null ? Target.IsFirstRun.Success : false);
                    }
                // The callback message carries the UserDetails object but never sets JsonSuccess.
                // The callback is called only when the model's Success flag is true.
                case ModelType.UserDetails:
                    {
                        Task<string> response = null;
                        CallbackMessageUserDetails callbackMessageUserDetail = new CallbackMessageUserDetails()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.UserDetails = JsonConvert.DeserializeObject<UserDetails>(response.Result);
                                if (Target.UserDetails != null)
                                {
                                    callbackMessageUserDetail.UserDetailsMessage = Target.UserDetails;
                                }
                            }
                        }
                        catch (Exception exception10)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception10.Message), false);
                        }
                        if (Target.UserDetails != null && Target.UserDetails.Success)
                        {
                            callback(callbackMessageUserDetail);
                        }
                        return (Target.UserDetails != null ? Target.UserDetails.Success : false);
                    }
                // Behaves like the Reviver case in Request, with the same fetch, file write, file
                // fallback and empty default. It breaks to the shared return false, so callers
                // must read Target.ReviverConfiguration or the callback's JsonSuccess to learn the
                // outcome.
                case ModelType.Reviver:
                    {
                        Task<string> response = null;
                        CallbackMessage callbackMessage5 = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                Target.ReviverConfiguration = JsonConvert.DeserializeObject<ReviverConfiguration>(response.Result);
                                if (Target.ReviverConfiguration != null)
                                {
                                    callbackMessage5.JsonSuccess = true;
                                    this.WriteConfigFile();
                                }
                            }
                            else
                            {
                                Target.ReviverConfiguration = Target.ReadReviverConfigFile();
                            }
                        }
                        catch (Exception exception11)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception11.Message), false);
                        }
                        if (Target.ReviverConfiguration == null)
                        {
                            Target.ReviverConfiguration = Target.ReadReviverConfigFile();
                        }
                        if (Target.ReviverConfiguration == null)
                        {
                            Target.ReviverConfiguration = new ReviverConfiguration()
                            {
                                SoftReset = string.Empty,
                                Mark = string.Empty,
                                Key = string.Empty,
                                IpAddress = string.Empty,
                                Duration = string.Empty,
                                ExpirationDate = string.Empty,
                                CountryCode = string.Empty,
                                Canceled = string.Empty,
                                Batch = string.Empty,
                                ActivationDate = string.Empty
                            };
                        }
                        callback(callbackMessage5);
                        break;
                    }
                case ModelType.KeyDetails:
                    {
                        CallbackMessage callbackMessage6 = new CallbackMessage()
                        {
                            ModelType = modelType
                        };
                        try
                        {
                            Task<string> response = null;
                            await RetryOnFault(() => response = this.adaptee.SpecificRequest(this.CreateUrlStringRequest(modelType)), 3);
                            if (response != null)
                            {
                                // Deserializes a JSON array into a list of KeyDetailsModel. An
                                // empty array still counts as success, because only null clears
                                // the flag.
                                Target.KeyDetailsProperty = JsonConvert.DeserializeObject<List<KeyDetailsModel>>(response.Result);
                                if (Target.KeyDetailsProperty != null)
                                {
                                    callbackMessage6.JsonSuccess = true;
                                }
                            }
                        }
                        catch (Exception exception12)
                        {
                            Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception12.Message), false);
                        }
                        callback(callbackMessage6);
                        break;
                    }
            }
            // Reached by Reviver, KeyDetails and every model type without a case. No callback is
            // made for the unhandled types.
            return false;
        }

        /// <summary>
        /// Posts the activation parameters as license JSON and returns the server's Success flag.
        /// An offline client receives a failure callback without any request being sent.
        /// </summary>
        public override async Task<bool> RequestActivate(LicenseActivationUserParams licenseActivationUserParams, Action<CallbackMessageActivation> action)
        {
            // The base task is not awaited, so its work runs alongside the checks below.
            base.RequestActivate(licenseActivationUserParams, action);
            if (!this.IsOnline)
            {
                action(new CallbackMessageActivation()
                {
                    JsonSuccess = false
                });
                return false;
            }
            ModelType modelType = ModelType.ActivateLicense;
            string str = Target.ApiStringFormat(modelType);
            Task<string> response = null;
            CallbackMessageActivation callbackMessageActivation = new CallbackMessageActivation();
            try
            {
                // Uses ApiStringFormat rather than CreateUrlStringRequest. The request body is
                // rebuilt by CreateLicenseJson on every retry attempt.
                await RetryOnFault(() => response = this.adaptee.ActivateRequest(str, Target.CreateLicenseJson()), 3);
                if (response != null)
                {
                    Target.KeyActivateStatusModel = JsonConvert.DeserializeObject<ActivationStatusModel>(response.Result);
                    if (Target.KeyActivateStatusModel != null)
                    {
                        callbackMessageActivation.KeyActivateModel = Target.KeyActivateStatusModel;
                        callbackMessageActivation.JsonSuccess = true;
                        // Assumes Target.IsRegisteredModel is already set. A successful activation
                        // immediately marks the client as registered in that shared model.
                        Target.IsRegisteredModel.IsRegistered = Target.KeyActivateStatusModel.Success;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception.Message), false);
            }
            // This InnerTask call is outside the try block, so its exceptions fault the returned
            // task instead of being logged. In that case the action below is not called.
            await this.InnerTask(modelType);
            action(callbackMessageActivation);
            // Returns true only when the JSON parsed to a model and that model reports Success. A
            // parse failure and a reply of Success false both give false.
            return (!callbackMessageActivation.JsonSuccess || Target.KeyActivateStatusModel == null ? false : Target.KeyActivateStatusModel.Success);
        }

        /// <summary>
        /// Posts install statistics and returns the raw response body. The callback always runs,
        /// with a message whose ModelType is not set.
        /// </summary>
        public override async Task<string> RequestInstallStats(InstallStatsModel model, Action<CallbackMessage> callback)
        {
            ModelType modelType = ModelType.InstallStats;
            string str = Target.ApiStringFormat(modelType);
            Task<string> response = null;
            CallbackMessage callbackMessage = new CallbackMessage();
            try
            {
                // If every attempt fails, response still holds the last faulted task. This is why
                // the status check below is needed before reading Result.
                await RetryOnFault(() => response = this.adaptee.InstallStatsPost(str, model), 3);
            }
            catch (Exception exception)
            {
                Logger.Write(string.Concat("Exception model ", modelType.ToString(), " Exception message: ", exception.Message), false);
            }
            callback(callbackMessage);
            // Reading Result on a faulted task would throw. Checking for RanToCompletion makes any
            // failure return an empty string instead.
            if (response != null && response.Status == TaskStatus.RanToCompletion)
            {
                return response.Result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns true only when the key is well formed, the client is online, and the server
        /// reports the status KeyFree. The callback carries the parsed KeyStatusEx when one
        /// arrives.
        /// </summary>
        public override async Task<bool> RequestLicenseStatus(LicenseActivationUserParams licenseActivationUserParams, Action<CallbackLicenseStatus> callback)
        {
            base.RequestLicenseStatus(licenseActivationUserParams, callback);
            CallbackLicenseStatus callbackLicenseStatus = new CallbackLicenseStatus();
            // A key that fails CheckKeyFormat is never sent. The callback receives a new, unfilled
            // message.
            if (!this.CheckKeyFormat(licenseActivationUserParams.License))
            {
                callback(callbackLicenseStatus);
                // This message was never filled in. The return therefore depends entirely on the
                // defaults that CallbackLicenseStatus sets for JsonSuccess and KeyStatusExMessage.
                return (!callbackLicenseStatus.JsonSuccess ? false : callbackLicenseStatus.KeyStatusExMessage.Status == KeyStatusEnumEx.KeyBadFormat);
            }
            if (!this.IsOnline)
            {
                callback(new CallbackLicenseStatus()
                {
                    JsonSuccess = false
                });
                return false;
            }
            // Uses the LicenseStatusPre request string. The LicenseStatusPre case of Request does
            // nothing, so this is the only place that model is fetched.
            string str = this.CreateUrlStringRequest(ModelType.LicenseStatusPre);
            Task<string> response = null;
            try
            {
                await RetryOnFault(() => response = this.adaptee.SpecificRequest(str), 3);
                if (response != null)
                {
                    Target.KeyStatus = JsonConvert.DeserializeObject<KeyStatusEx>(response.Result);
                    callbackLicenseStatus.KeyStatusExMessage = Target.KeyStatus;
                    callbackLicenseStatus.JsonSuccess = true;
                }
            }
            catch (Exception exception)
            {
                Logger.Write(string.Concat("Exception RequestLicenseStatus ", ModelType.LicenseStatusPre.ToString(), " Exception message: ", exception.Message), false);
            }
            callback(callbackLicenseStatus);
            // Any status other than KeyFree returns false, even when the JSON parsed successfully.
            return (!callbackLicenseStatus.JsonSuccess ? false : callbackLicenseStatus.KeyStatusExMessage.Status == KeyStatusEnumEx.KeyFree);
        }

        /// <summary>
        /// Awaits the task produced by function up to maxTries times and returns its result from
        /// the first attempt that completes without throwing. Each failure is logged, and the last
        /// one is rethrown to the caller.
        /// </summary>
        public static async Task<T> RetryOnFault<T>(Func<Task<T>> function, int maxTries)
        {
            // When maxTries is zero or negative the loop body never runs, function is never
            // called, and default(T) is returned.
            for (int i = 0; i < maxTries; i++)
            {
                try
                {
                    // ConfigureAwait(false) only affects this await inside RetryOnFault. The
                    // caller's own await still resumes on the caller's captured context.
                    return await function().ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    Logger.Write("Exception RetryOnFault " + exception.Message, false);
                    // For example, with maxTries 3 the first two failures each wait 200 ms and try
                    // again, and the third failure is rethrown.
                    if (i == maxTries - 1)
                    {
                        throw exception;
                    }
                    // A fixed pause between attempts, with no backoff. Three failing attempts
                    // spend 400 ms in delays in total.
                    await Task.Delay(200);
                }
            }
            // Reached only when maxTries is not positive, because every pass through the loop
            // either returns or, on its last failure, throws.
            return default(T);
        }
    }
}
