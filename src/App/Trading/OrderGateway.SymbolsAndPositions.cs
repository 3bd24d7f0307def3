/*
 * Reads the exchange's symbol list and the account's positions over HTTP and turns the JSON
 * replies into model lists. Each method sends its request and stores resource string 532 plus the
 * reply in the shared BaseUrl. It then screens the reply before parsing: a reply shorter than five
 * characters, one starting with a set five-character marker, or one containing a set marker gives
 * null. GetPositionsAsync also leaves a status in the shared PositionCount. The nested state
 * classes keep each request's inputs, progress and intermediate values between its awaits.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace App.Trading
{
    internal partial class OrderGateway
    {
        /// <summary>
        /// The same request and reply checks as CheckConnectionAsync; null on any failure.
        /// </summary>
        static async Task<List<SymbolInfo2>> ListSymbolsAsync()
        {
            var baseUrl = "";
            var path = Resources2.ResourceStrings.RYVJr5LpfR(7640);

            var responseBody = await PostJsonAsync(baseUrl, path);
            // BaseUrl takes the reply before any check, so it holds the text even when the method
            // returns null.
            BaseUrl = baseUrl + Resources2.ResourceStrings.RYVJr5LpfR(532) + responseBody;

            // The length test must come first, because Substring(0, 5) would throw on a reply of
            // fewer than five characters.
            if (responseBody.Length < 5) { return null; }

            if (responseBody.Substring(0, 5) == Resources2.ResourceStrings.RYVJr5LpfR(7206)) { return null; }

            // The reply is lower-cased before the search, so the reply's own case does not matter.
            if (responseBody.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398))) { return null; }

            try
            {
                // A reply that fails to parse gives null instead of throwing.
                return JsonConvert.DeserializeObject<List<SymbolInfo2>>(responseBody);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The account's open positions: the entries with a non-zero quantity (and the given
        /// symbol, when one is given). PositionCount is -1 on any failure, else the count kept.
        /// </summary>
        private static async Task<List<OrderItem>> GetPositionsAsync(string symbol)
        {
            string baseUrl = "";
            string response = await SendPublicAsync(baseUrl, "/position");
            BaseUrl = string.Concat(baseUrl, Resources2.ResourceStrings.RYVJr5LpfR(532), response);
            // Set to -1 before the checks, so every null return below, except the exact-match
            // case, leaves -1.
            PositionCount = -1;

            // This exact reply means no positions: PositionCount becomes 0 and the result is null,
            // not an empty list.
            if (response == Resources2.ResourceStrings.RYVJr5LpfR(7504))
            {
                PositionCount = 0;
                return null;
            }
            if (response.Length < 5) return null;
            if (response.Substring(0, 5) == Resources2.ResourceStrings.RYVJr5LpfR(7206)) return null;
            if (response.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398))) return null;

            List<OrderItem> positions = new List<OrderItem>();
            try
            {
                List<OrderItem> result = JsonConvert.DeserializeObject<List<OrderItem>>(response);
                // The result != null test covers a reply of JSON null: the loop is skipped, and an
                // empty list comes back with PositionCount 0.
                for (int index = 0; result != null && index < result.Count; index++)
                {
                    // An empty symbol keeps every symbol. With symbol A, entries A 100, B 20 and A
                    // 0 keep only A 100. A null symbol keeps only the entries whose Symbol is
                    // null.
                    if (result[index].CurrentQty != 0d && (symbol == "" || result[index].Symbol == symbol))
                        positions.Add(result[index]);
                }
                // Set only after the loop finishes, so a failure partway through leaves -1.
                PositionCount = positions.Count;
            }
            catch { return null; }
            return positions;
        }

        private sealed partial class JsonPostStateMachine
        {
            public int State;
            public AsyncTaskMethodBuilder<string> Builder;
            public string json;
            public string url;
            private string responseText;
            private string nonce;
            private string signedText;
            private byte[] signatureBytes;
            private string signature;
            private byte[] jsonBytes;
            private ByteArrayContent content;
            private HttpClient client;
            private HttpResponseMessage response;
            private HttpResponseMessage nextResponse;
            private byte[] bodyBytes;
            private byte[] readBytes;
            private System.Exception error;
            private TaskAwaiter<HttpResponseMessage> responseAwaiter;
            private TaskAwaiter<byte[]> bytesAwaiter;
        }

        private sealed partial class PlaceOrderStateMachine
        {
            public int State;
            public AsyncTaskMethodBuilder<OrderResult> Builder;
            public string symbol;
            public string side;
            public double quantity;
            public double price;
            private double RoundedQuantity;
            private double RoundedPrice;
            private string RequestBody;
            private string RequestPath;
            private string RawResponse;
            private string ResponseText;
            private OrderResult DeserializedOrder;
            private TaskAwaiter<string> PendingAwaiter;
            /// <summary>
            /// Static: one slot shared by every call, not one per call.
            /// </summary>
            private static PlaceOrderStateMachine ActiveInstance;
        }

        private sealed partial class GetBalanceState
        {
            public int State;
            public AsyncTaskMethodBuilder<AccountBalance> Builder;
            public string symbol;
            private string body;
            private string path;
            private string rawResponse;
            private string responseText;
            private List<PageRecord> records;
            private List<DataPoint2> bids;
            private int bidIndex;
            private DataPoint2 bid;
            private List<DataPoint2> asks;
            private int askIndex;
            private DataPoint2 ask;
            private AccountBalance book;
            private TaskAwaiter<string> awaiter;
            private static GetBalanceState cachedInstance;
        }
    }
}
