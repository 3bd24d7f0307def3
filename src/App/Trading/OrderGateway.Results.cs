/*
 * Gives more of the gateway's JSON replies their shapes. Newtonsoft.Json fills them through the
 * key named in each JsonProperty attribute, and every accessor only passes its private field
 * through. The nullable members let a reply that leaves a key out, or sends null, be told apart
 * from a real zero; the plain doubles read 0 in that case. GetPositionsAsync tests OrderItem's
 * CurrentQty against zero to keep only open positions, and OrderResult is the result type the
 * order-placing state carries. Candle's declaration here holds the backing fields that its open,
 * high, low, close and volume properties read and write.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace App.Trading
{
	internal partial class OrderGateway
	{
		public partial class OrderItem
		{
			/// <summary>
			/// A plain double, so an entry without currentQty reads 0 and GetPositionsAsync drops
			/// it, while an entry with -5 is kept as an open position.
			/// </summary>
			[JsonProperty("currentQty")]
			public double CurrentQty
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return currentQty;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					currentQty = value;
				}
			}
		}

		/// <summary>
		/// Every number here is nullable, so a reply that omits one shows null rather than 0.
		/// </summary>
		public class OrderPayload
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string symbol;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double? unrealisedPnl;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double? avgEntryPrice;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double? currentQty;

			[JsonProperty("symbol")]
			public string Symbol
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return symbol;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					symbol = value;
				}
			}

			/// <summary>
			/// The key is spelled unrealisedPnl; a reply using any other spelling leaves this null.
			/// </summary>
			[JsonProperty("unrealisedPnl")]
			public double? UnrealisedPnl
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return unrealisedPnl;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					unrealisedPnl = value;
				}
			}

			[JsonProperty("avgEntryPrice")]
			public double? AvgEntryPrice
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return avgEntryPrice;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					avgEntryPrice = value;
				}
			}

			[JsonProperty("currentQty")]
			public double? CurrentQty
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return currentQty;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					currentQty = value;
				}
			}
		}

		/// <summary>
		/// The reply to an order. PlaceOrderStateMachine's builder and its DeserializedOrder field
		/// are typed with it.
		/// </summary>
		public class OrderResult
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string symbol;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string orderId;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string side;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private int? leavesQty;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double? price;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string orderType;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string orderStatus;

			[JsonProperty("symbol")]
			public string Symbol
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return symbol;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					symbol = value;
				}
			}

			/// <summary>
			/// The reply key is orderID; the attribute maps it onto OrderId.
			/// </summary>
			[JsonProperty("orderID")]
			public string OrderId
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return orderId;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					orderId = value;
				}
			}

			[JsonProperty("side")]
			public string Side
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return side;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					side = value;
				}
			}

			/// <summary>
			/// LeavesQty is a nullable whole number, while Price is a nullable double; both stay
			/// null when the reply leaves them out.
			/// </summary>
			[JsonProperty("leavesQty")]
			public int? LeavesQty
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return leavesQty;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					leavesQty = value;
				}
			}

			[JsonProperty("price")]
			public double? Price
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return price;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					price = value;
				}
			}

			/// <summary>
			/// ordType and ordStatus map onto OrderType and OrderStatus, and the text is kept as
			/// sent, with no checking.
			/// </summary>
			[JsonProperty("ordType")]
			public string OrderType
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return orderType;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					orderType = value;
				}
			}

			[JsonProperty("ordStatus")]
			public string OrderStatus
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return orderStatus;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					orderStatus = value;
				}
			}
		}

		/// <summary>
		/// Names one order by its symbol and orderID; Newtonsoft.Json ignores other keys of the
		/// reply by default.
		/// </summary>
		public class OrderReference
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string symbol;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string orderId;

			[JsonProperty("symbol")]
			public string Symbol
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return symbol;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					symbol = value;
				}
			}

			[JsonProperty("orderID")]
			public string OrderId
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return orderId;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					orderId = value;
				}
			}
		}

		/// <summary>
		/// Lot and tick sizes are plain doubles, so a reply without them reads 0 for them.
		/// </summary>
		public class SymbolInfo
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string symbol;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double lotSize;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double tickSize;

			[JsonProperty("symbol")]
			public string Symbol
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return symbol;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					symbol = value;
				}
			}

			[JsonProperty("lotSize")]
			public double LotSize
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return lotSize;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					lotSize = value;
				}
			}

			[JsonProperty("tickSize")]
			public double TickSize
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return tickSize;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					tickSize = value;
				}
			}
		}

		/// <summary>
		/// The timestamp stays the raw number from the reply, unlike Candle's, which is read as a
		/// DateTime.
		/// </summary>
		public class PageInfo
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double timestamp;

			[JsonProperty("timestamp")]
			public double Timestamp
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return timestamp;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					timestamp = value;
				}
			}
		}

		public partial class Candle
		{
			/// <summary>
			/// The backing fields of all six Candle properties.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private DateTime timestamp;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double open;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double high;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double low;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double close;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private long volume;

			/// <summary>
			/// Newtonsoft.Json reads a date string in the reply into this DateTime.
			/// </summary>
			[JsonProperty("timestamp")]
			public DateTime Timestamp
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return timestamp;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					timestamp = value;
				}
			}
		}
	}
}
