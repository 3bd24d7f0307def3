/*
 * Posts a JSON string as a UTF-8 body to exchangeBaseUrl plus a path and returns the reply decoded
 * as UTF-8, or a string starting with "ERR_" on failure.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace App.Trading
{
    partial class OrderGateway
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async Task<string> FetchJsonPageAsync(string json, string url)
        {
            string r;
            try
            {
                // This is a process-wide static setting, so it also applies to other connections
                // made later.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                byte[] res;
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                using (ByteArrayContent content = new ByteArrayContent(bytes))
                {
                    content.Headers.Add("Content-Type", "application/json");
                    using (HttpClient httpClient = new HttpClient())
                    {
                        // The path is appended with no separator added, and non-success statuses
                        // do not throw, so error bodies come back as normal text.
                        HttpResponseMessage response = await httpClient.PostAsync(new Uri($"{exchangeBaseUrl}{url}"), content);
                        byte[] result = await response.Content.ReadAsByteArrayAsync();
                        response.Dispose();
                        res = result;
                    }
                }
                r = Encoding.UTF8.GetString(res);
            }
            catch (Exception e)
            {
                // Any failure becomes a returned string rather than an exception, so callers must
                // test for the ERR_ prefix.
                r = $"ERR_{e.Message}";
            }
            return r;
        }
    }
}
