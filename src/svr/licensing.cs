/*
 * Checks a license key against a remote validation service over the CitizenFX HTTP natives and
 * reports version status. Validate runs ValidateLicense, which reads the key from settings.ini,
 * fires a GET request and polls responseDictionary by token. Response, wired to the HTTP response
 * event by the server script, stores the raw reply there and parses it, setting valid and logging
 * the version comparison. Validate's result is the valid field; the returned dictionary is only
 * checked for null.
 */
using CitizenFX.Core.Native;
using Config.Reader;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using CitizenFX.Core;
using System;

namespace TelleRen
{
    public class licensing : BaseScript
    {
        /// <summary>
        /// One-shot guard: only the first ValidateLicense call sends a request, and later calls
        /// return null with errorMsg "redundance".
        /// </summary>
        public bool isValidated = false;
        public string errorMsg = "";
        public string currentVersion = "";

        public class ValidationData
        {
            public string Success { get; set; }

            public string Error { get; set; }

            public string CurrentVersion { get; set; }
        }

        /// <summary>
        /// Replies keyed by request token; ValidateLicense removes its entry once read.
        /// </summary>
        public Dictionary<int, Dictionary<string, dynamic>> responseDictionary = new Dictionary<int, Dictionary<string, dynamic>>();

        iniconfig config = new iniconfig(ResourceName, "settings.ini");

        public bool valid = false;

        public static string ResourceName = API.GetCurrentResourceName();

        public async Task<bool> Validate(int ProductId)
        {
            Dictionary<string, dynamic> x = await ValidateLicense(ProductId);

            // A repeated call skips the failure message and returns whatever valid already holds.
            if (x == null && errorMsg != "redundance")
            {
                Debug.WriteLine($"^3{ResourceName}^0license validation ^1failed: {errorMsg}^0");
                valid = false;
            }

            return valid;
        }

        public void Response(int token, int status, string text, dynamic header)
        {
            try
            {
                Dictionary<string, dynamic> data = new Dictionary<string, dynamic>();
                data["headers"] = header;
                data["status"] = status;
                data["content"] = text;


                // The raw reply is stored before parsing, so the waiting ValidateLicense loop sees
                // it even if parsing below throws.
                responseDictionary[token] = data;
                currentVersion = API.GetResourceMetadata(API.GetCurrentResourceName(), "version", 0);

                ValidationData res = JsonConvert.DeserializeObject<ValidationData>(text);
                // Success is a string, so only the exact text "false" or a missing value counts as
                // failure; any other text, such as "true" or "yes", marks the license valid.
                if (res.Success == "false" || res == null || res.Success == null)
                {
                    Debug.WriteLine($"^3{ResourceName} ^0license validation ^1failed: {res.Error}^0");
                    valid = false;
                }
                else
                {
                    if (res.Success != "false")
                    {
                        Debug.WriteLine($"^3{ResourceName} ^0license validated ^2successfully^0. Thank you.");
                        valid = true;
                        double ServerVersion = 0.0;
                        if (res.CurrentVersion != null)
                            double.TryParse(res.CurrentVersion, out ServerVersion);
                        // Both versions are compared as numbers only when each parses to a
                        // non-zero double; for example, server "1.3" against local "1.2" logs an
                        // update notice and returns.
                        if (ServerVersion != 0.0)
                        {
                            double version = 0.0;
                            double.TryParse(currentVersion, out version);
                            if (version != 0.0)
                            {
                                if (ServerVersion != version)
                                {
                                    if (ServerVersion < version)
                                    {
                                        Debug.WriteLine($"^3{ResourceName} v{currentVersion} ^1is newer than the latest version? That seems hinky.^0");
                                        return;
                                    }
                                    else if (version < ServerVersion)
                                    {
                                        //Server is outdated. Update to latest version.
                                        Debug.WriteLine($"^3{ResourceName} ^1UPDATE AVAILABLE. Update to the latest version FREE at TelleRenScripts.example to get the latest features and updates.^0");
                                        return;
                                    }
                                }
                                else
                                {
                                    //Server is up to date.
                                    Debug.WriteLine($"^3{ResourceName} v{currentVersion} ^2is up to date.^0");
                                    return;
                                }
                            }
                        }

                        // Reached when either version string failed to parse or parsed to zero.
                        // Then only exact string equality counts as up to date, and nothing is
                        // logged when the reply carries no version.
                        if (res.CurrentVersion != null && res.CurrentVersion == currentVersion)
                        {
                            //Server is up to date.
                            Debug.WriteLine($"^3{ResourceName} v{currentVersion} ^2is up to date.^0");
                        }
                        else
                        {
                            //Server is outdated. Update to latest version.
                            if (res.CurrentVersion != null)
                                Debug.WriteLine($"^3{ResourceName} ^1UPDATE AVAILABLE. Update to the latest version FREE at TelleRenScripts.example to get the latest features and updates.^0");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as malformed JSON from the service, marks the license
                // invalid.
                Debug.WriteLine($"^3{ResourceName} ^0license validation ^1failed: Data Response Error (probably a malformed key)^0");
                valid = false;
            }
        }


        private async Task<Dictionary<string, dynamic>> ValidateLicense(int ProductId)
        {
            if (!isValidated)
            {
                isValidated = true;
                try
                {
                    // The key comes from the key1 entry of the licensing section and is trimmed
                    // before going into the query string.
                    string key = config.GetStringValue("licensing", "key1", "xx");
                    var requestData = new
                    {
                        url = "https://api.telleren.example/api/Validate?productId=" + ProductId.ToString() + "&key=" + key.Trim(),
                        type = "GET",
                        data = "",
                        headers = new Dictionary<string, string>
                        {
                            { "Content-Type", "application/json" }
                        }
                    };

                    // With 100 polls of 100 ms each, the wait lasts about ten seconds before
                    // giving up.
                    int timeout = 100;
                    string json = JsonConvert.SerializeObject(requestData);
                    // The native takes the serialized request and its length and returns a token
                    // that identifies the matching response event.
                    int token = API.PerformHttpRequestInternal(json, json.Length);

                    while (!responseDictionary.ContainsKey(token) && timeout > 0)
                    {
                        timeout--;
                        await Delay(100);
                    }

                    if (timeout == 0)
                    {
                        errorMsg = "Timed Out";
                        return null;
                    }

                    Dictionary<string, dynamic> res = responseDictionary[token];
                    // Removing the entry keeps the dictionary from holding replies after they are
                    // consumed.
                    responseDictionary.Remove(token);
                    return res;
                }
                catch (Exception ex)
                {
                    errorMsg = ex.Message;
                    return null;
                }
            }
            else
            {
                errorMsg = "redundance";
                return null;
            }
        }
    }
}
