/*
 * Sends an authenticated request to the exchange and returns the reply body as text. A fresh nonce
 * and the request path are joined and signed with the API secret through ComputeHmac, and the hex
 * signature, nonce and API key travel as headers. Any exception is turned into an error string, so
 * callers get a string back either way.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace App.Trading
{
    internal partial class OrderGateway
    {
        /// <summary>
        /// Perform a signed HTTPS request for the given path.
        /// </summary>
        private static async Task<string> SendPublicAsync(string json, string url)
        {
            string response;
            // This setting is process-wide, so it affects every connection in the process, not
            // just this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                // The nonce is taken before signing so that the signed message and the X-Nonce
                // header share one value; for example, url "/orders" with nonce 1001 signs
                // "/api/orders1001".
                string nonce = NextNonce().ToString();
                string message = string.Concat("/api", url, nonce);
                byte[] hash = ComputeHmac(Encoding.UTF8.GetBytes((string)ApiSecret), Encoding.UTF8.GetBytes(message));
                string signature = ToHexString(hash);

                byte[] payloadBytes = null;

                payloadBytes = Encoding.UTF8.GetBytes(json);
                var byteContent = new ByteArrayContent(payloadBytes);
                byteContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                // The same headers are also set on the client below, because a GET never sends
                // this content and only the client headers reach the server.
                byteContent.Headers.Add("X-Nonce", nonce);
                byteContent.Headers.Add("X-Api-Key", (string)ApiKey);
                byteContent.Headers.Add("X-Signature", signature);
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Accept", "application/json");
                    client.DefaultRequestHeaders.Add("X-Nonce", nonce);
                    client.DefaultRequestHeaders.Add("X-Api-Key", (string)ApiKey);
                    client.DefaultRequestHeaders.Add("X-Signature", signature);
                    // The address is exchangeBaseUrl followed by url, while the signature covers
                    // "/api" + url. A JSON body is posted; without one the request is a GET.
                    using (var resp = await (json == "" ? client.GetAsync(new Uri(exchangeBaseUrl + url)) : client.PostAsync(new Uri(exchangeBaseUrl + url), byteContent)))
                    {
                        // The body is read whatever the status code, so an HTTP error reply is
                        // returned like a normal one.
                        byte[] respBytes = await resp.Content.ReadAsByteArrayAsync();
                        response = Encoding.UTF8.GetString(respBytes, 0, respBytes.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is wrapped in error-style text, so callers receive it
                // through the same string path as a reply.
                response = $"{{\"error\":\"{ex.Message}";
            }
            return response;
        }
    }
}
