/*
 * Nested data types on Form1 that carry a quote feed message and order and position records.
 * Newtonsoft.Json fills QuoteFull and Position2 from JSON, and JsonProperty attributes map
 * camelCase keys to PascalCase properties.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Envelope of a feed message, with the table name, the action and the array of quote rows.
        /// </summary>
        public class QuoteFull
        {
            public string table { get; set; }
            public string action { get; set; }
            public Quote[] data { get; set; }
        }

        public class Quote
        {
            [JsonProperty("symbol")]
            public string Symbol { get; set; }

            /// <summary>
            /// Prices stay strings as received, so a caller must parse them before doing
            /// arithmetic.
            /// </summary>
            [JsonProperty("bidPrice")]
            public string BidPrice { get; set; }

            [JsonProperty("askPrice")]
            public string AskPrice { get; set; }
        }

        public class Orders
        {
            public string ID { get; set; }
            public string Contract { get; set; }
            public string Side { get; set; }
            public int Volume { get; set; }
            public double OpenPrice { get; set; }
        }

        public class Postion
        {
            public string Contract { get; set; }
            public string Side { get; set; }
            public int Volume { get; set; }
            public double OpenPrice { get; set; }
        }

        public partial class Position2
        {
            [JsonProperty("symbol")]
            public string Symbol { get; set; }

            /// <summary>
            /// Nullable, so a JSON null value or an absent key leaves this null instead of failing
            /// deserialization.
            /// </summary>
            [JsonProperty("unrealisedPnl")]
            public double? UnrealPNL { get; set; }

            [JsonProperty("avgEntryPrice")]
            public double? Price { get; set; }
        }
    }
}
