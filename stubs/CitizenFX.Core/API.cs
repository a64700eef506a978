// Stand-in for FXServer's natives (CitizenFX.Core.Native.API): only those the resource calls.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace CitizenFX.Core.Native
{
    public static class API
    {
        static int lastToken;

        public static string GetCurrentResourceName()
        {
            return Path.GetFileName(Path.GetFullPath(Host.ResourcePath).TrimEnd(Path.DirectorySeparatorChar));
        }

        public static void CancelEvent()
        {
            Host.Canceled = true;
        }

        public static string LoadResourceFile(string resourceName, string fileName)
        {
            string path = Path.Combine(Host.ResourcePath, fileName);
            // Unlike FXServer, which reads files of any started resource by name, this returns
            // null for every other resource name, as it does for a missing file.
            return resourceName == GetCurrentResourceName() && File.Exists(path) ? File.ReadAllText(path) : null;
        }

        //An entry of fxmanifest.lua, such as version '1.0'
        public static string GetResourceMetadata(string resourceName, string metadataKey, int index)
        {
            string manifest = LoadResourceFile(resourceName, "fxmanifest.lua") ?? "";
            MatchCollection matches = Regex.Matches(manifest, @"^\s*" + Regex.Escape(metadataKey) + @"\s+['""]([^'""]*)['""]", RegexOptions.Multiline);
            return index < matches.Count ? matches[index].Groups[1].Value : null;
        }

        //Answers later through __cfx_internal:httpResponse; no network here, so only the licence server stand-in answers
        public static int PerformHttpRequestInternal(string requestData, int requestDataLength)
        {
            int token = ++lastToken;
            Uri url = new Uri((string)JObject.Parse(requestData)["url"]);
            string body = url.Host == LicenceServer.Address ? LicenceServer.Answer() : null;
            int status = body == null ? 0 : 200;
            Host.Post(() => Host.Dispatch("__cfx_internal:httpResponse", null, new object[] { token, status, body, new Dictionary<string, string>() }));
            return token;
        }
    }
}
