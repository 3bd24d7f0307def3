/*
 * Two static async methods fetch a page through SendPublicAsync with an empty query, store the
 * query and raw reply in the shared BaseUrl, then screen the reply before parsing it as JSON. The
 * balance call turns two amounts into text, and the referrer call returns one setting. On any
 * rejection the first returns BaseUrl and the second returns null.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace App.Trading
{
    internal partial class OrderGateway
    {
        public static async Task<string> GetBalanceTextAsync()
        {
            string query = "";
            string pageName = Resources2.ResourceStrings.RYVJr5LpfR(8110);
            string responseJson = await SendPublicAsync(query, pageName);

            // BaseUrl is overwritten on every call, so it holds the latest reply, and the failure
            // paths return it as the result.
            BaseUrl = string.Concat(query, Resources2.ResourceStrings.RYVJr5LpfR(532), responseJson);

            // Replies shorter than five characters are rejected here, which also keeps
            // Substring(0, 5) below from throwing.
            if (responseJson.Length < 5)
            {
                return (string)BaseUrl;
            }

            if (responseJson.Substring(0, 5) == Resources2.ResourceStrings.RYVJr5LpfR(7206))
            {
                return (string)BaseUrl;
            }

            // The reply is lowercased before the search, so the match ignores case.
            if (responseJson.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398)))
            {
                return (string)BaseUrl;
            }

            try
            {
                PageReport report = JsonConvert.DeserializeObject<PageReport>(responseJson);
                if (report == null)
                {
                    return (string)BaseUrl;
                }

                // Raw amounts are divided by 100,000,000 and rounded to eight places, so 150000000
                // becomes 1.5.
                double amount = Math.Round(report.Funds / 1e+08, 8);
                string fundsText = amount.ToString();
                string separator = Resources2.ResourceStrings.RYVJr5LpfR(8178);
                amount = Math.Round(report.MarginBalance / 1e+08, 8);
                return string.Concat(fundsText, separator, amount.ToString(), Resources2.ResourceStrings.RYVJr5LpfR(8186));
            }
            catch
            {
                return (string)BaseUrl;
            }
        }

        public static async Task<int?> GetReferrerAccountAsync()
        {
            string query = "";
            string pageName = Resources2.ResourceStrings.RYVJr5LpfR(8192);
            string responseJson = await SendPublicAsync(query, pageName);

            BaseUrl = string.Concat(query, Resources2.ResourceStrings.RYVJr5LpfR(532), responseJson);

            // These are the same three checks as the balance call, but each rejection yields null.
            if (responseJson.Length < 5)
            {
                return null;
            }

            if (responseJson.Substring(0, 5) == Resources2.ResourceStrings.RYVJr5LpfR(7206))
            {
                return null;
            }

            if (responseJson.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398)))
            {
                return null;
            }

            try
            {
                ConfigOptions settings = JsonConvert.DeserializeObject<ConfigOptions>(responseJson);
                if (settings == null)
                {
                    return null;
                }
                return settings.ReferrerAccount;
            }
            catch
            {
                // Malformed JSON also yields null, so callers cannot tell a parse error from a
                // rejected reply.
                return null;
            }
        }
    }
}
