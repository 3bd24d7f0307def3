/*
 * Two static async helpers each post a request through PostJsonAsync, update the shared static
 * BaseUrl, then screen the reply text before parsing it with Json.NET. One returns a page
 * timestamp as a string. The other returns a list of candles. Short replies, replies whose first
 * five characters match a fixed resource string, and parse failures give an empty string or null
 * rather than an exception.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace App.Trading
{
    partial class OrderGateway{
        static async Task<string> FetchContentAsync()
        {
            string baseUrl = "";
            string path = Resources2.ResourceStrings.RYVJr5LpfR(7836);
            var response = await PostJsonAsync(baseUrl, path);
            string body = response;
            BaseUrl = Sparrow.OJOluKQZ5(baseUrl, Resources2.ResourceStrings.RYVJr5LpfR(532), body, Sparrow.Instance);

            // Bodies under five characters are rejected first so Substring(0, 5) below cannot
            // throw; a two-character body "{}" returns "".
            if (body.Length < 5)
            {
                return "";
            }
            if (Rivet.OJOluKQZ5(body.Substring(0, 5), Resources2.ResourceStrings.RYVJr5LpfR(7206), Rivet.Default))
            {
                return "";
            }

            string result;
            try
            {
                var info = JsonConvert.DeserializeObject<PageInfo>(body);
                // If the body deserializes to null, this member access throws and the catch turns
                // it into "".
                result = info.Timestamp.ToString();
            }
            catch
            {
                result = "";
            }
            return result;
        }

        static async Task<List<Candle>> GetCandlesAsync(string symbol, string tf, int count)
        {
            string url = "";
            // The query alternates resource pieces with the timeframe, symbol and count, in that
            // order.
            string query = string.Concat(new string[]
            {
                Resources2.ResourceStrings.RYVJr5LpfR(7856), tf,
                Resources2.ResourceStrings.RYVJr5LpfR(7922), symbol,
                Resources2.ResourceStrings.RYVJr5LpfR(7942), count.ToString(),
                Resources2.ResourceStrings.RYVJr5LpfR(7960)
            });
            var response = await PostJsonAsync(url, query);

            var body = response;
            BaseUrl = string.Concat((string)exchangeBaseUrl, query);

            if (body.Length < 5)
            {
                return null;
            }
            if (body.Substring(0, 5) == Resources2.ResourceStrings.RYVJr5LpfR(7206))
            {
                return null;
            }
            // The body is lower-cased before the search, so mixed-case forms of a lower-case
            // marker also reject the reply.
            if (body.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398)))
            {
                return null;
            }

            List<Candle> records = new List<Candle>();
            try
            {
                records = JsonConvert.DeserializeObject<List<Candle>>(body);
                // An empty array gives null, so callers cannot tell "no candles" from a failed
                // request.
                if (records == null || records.Count <= 0)
                {
                    return null;
                }
                return records;
            }
            catch
            {
                return null;
            }
        }
    }
}
