/*
 * Wraps an exchange's trading API as static async calls that place and cancel orders and read
 * orders, positions, prices, candles, balances and symbols. Several public entry points only cast
 * their object arguments to string and hand off to other methods of the partial class. Static
 * fields hold per-symbol lot and tick sizes, the key, secret and base URL, and the last nonce, so
 * every caller in the process shares them. NextNonce yields strictly increasing values, and
 * ComputeHmac with ToHexString produce a keyed SHA-256 digest as text. OrderItem maps the position
 * fields of a JSON reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
namespace App.Trading
{
    internal partial class OrderGateway
    {
        /// <summary>
        /// Lot size per symbol, as CheckConnectionAsync lists them; shared by every caller because
        /// it is static. A plain Dictionary has no locking, so concurrent writers need outside
        /// coordination.
        /// </summary>
        public static Dictionary<string, double> LotSizes = new Dictionary<string, double>();
        /// <summary>
        /// Tick size per symbol, shared process-wide like LotSizes.
        /// </summary>
        public static Dictionary<string, double> TickSizes = new Dictionary<string, double>();
        /// <summary>
        /// Typed as object and null until something assigns them, so any reader must cast and must
        /// handle null before use.
        /// </summary>
        public static object ApiKey = null;
        public static object ApiSecret = null;
        public static object BaseUrl = null;
        
        /// <summary>
        /// The open orders and positions the last GetOrdersAsync and GetPositionsAsync kept: -1
        /// after a failed or rejected reply.
        /// </summary>
        public static double OrderCount = 0.0;
        public static double PositionCount = 0.0;
        /// <summary>
        /// Not set in the code here, so it stays 0 until assigned.
        /// </summary>
        public static double Leverage;
        /// <summary>
        /// Holds the last value NextNonce returned and is the floor for the next one, so it only
        /// ever grows.
        /// </summary>
        public static long LastNonce = 0;
        /// <summary>
        /// Read once, when the type is first initialized, from the app's config; AppSettings yields
        /// null when the key is absent, and later config changes are not picked up.
        /// </summary>
        private static object exchangeBaseUrl = System.Configuration.ConfigurationManager.AppSettings["ExchangeBaseUrl"];
        /// <summary>
        /// Only read in the code here, through IsStateEmpty and GetStateInstance.
        /// </summary>
        private static object stateHandle;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OrderGateway()
        {
            // Runs before InitializeDependencies, so any setup that call needs from it is already
            // done.
            Resources2.ResourceStrings.osKJNfbPRl();
            InitializeDependencies();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsStateEmpty()
        {
            // Gives true until stateHandle is assigned.
            return stateHandle == null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResetSession()
        {
            Resources2.ResourceStrings.osKJNfbPRl();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeDependencies()
        {
            Bootstrapper.Startup.ElxsP1lzuQRFj();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LookupString(int index)
        {
            // Returns whatever entry the resource class holds at that index, as an object that
            // callers cast themselves.
            return Resources2.ResourceStrings.RYVJr5LpfR(index);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static OrderGateway GetStateInstance()
        {
            // A null handle comes back as null, while a handle of any other type throws
            // InvalidCastException.
            return (OrderGateway)stateHandle;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToHexString(object bytes)
        {
            // Casting to Array only to read Length sizes the builder for two characters per byte,
            // so a buffer of n bytes never needs to regrow.
            StringBuilder builder = new StringBuilder(((Array) bytes).Length * 2);
            // A non-byte[] argument throws InvalidCastException here, before any text is built.
            byte[] data = (byte[]) bytes;
            for (int i = 0; i < data.Length; i++)
            {
                byte value = data[i];
                // Each byte is appended through the format string at resource index 0, so the
                // output text depends wholly on that entry.
                builder.AppendFormat((string) LookupString(0), value);
            }

            return builder.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ComputeHmac(object key, object data)
        {
            // The key is taken as raw bytes; a non-byte[] key throws InvalidCastException before
            // any hash is made.
            HMACSHA256 hmac = new HMACSHA256((byte[]) key);
            try
            {
                // Returns the 32-byte SHA-256 HMAC of the data.
                return hmac.ComputeHash((byte[]) data);
            }
            finally
            {
                if (hmac != null)
                    hmac.Dispose();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static long NextNonce()
        {
            // The epoch is built with an unspecified kind and compared against local time, so the
            // nonce follows the machine's local clock.
            DateTime epoch = new DateTime(1990, 1, 1);
            DateTime now = DateTime.Now;
            // DateTime ticks are 100 ns, so dividing both by 1000 counts in 0.1 ms steps since the
            // epoch; each side is divided before the subtraction.
            long nonce = now.Ticks / 1000L -
                         epoch.Ticks / 1000L;
            // Keeps nonces strictly increasing even if the clock stands still or moves back: with
            // LastNonce 500 and a computed 480 or 500, the result is 501.
            if (nonce <= LastNonce)
                nonce = LastNonce + 1;
            LastNonce = nonce;
            return nonce;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        private static Task<string> PostJsonAsync(object json, object url)
        {
            // Returns FetchPageAsync's task for the url cast to string.
            return FetchPageAsync((string) url);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        [AsyncStateMachine(typeof(OrderGateway.JsonPostStateMachine))]
        private static Task<string> PostSignedJsonAsync(object json, object url)
        {
            OrderGateway.JsonPostStateMachine stateMachine = new OrderGateway.JsonPostStateMachine();
            stateMachine.json = (string) json;
            stateMachine.url = (string) url;
            stateMachine.Builder = AsyncTaskMethodBuilder<string>.Create();
            // -1 marks the state machine as not started; Start then runs its body on the calling
            // thread up to the first await that does not finish at once.
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<string> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            // The task completes with the body's result, or faults with its exception, once the
            // state machine finishes.
            return stateMachine.Builder.Task;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        [AsyncStateMachine(typeof(OrderGateway.PostJsonStateMachine))]
        private static Task<string> SendPrivateAsync(object json, object url)
        {
            OrderGateway.PostJsonStateMachine stateMachine = new OrderGateway.PostJsonStateMachine();
            stateMachine.json = (string) json;
            stateMachine.url = (string) url;
            stateMachine.Builder = AsyncTaskMethodBuilder<string>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<string> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        private static Task<string> SendPublicAsync(object json, object url)
        {
            // Casts both arguments to string; a non-string argument throws InvalidCastException
            // before any request is made.
            return SendPublicAsync((string) json, (string) url);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        [AsyncStateMachine(typeof(OrderGateway.PlaceOrderStateMachine))]
        public static Task<OrderResult> PlaceOrderAsync(object symbol, object side, double quantity, double price)
        {
            OrderGateway.PlaceOrderStateMachine stateMachine = new OrderGateway.PlaceOrderStateMachine();
            // Symbol and side are cast to string here, in the calling thread, so a wrong argument
            // type throws at once instead of faulting the returned task.
            stateMachine.symbol = (string) symbol;
            stateMachine.side = (string) side;
            stateMachine.quantity = quantity;
            stateMachine.price = price;
            stateMachine.Builder = AsyncTaskMethodBuilder<OrderResult>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<OrderResult> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        [AsyncStateMachine(typeof(OrderGateway.CancelOrderState))]
        public static Task<string> CancelOrderAsync(object orderId)
        {
            OrderGateway.CancelOrderState stateMachine = new OrderGateway.CancelOrderState();
            // The order id is cast to string at once, so a non-string id throws at the call rather
            // than inside the task.
            stateMachine.ID = (string) orderId;
            stateMachine.Builder = AsyncTaskMethodBuilder<string>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<string> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<List<OrderResult>> GetOrdersAsync(object symbol)
        {
            // Casts the symbol and returns GetOrderBooks' task unchanged.
            return GetOrderBooks((string) symbol);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<List<OrderItem>> GetPositionsAsync(object symbol)
        {
            return GetPositionsAsync((string) symbol);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<OrderResult> PlaceMarketOrderAsync(object symbol, object side, double quantity)
        {
            // Sends no price, unlike PlaceOrderAsync; it hands only symbol, side and quantity to
            // SubmitOrderAsync.
            return SubmitOrderAsync((string) symbol, (string) side, quantity);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<string> GetLastPriceAsync(object symbol)
        {
            return GetLastPriceAsync((string) symbol);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<string> GetFundingRateAsync(object symbol)
        {
            return GetFundingRateAsync((string) symbol);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<string> GetServerTimeAsync()
        {
            // Returns FetchContentAsync's task unchanged.
            return FetchContentAsync();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<List<Candle>> GetCandlesAsync(object symbol, object timeframe, int count)
        {
            // The count is passed through unchecked; only symbol and timeframe are cast to string.
            return GetCandlesAsync((string) symbol, (string) timeframe, count);
        }
        [AsyncStateMachine(typeof(OrderGateway.GetBalanceState))]
        [DebuggerStepThrough]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Task<AccountBalance> GetBalanceAsync(object symbol)
        {
            OrderGateway.GetBalanceState stateMachine = new OrderGateway.GetBalanceState();
            // Same start-up pattern as PlaceOrderAsync: the symbol is cast up front and the
            // builder's task is returned.
            stateMachine.symbol = (string) symbol;
            stateMachine.Builder = AsyncTaskMethodBuilder<AccountBalance>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<AccountBalance> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<List<OrderResult>> GetTradesAsync(object symbol)
        {
            // Makes the same GetOrderBooks call as GetOrdersAsync, so both return the same kind of
            // result for a symbol.
            return GetOrderBooks((string) symbol);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<List<SymbolInfo2>> GetSymbolsAsync()
        {
            // Returns ListSymbolsAsync's task unchanged.
            return ListSymbolsAsync();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<string> GetServerInfoAsync()
        {
            // Returns GetBalanceTextAsync's task unchanged.
            return GetBalanceTextAsync();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        public static Task<int?> GetLatencyAsync()
        {
            // Returns GetReferrerAccountAsync's task, whose null result means no value was
            // produced.
            return GetReferrerAccountAsync();
        }
        public partial class OrderItem
        {
            /// <summary>
            /// The backing fields are hidden from debugger variable windows, so only the JSON-bound
            /// properties show when inspecting an instance.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string symbol;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double unrealisedPnl;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double avgEntryPrice;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double currentQty;
            internal static object sharedCache;
            /// <summary>
            /// Json.NET binds the reply's "symbol" key to this property; the other bound keys are
            /// "unrealisedPnl" and "avgEntryPrice".
            /// </summary>
            [JsonProperty("symbol")]
            public string Symbol
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.symbol;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    this.symbol = value;
                }
            }
            /// <summary>
            /// If the reply has no "unrealisedPnl", Json.NET leaves this at 0.0, which a reader
            /// cannot tell apart from a real zero.
            /// </summary>
            [JsonProperty("unrealisedPnl")]
            public double UnrealisedPnl
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    this.unrealisedPnl = value;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.unrealisedPnl;
                }
            }
            /// <summary>
            /// Like UnrealisedPnl, this reads as 0.0 when the key is missing from the reply.
            /// </summary>
            [JsonProperty("avgEntryPrice")]
            public double AvgEntryPrice
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.avgEntryPrice;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    this.avgEntryPrice = value;
                }
            }
        }
    }
}
