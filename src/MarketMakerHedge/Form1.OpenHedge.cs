/*
 * Opens a hedge position through a resumable click-handler state machine, then places the hedge
 * orders one at a time. StartHedge first checks PnlTotal and writes flags to StateFile. It then
 * copies LegSizes into OpenHedgeSizes and places a market order for MainSymbol. HandleFirstOrder
 * and PlaceChannelOrders then place one market order for each subscribed channel other than
 * MainSymbol. The State, awaiter, index and current fields carry progress between resumptions.
 * Each step returns true when the machine is done, and false when it has suspended on a pending
 * order.
 */
using App.Trading;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms.VisualStyles;
using WebSocketSharp;
using Resources2;

namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
		private sealed partial class ClickHandlerStateMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				// State 0 resumes after the MainSymbol order and 1 resumes after a channel order;
				// any other value starts the hedge from the beginning.
				int state = State;
				bool finished;
				try
				{
					if (state == 0)
					{
						finished = HandleFirstOrder(TakeAwaiter());
					}
					else if (state == 1)
					{
						finished = true;
						// If the channel result was not null, index is stepped past that channel
						// here, because PlaceChannelOrders leaves index unchanged when it
						// suspends.
						if (RecordChannelOrder(TakeAwaiter()))
						{
							index++;
							finished = PlaceChannelOrders();
						}
					}
					else
					{
						finished = StartHedge();
					}
				}
				catch (Exception ex)
				{
					// Setting State to -2 marks the machine as completed, and the exception is
					// handed to the builder's task instead of being thrown to the caller.
					State = -2;
					Builder.SetException(ex);
					return;
				}
				// False means an order is still pending and AwaitOrder has already scheduled
				// MoveNext to run again.
				if (!finished)
				{
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			private TaskAwaiter<OrderGateway.OrderResult> TakeAwaiter()
			{
				// The stored awaiter is cleared and State is set to -1 before the caller reads the
				// result.
				TaskAwaiter<OrderGateway.OrderResult> pending = awaiter;
				awaiter = default(TaskAwaiter<OrderGateway.OrderResult>);
				State = -1;
				return pending;
			}

			private void AwaitOrder(int resumeState, TaskAwaiter<OrderGateway.OrderResult> orderAwaiter)
			{
				// State and awaiter are stored before scheduling, so the resumed MoveNext knows
				// which step to continue.
				State = resumeState;
				awaiter = orderAwaiter;
				ClickHandlerStateMachine machine = this;
				Builder.AwaitUnsafeOnCompleted(ref orderAwaiter, ref machine);
			}

			private bool StartHedge()
			{
				Form1 form = Owner;
				// A total of -99 or lower is logged in red and ends the machine before any order
				// or state-file write.
				if (form.PnlTotal <= -99d)
				{
					form.Savelog(ResourceStrings.RYVJr5LpfR(16212), Color.Red);
					return true;
				}
				form.IsAuthenticated = true;
				// All four writes go to the same section of StateFile; the third stores the
				// current PnlTotal as text.
				Form1.Win32.WritePrivateProfileString(ResourceStrings.RYVJr5LpfR(10820), ResourceStrings.RYVJr5LpfR(10888), ResourceStrings.RYVJr5LpfR(1052), form.StateFile);
				Form1.Win32.WritePrivateProfileString(ResourceStrings.RYVJr5LpfR(10820), ResourceStrings.RYVJr5LpfR(10874), ResourceStrings.RYVJr5LpfR(8626), form.StateFile);
				Form1.Win32.WritePrivateProfileString(ResourceStrings.RYVJr5LpfR(10820), ResourceStrings.RYVJr5LpfR(10850), form.PnlTotal.ToString(), form.StateFile);
				Form1.Win32.WritePrivateProfileString(ResourceStrings.RYVJr5LpfR(10820), ResourceStrings.RYVJr5LpfR(10832), ResourceStrings.RYVJr5LpfR(1052), form.StateFile);
				form.IsSellSide = true;
				form.IsBuySide = false;
				form.Exchange = form.MainSymbol;
				if (form.OpenHedgeSizes != null)
				{
					form.OpenHedgeSizes.Clear();
				}
				// Copies every LegSizes entry into OpenHedgeSizes; Add throws on a duplicate key,
				// which the Clear above avoids.
				dictEnumerator = form.LegSizes.GetEnumerator();
				try
				{
					while (dictEnumerator.MoveNext())
					{
						currentEntry = dictEnumerator.Current;
						form.OpenHedgeSizes.Add(currentEntry.Key, currentEntry.Value);
						currentEntry = default(KeyValuePair<string, int>);
					}
				}
				finally
				{
					dictEnumerator.Dispose();
				}
				dictEnumerator = default(Dictionary<string, int>.Enumerator);
				form.AskPrice2 = form.PnlTotal;
				form.Leverage = 1;
				form.Savelog(string.Concat(ResourceStrings.RYVJr5LpfR(13532), Math.Round(form.PnlTotal, 2), ResourceStrings.RYVJr5LpfR(13094)), Color.Blue);
				// The dictionary indexer throws KeyNotFoundException if MainSymbol has no bid
				// price.
				double bidPrice = form.BidPriceBySymbol[form.MainSymbol];
				form.Savelog(string.Concat(new string[]
				{
					ResourceStrings.RYVJr5LpfR(13794),
					form.MainSymbol,
					ResourceStrings.RYVJr5LpfR(13588),
					bidPrice.ToString(string.Concat(ResourceStrings.RYVJr5LpfR(12696), new string('#', 339))),
					ResourceStrings.RYVJr5LpfR(532)
				}), Color.Blue);
				Form1.Win32.WritePrivateProfileString(ResourceStrings.RYVJr5LpfR(10820), ResourceStrings.RYVJr5LpfR(10900), ResourceStrings.RYVJr5LpfR(8626), form.StateFile);
				form.IsFlat = false;
				// If the order task has already completed, its result is handled synchronously
				// without suspending.
				TaskAwaiter<OrderGateway.OrderResult> firstOrder = OrderGateway.PlaceMarketOrderAsync(form.MainSymbol, ResourceStrings.RYVJr5LpfR(13104), form.LegSizes[form.MainSymbol]).GetAwaiter();
				if (!firstOrder.IsCompleted)
				{
					AwaitOrder(0, firstOrder);
					return false;
				}
				return HandleFirstOrder(firstOrder);
			}

			private bool HandleFirstOrder(TaskAwaiter<OrderGateway.OrderResult> orderAwaiter)
			{
				Form1 form = Owner;
				// GetResult rethrows any failure of the order task, and MoveNext catches it and
				// passes it to the builder.
				loaded = orderAwaiter.GetResult();
				current = loaded;
				loaded = null;
				// A null result logs BaseUrl in red, clears IsAuthenticated and stops before any
				// channel order.
				if (current == null)
				{
					form.Savelog(string.Concat(ResourceStrings.RYVJr5LpfR(14048), (string)OrderGateway.BaseUrl, ResourceStrings.RYVJr5LpfR(532)), Color.Red);
					form.IsAuthenticated = false;
					return true;
				}
				form.Savelog(string.Concat(ResourceStrings.RYVJr5LpfR(13958), (string)ReadEntryValue(current), ResourceStrings.RYVJr5LpfR(13252)), Color.Green);
				index = 0;
				return PlaceChannelOrders();
			}

			private bool PlaceChannelOrders()
			{
				Form1 form = Owner;
				// Example: with channels [MainSymbol, A, B], index 0 is skipped, then A and B are
				// ordered in turn, each sized by its own LegSizes entry.
				while (index < form.SubscribedChannels.Count)
				{
					if (form.SubscribedChannels[index] != form.MainSymbol)
					{
						double askPrice = form.AskPriceBySymbol[form.SubscribedChannels[index]];
						form.Savelog(string.Concat(new string[]
						{
							ResourceStrings.RYVJr5LpfR(13566),
							form.SubscribedChannels[index],
							ResourceStrings.RYVJr5LpfR(13814),
							askPrice.ToString(string.Concat(ResourceStrings.RYVJr5LpfR(12696), new string('#', 339))),
							ResourceStrings.RYVJr5LpfR(532)
						}), Color.Blue);
						// AskPriceBySymbol and LegSizes must both contain the channel, or the
						// indexer throws.
						TaskAwaiter<OrderGateway.OrderResult> channelOrder = OrderGateway.PlaceMarketOrderAsync(form.SubscribedChannels[index], ResourceStrings.RYVJr5LpfR(13276), form.LegSizes[form.SubscribedChannels[index]]).GetAwaiter();
						if (!channelOrder.IsCompleted)
						{
							AwaitOrder(1, channelOrder);
							return false;
						}
						// This is the synchronous path; a null result ends the machine and the
						// remaining channels are not ordered.
						if (!RecordChannelOrder(channelOrder))
						{
							return true;
						}
					}
					index++;
				}
				form.Savelog(ResourceStrings.RYVJr5LpfR(16476), Color.Black);
				// Runs only after every channel has an order, and blocks the calling thread for
				// five seconds before clearing IsAuthenticated.
				Thread.Sleep(5000);
				form.IsAuthenticated = false;
				return true;
			}

			private bool RecordChannelOrder(TaskAwaiter<OrderGateway.OrderResult> orderAwaiter)
			{
				Form1 form = Owner;
				completedQuote = orderAwaiter.GetResult();
				current = completedQuote;
				completedQuote = null;
				// Returning false tells both callers to finish without placing the remaining
				// channel orders.
				if (current == null)
				{
					form.Savelog(string.Concat(ResourceStrings.RYVJr5LpfR(14150), (string)OrderGateway.BaseUrl, ResourceStrings.RYVJr5LpfR(532)), Color.Red);
					form.IsAuthenticated = false;
					return false;
				}
				form.Savelog(string.Concat(ResourceStrings.RYVJr5LpfR(13730), (string)ReadEntryValue(current), ResourceStrings.RYVJr5LpfR(14022)), Color.Green);
				return true;
			}

			internal static object ReadEntryValue(object result)
			{
				// The cast throws InvalidCastException for any object that is not an OrderResult.
				return ((OrderGateway.OrderResult)result).OrderId;
			}
		}

		/// <summary>
		/// Signatures for clearing the chart, setting a grid cell, adding a pair of chart points
		/// and writing a colored log line.
		/// </summary>
		public delegate void ChartClearDelegate();
		public delegate void SetGridDelegate(int col, int row, string quote);
		public delegate void AddPointsDelegate(double Pnt1, double Pnt2);
		public delegate void SavelogDelegate(string tolog, System.Drawing.Color color);
    }
}
