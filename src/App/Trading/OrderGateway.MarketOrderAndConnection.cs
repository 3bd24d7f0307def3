/*
 * Places market orders and loads per-symbol trading rules through signed and unsigned JSON posts.
 * CheckConnectionAsync fills LotSizes and TickSizes, and SubmitOrderAsync later reads LotSizes to
 * size each order. Both methods save the raw response in BaseUrl and turn a short, flagged or
 * unparsable reply into null or false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace App.Trading
{

    internal partial class OrderGateway
    {
        static async Task<OrderResult> SubmitOrderAsync(string symbol, string side, double quantity)
        {
            // Rounds the quantity down to a whole number of lots, so with a lot size of 2 a
            // quantity of 7 becomes 7 - 1 = 6.
            var roundedQuantity = quantity - quantity % LotSizes[symbol];

            // The comma is replaced with a dot so the quantity keeps a dot as its decimal
            // separator whatever the current culture writes.
            var query = string.Concat(new string[]
            {
                Resources2.ResourceStrings.RYVJr5LpfR(7016), symbol,
                Resources2.ResourceStrings.RYVJr5LpfR(7042), side,
                Resources2.ResourceStrings.RYVJr5LpfR(7070), roundedQuantity.ToString().Replace(',', '.'),
                Resources2.ResourceStrings.RYVJr5LpfR(7592)
            });
            var path = Resources2.ResourceStrings.RYVJr5LpfR(7176);

            var response = await PostSignedJsonAsync(query, path);
            // BaseUrl keeps the sent query joined to the reply.
            BaseUrl = query + Resources2.ResourceStrings.RYVJr5LpfR(532) + response;

            // Replies under five characters are rejected before Substring(0, 5) runs, since
            // Substring would throw on them.
            if (response.Length < 5) { return null; }

            if (response.Substring(0, 5) == Resources2.ResourceStrings.RYVJr5LpfR(7206))
            {
                BaseUrl = Resources2.ResourceStrings.RYVJr5LpfR(7220);
                return null;
            }

            if (response.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398))) { return null; }

            try
            {
                var retMsg = JsonConvert.DeserializeObject<OrderResult>(response);

                return retMsg;
            }
            catch
            {
                return null;
            }
        }

        public static async Task<bool> CheckConnectionAsync()
        {
            var baseUrl = "";
            var path = Resources2.ResourceStrings.RYVJr5LpfR(7640);

            var responseBody = await PostJsonAsync(baseUrl, path);
            BaseUrl = baseUrl + Resources2.ResourceStrings.RYVJr5LpfR(532) + responseBody;

            if (responseBody.Length < 5) { return false; }

            if (responseBody.Substring(0, 5) == Resources2.ResourceStrings.RYVJr5LpfR(7206)) { return false; }

            if (responseBody.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398))) { return false; }

            List<SymbolInfo> symbolInfos;
            try
            {
                symbolInfos = JsonConvert.DeserializeObject<List<SymbolInfo>>(responseBody);
            }
            catch
            {
                return false;
            }

            // A null or empty list returns false before the tables are cleared, so the earlier lot
            // and tick sizes stay loaded.
            if (symbolInfos == null || symbolInfos.Count <= 0) { return false; }

            if (LotSizes != null) { LotSizes.Clear(); }
            if (TickSizes != null) { TickSizes.Clear(); }

            for (var index = 0; index < symbolInfos.Count; index++)
            {
                LotSizes.Add(symbolInfos[index].Symbol, symbolInfos[index].LotSize);
                TickSizes.Add(symbolInfos[index].Symbol, symbolInfos[index].TickSize);
            }

            return true;
        }

    }
}
