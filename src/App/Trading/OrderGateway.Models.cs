/*
 * Gives the gateway's JSON replies their shapes as classes nested in OrderGateway. Newtonsoft.Json
 * fills each property whose JsonProperty attribute names a reply key, and every accessor only
 * reads or writes its private backing field. The backing fields are hidden from the debugger's
 * variable view, and the accessors are kept from inlining, so each access is a real call.
 * AccountBalance and DataPoint2 carry no JSON keys and are filled by code; AccountBalance can only
 * be filled through SetBids and SetAsks. Candle's properties here use the backing fields declared
 * beside its Timestamp property.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace App.Trading
{
	internal partial class OrderGateway
	{
		/// <summary>
		/// ListSymbolsAsync turns the symbol-list reply into a list of these. Only the symbol key
		/// is read, and Newtonsoft.Json by default ignores any other key in an entry.
		/// </summary>
		public class SymbolInfo2
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string symbol;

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
			/// Returns the bare symbol, or null when none was set, so formatting or showing an
			/// instance gives just that name.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override string ToString()
			{
				return symbol;
			}
		}

		/// <summary>
		/// An order book: the bids and the asks of one symbol.
		/// </summary>
		public class AccountBalance
		{
			/// <summary>
			/// Null until SetBids runs. Bids hands out this same list, so changes made through it
			/// change the book.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private List<DataPoint2> bids;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private List<DataPoint2> asks;

			public List<DataPoint2> Bids
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return bids;
				}
			}

			public List<DataPoint2> Asks
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return asks;
				}
			}

			/// <summary>
			/// Stores the list reference as given, without copying it; a null argument makes Bids
			/// null again.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetBids(List<DataPoint2> value)
			{
				bids = value;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void SetAsks(List<DataPoint2> value)
			{
				asks = value;
			}
		}

		/// <summary>
		/// One size and price pair, as held in AccountBalance's lists; both values start at 0.
		/// </summary>
		public class DataPoint2
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double size;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double price;

			public double Size
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return size;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					size = value;
				}
			}

			public double Price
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
		}

		/// <summary>
		/// One side, size and price entry of a reply. GetBalanceState keeps a list of these next to
		/// its bid and ask lists.
		/// </summary>
		public class PageRecord
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private string side;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double size;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double price;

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
			/// Size and price are plain doubles, so an entry without these keys reads 0 rather than
			/// failing.
			/// </summary>
			[JsonProperty("size")]
			public double Size
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return size;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					size = value;
				}
			}

			[JsonProperty("price")]
			public double Price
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
		}

		/// <summary>
		/// Neither value is nullable: a reply without funds or marginBalance reads 0, the same as a
		/// real zero.
		/// </summary>
		public class PageReport
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double funds;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private double marginBalance;

			[JsonProperty("funds")]
			public double Funds
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return funds;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					funds = value;
				}
			}

			[JsonProperty("marginBalance")]
			public double MarginBalance
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return marginBalance;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					marginBalance = value;
				}
			}
		}

		/// <summary>
		/// The nullable int lets a missing or null referrerAccount stay null instead of reading as
		/// 0.
		/// </summary>
		public class ConfigOptions
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private int? referrerAccount;

			[JsonProperty("referrerAccount")]
			public int? ReferrerAccount
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return referrerAccount;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					referrerAccount = value;
				}
			}
		}

		public partial class Candle
		{
			[JsonProperty("open")]
			public double Open
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return open;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					open = value;
				}
			}

			[JsonProperty("high")]
			public double High
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return high;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					high = value;
				}
			}

			[JsonProperty("low")]
			public double Low
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return low;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					low = value;
				}
			}

			[JsonProperty("close")]
			public double Close
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return close;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					close = value;
				}
			}

			/// <summary>
			/// Volume is a whole-number long, unlike the four double prices.
			/// </summary>
			[JsonProperty("volume")]
			public long Volume
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return volume;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					volume = value;
				}
			}
		}
	}
}
