/*
 * Fetches a value for a symbol over HTTP and returns it as a string, or an empty string when the
 * reply is rejected. Each method builds a url from the symbol and looked-up strings, sends it
 * through SendPublicAsync or SendPrivateAsync, and stores the url plus reply in the shared
 * BaseUrl. Both apply the same three rejection checks before extracting a result.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace App.Trading
{
    partial class OrderGateway
    {
        private static async Task<string> GetLastPriceAsync(string symbol)
        {
            var url = "";
            // An empty symbol sends an empty url instead of one built around an empty symbol.
            if (symbol == "")
            {
                url = "";
            }
            else
            {
                url = Resources2.ResourceStrings.RYVJr5LpfR(7694) + symbol + Resources2.ResourceStrings.RYVJr5LpfR(7274);
            }
            string path = Resources2.ResourceStrings.RYVJr5LpfR(7724);

            string message = await SendPublicAsync(url, path);

            // BaseUrl is overwritten on every call, so it keeps only the latest url and reply.
            BaseUrl = url + Resources2.ResourceStrings.RYVJr5LpfR(532) + message;

            // Replies under five characters are rejected first, which keeps Substring(0, 5) below
            // in range.
            if (message.Length < 5)
            {
                return "";
            }
            if (message.Substring(0, 5) == Resources2.ResourceStrings.RYVJr5LpfR(7206))
            {
                return "";
            }
            if (message.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398)))
            {
                return "";
            }
            // Example: a reply of "42.5" in double quotes returns 42.5 with the quotes stripped.
            return message.Trim('"');
        }

        private static async Task<string> GetFundingRateAsync(string symbol)
        {
            var result = "";
            var url = Resources2.ResourceStrings.RYVJr5LpfR(7016) + symbol + Resources2.ResourceStrings.RYVJr5LpfR(7274);
            var path = Resources2.ResourceStrings.RYVJr5LpfR(7782) + symbol;

            string message = await SendPrivateAsync(url, path);

            BaseUrl = url + Resources2.ResourceStrings.RYVJr5LpfR(532) + message;

            if (message.Length < 5)
            {
                result = "";
            }
            else if (message.Substring(0, 5) == Resources2.ResourceStrings.RYVJr5LpfR(7206))
            {
                result = "";
            }
            else if (message.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398)))
            {
                result = "";
            }
            else
            {
                // Malformed JSON throws and the catch returns an empty string, so callers never
                // see a parse exception.
                try
                {
                    OrderResult response = JsonConvert.DeserializeObject<OrderResult>(message);
                    result = response.OrderId;
                }
                catch
                {
                    result = "";
                }
            }
            return result;
        }
    }
}
