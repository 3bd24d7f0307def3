/*
 * Fetches orders with a public request, stores the raw reply in BaseUrl, and returns only entries
 * with one of two statuses, a remaining quantity and a price, optionally limited to one symbol.
 * OrderCount records the outcome: -1 when no list is produced, 0 for one specific reply, and
 * otherwise the filtered count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Forms;
using Resources2;

namespace App.Trading
{
    internal partial class OrderGateway
    {
        public static async System.Threading.Tasks.Task<List<OrderResult>> GetOrderBooks(string symbol)
        {
            string requestPath = "";
            // An empty symbol selects a fixed path; otherwise the symbol is placed between two
            // fixed pieces.
            if (symbol == "")
                requestPath = ResourceStrings.RYVJr5LpfR(7330);
            else
                requestPath = string.Concat(ResourceStrings.RYVJr5LpfR(7408), symbol, ResourceStrings.RYVJr5LpfR(7454));
            string baseUrl = "";

            // baseUrl is the empty body of this signed GET; the path goes second.
            string response = await SendPublicAsync(baseUrl, requestPath);
            BaseUrl = string.Concat(baseUrl, ResourceStrings.RYVJr5LpfR(532), response);
            // OrderCount stays -1 if a check below returns null or parsing throws.
            OrderCount = -1;

            if (response == ResourceStrings.RYVJr5LpfR(7504)) {
                OrderCount = 0;
                return null;
            }
            // This check also keeps the five-character Substring below from throwing.
            if (response.Length < 5) return null;
            if (response.Substring(0, 5) == ResourceStrings.RYVJr5LpfR(7206)) return null;
            if (response.ToLower().Contains(ResourceStrings.RYVJr5LpfR(398))) return null;

            List<OrderResult> orderList = new List<OrderResult>();
            try
            {
                List<OrderResult> result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OrderResult>>(response);
                if (result != null && result.Count > 0) {
                    for (int pageIndex = 0; pageIndex < result.Count; pageIndex++) {
                        // Both nullable fields must have values, and an empty symbol lets every
                        // symbol pass.
                        if ((result[pageIndex].OrderStatus == ResourceStrings.RYVJr5LpfR(7512)
                                || result[pageIndex].OrderStatus == ResourceStrings.RYVJr5LpfR(7522))
                            && result[pageIndex].LeavesQty.HasValue
                            && result[pageIndex].Price.HasValue
                            && (symbol == ""
                                || (symbol != "" && result[pageIndex].Symbol == symbol))) {
                            orderList.Add(result[pageIndex]);
                        }
                    }
                }
                OrderCount = orderList.Count;
                result = null;
            }
            catch { return null; }
            return orderList;
        }
    }
}
