/*
 * Places and cancels orders through two hand-written async state machines that share the gateway's
 * static helpers. Placement trims quantity and price to the symbol's step sizes, builds a request
 * body from resource fragments, posts it with PostSignedJsonAsync and turns the reply into an
 * OrderResult or null. Cancellation builds body and path from an order ID, sends them with
 * SendPrivateAsync and returns the first returned OrderId or an empty string. Both overwrite the
 * static OrderGateway.BaseUrl with the latest request and response text. Each machine uses State 0
 * while suspended, -1 while running and -2 when finished.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using WebSocketSharp;

namespace App.Trading
{
	internal partial class OrderGateway
	{
		private sealed partial class PlaceOrderStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// Runs in up to two passes: when the post does not finish at once, the first pass
			/// builds the request and suspends, and the resumed pass (State 0) takes the stored
			/// awaiter and goes on at GetResult; any exception outside the inner catch faults the
			/// builder's task.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				OrderGateway.OrderResult result2;
				try
				{
					TaskAwaiter<string> awaiter;
					if (num != 0)
					{
						// Trims quantity down to a multiple of the symbol's entry in LotSizes
						// (remainder dropped, never rounded up); e.g. 1.2345 with step 0.01 gives
						// 1.23. A zero entry makes the decimal remainder throw, and the exception
						// reaches the builder.
						this.RoundedQuantity = this.quantity - this.quantity % OrderGateway.LotSizes[this.symbol];
						// Price is rescaled by the symbol's TickSizes entry,
						// rounded to a whole number, then multiplied back, so the result
						// lands on a multiple of that entry. Both dictionary lookups throw on an
						// unknown symbol.
						this.RoundedPrice = Math.Round(this.price / OrderGateway.TickSizes[this.symbol]) * OrderGateway.TickSizes[this.symbol];
						// Commas are swapped for dots so a culture with a comma decimal separator
						// still sends 1.23, not 1,23.
						this.RequestBody = string.Concat(new string[]
						{
							(string)PlaceOrderStateMachine.GetResource(7016),
							this.symbol,
							(string)PlaceOrderStateMachine.GetResource(7042),
							this.side,
							Resources2.ResourceStrings.RYVJr5LpfR(7070),
							this.RoundedQuantity.ToString().Replace(',', '.'),
							(string)PlaceOrderStateMachine.GetResource(7104),
							this.RoundedPrice.ToString().Replace(',', '.'),
							Resources2.ResourceStrings.RYVJr5LpfR(7130)
						});
						this.RequestPath = Resources2.ResourceStrings.RYVJr5LpfR(7176);
						awaiter = OrderGateway.PostSignedJsonAsync(this.RequestBody, this.RequestPath).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							// State 0 sends the resumed call into the else branch, and
							// PendingAwaiter carries the awaiter across the suspension; the return
							// leaves MoveNext until the builder calls it again on completion.
							this.State = num = 0;
							this.PendingAwaiter = awaiter;
							OrderGateway.PlaceOrderStateMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<string>, OrderGateway.PlaceOrderStateMachine>(ref awaiter, ref stateMachine);
							return;
						}
					}
					else
					{
						awaiter = this.PendingAwaiter;
						this.PendingAwaiter = default(TaskAwaiter<string>);
						// Clearing the awaiter and setting -1 marks the machine as running again.
						this.State = num = -1;
					}
					// GetResult rethrows any failure of the post, which the outer catch hands to
					// the builder.
					this.RawResponse = awaiter.GetResult();
					this.ResponseText = this.RawResponse;
					this.RawResponse = null;
					// Each call replaces the static BaseUrl with request, separator and response,
					// so the latest placement or cancellation wins.
					OrderGateway.BaseUrl = string.Concat(this.RequestBody, (string)PlaceOrderStateMachine.GetResource(532), this.ResponseText);
					// Replies under five characters give null; a null reply throws here and faults
					// the task.
					if (this.ResponseText.Length < 5)
					{
						result2 = null;
					}
					else
					{
						// On this five-character prefix the text just stored in BaseUrl is
						// replaced by a fixed resource string.
						if (this.ResponseText.Substring(0, 5) == Resources2.ResourceStrings.RYVJr5LpfR(7206))
						{
							OrderGateway.BaseUrl = (string)PlaceOrderStateMachine.GetResource(7220);
							result2 = null;
						}
						else
						{
							if (this.ResponseText.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398)))
							{
								result2 = null;
							}
							else
							{
								// A reply that fails to parse is swallowed and yields null rather
								// than an exception.
								try
								{
									this.DeserializedOrder = JsonConvert.DeserializeObject<OrderGateway.OrderResult>(this.ResponseText);
									result2 = this.DeserializedOrder;
								}
								catch
								{
									result2 = null;
								}
							}
						}
					}
				}
				catch (Exception exception)
				{
					// State -2 marks the machine finished, whether faulted or completed.
					this.State = -2;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.Builder.SetResult(result2);
			}

			/// <summary>
			/// The machine is a class, so the builder already holds this instance and nothing needs
			/// storing.
			/// </summary>
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeRuntime()
			{
				Bootstrapper.Startup.ElxsP1lzuQRFj();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsInstanceMissing()
			{
				return OrderGateway.PlaceOrderStateMachine.ActiveInstance == null;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static OrderGateway.PlaceOrderStateMachine GetInstance()
			{
				return OrderGateway.PlaceOrderStateMachine.ActiveInstance;
			}

			/// <summary>
			/// Returns the resource string boxed as object, so call sites cast it back to string.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetResource(int id)
			{
				return Resources2.ResourceStrings.RYVJr5LpfR(id);
			}
		}

		/// <summary>
		/// Cancels one order by ID and reports the order ID from the reply, using the same suspend
		/// and resume pattern as placement.
		/// </summary>
		private sealed class CancelOrderState : IAsyncStateMachine
		{
			/// <summary>
			/// Runs InitializeNetwork and then InitializeRuntime before any field is set.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public CancelOrderState()
			{
				OrderGateway.CancelOrderState.InitializeNetwork();
				OrderGateway.CancelOrderState.InitializeRuntime();
			}

			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				string result2;
				try
				{
					TaskAwaiter<string> awaiter;
					if (num != 0)
					{
						// RequestBody and RequestPath are both built from ID, so each ID gets its own
						// request.
						this.RequestBody = string.Concat(Resources2.ResourceStrings.RYVJr5LpfR(7246), this.ID, (string)CancelOrderState.GetResource(7274));
						this.RequestPath = string.Concat((string)CancelOrderState.GetResource(7282), this.ID);
						awaiter = OrderGateway.SendPrivateAsync(this.RequestBody, this.RequestPath).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							this.State = num = 0;
							this.PendingAwaiter = awaiter;
							OrderGateway.CancelOrderState stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<string>, OrderGateway.CancelOrderState>(ref awaiter, ref stateMachine);
							return;
						}
					}
					else
					{
						awaiter = this.PendingAwaiter;
						this.PendingAwaiter = default(TaskAwaiter<string>);
						this.State = num = -1;
					}
					this.RawResponse = awaiter.GetResult();
					this.ResponseBody = this.RawResponse;
					this.RawResponse = null;
					// Same BaseUrl overwrite as placement, so a cancel replaces a placement's
					// stored text.
					OrderGateway.BaseUrl = string.Concat(this.RequestBody, (string)CancelOrderState.GetResource(532), this.ResponseBody);
					if (this.ResponseBody.Length < 5)
					{
						result2 = "";
					}
					else
					{
						// The same prefix as placement yields an empty string, but here BaseUrl
						// keeps the request and response text.
						if (this.ResponseBody.Substring(0, 5) == (string)CancelOrderState.GetResource(7206))
						{
							result2 = "";
						}
						else
						{
							if (this.ResponseBody.ToLower().Contains((string)CancelOrderState.GetResource(398)))
							{
								result2 = "";
							}
							else
							{
								try
								{
									// The reply must be a JSON array; an empty array or a JSON
									// null throws on the index, which the catch turns into an
									// empty string.
									this.Orders = JsonConvert.DeserializeObject<List<OrderGateway.OrderResult>>(this.ResponseBody);
									result2 = this.Orders[0].OrderId;
								}
								catch
								{
									result2 = "";
								}
							}
						}
					}
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.Builder.SetResult(result2);
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			/// <summary>
			/// Owns the Task&lt;string&gt; handed to the caller; SetResult or SetException
			/// completes it exactly once.
			/// </summary>
			public AsyncTaskMethodBuilder<string> Builder;

			/// <summary>
			/// Must be set before the machine starts, since both body and path are built from it.
			/// </summary>
			public string ID;

			private string RequestBody;

			private string RequestPath;

			private string ResponseBody;

			/// <summary>
			/// Holds the reply only between GetResult and the copy into ResponseBody, then is
			/// cleared.
			/// </summary>
			private string RawResponse;

			private List<OrderGateway.OrderResult> Orders;

			/// <summary>
			/// Holds a value only while State is 0.
			/// </summary>
			private TaskAwaiter<string> PendingAwaiter;

			/// <summary>
			/// Forwards to ResourceStrings.osKJNfbPRl with inlining disabled.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeNetwork()
			{
				Resources2.ResourceStrings.osKJNfbPRl();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeRuntime()
			{
				Bootstrapper.Startup.ElxsP1lzuQRFj();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsInstanceMissing()
			{
				return OrderGateway.CancelOrderState.ActiveInstance == null;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static OrderGateway.CancelOrderState GetInstance()
			{
				return OrderGateway.CancelOrderState.ActiveInstance;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetResource(int id)
			{
				return Resources2.ResourceStrings.RYVJr5LpfR(id);
			}

			/// <summary>
			/// Static slot read by IsInstanceMissing and GetInstance.
			/// </summary>
			private static OrderGateway.CancelOrderState ActiveInstance;
		}
	}
}
