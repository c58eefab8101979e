/*
 * Invokes named remote functions over HTTP POST and hands the raw response text to callback, with
 * failures sent to fallback. The two methods differ only in the base address that name is appended
 * to. Both send data as the request's Params with a 10-second timeout.
 */
using System;
using System.Collections.Generic;
using Proyecto26;
namespace APIs
{
    public static class FunctionsAPI
    {
        private const string FunctionsURL = "https://app-functions.example/";
        private const string tokenURL = "https://token-functions.example/";
        /// <summary>
        /// name is appended directly to the base address, for example signInWithKey.
        /// </summary>
        public static void CallFunction(string name, Dictionary<string, string> data, Action<string> callback, Action<Exception> fallback)
        {
            RequestHelper options = new RequestHelper
            {
                Uri = $"{FunctionsURL}{name}",
                Method = "POST",
                Timeout = 10,
                Params = data
            };

            RestClient.Request(options)
                  .Then(response =>
                  {
                      callback(response.Text);
                  })
                  .Catch(fallback);
        }

        /// <summary>
        /// TokenManager.GetAgToken calls this one; apart from the base address it matches
        /// CallFunction.
        /// </summary>
        public static void CallFunctionAgServer(string name, Dictionary<string, string> data, Action<string> callback, Action<Exception> fallback)
        {
            RequestHelper options = new RequestHelper
            {
                Uri = $"{tokenURL}{name}",
                Method = "POST",
                Timeout = 10,
                Params = data
            };

            RestClient.Request(options)
                  .Then(response =>
                  {
                      callback(response.Text);
                  })
                  .Catch(fallback);
        }

    }
}
