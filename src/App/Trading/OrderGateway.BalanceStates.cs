/*
 * Runs an asynchronous request for a symbol and turns the reply into an AccountBalance that holds
 * bid and ask lists. On first entry MoveNext builds a query path around the symbol and starts
 * PostJsonAsync. If that call is still pending, MoveNext saves the awaiter and returns, then
 * resumes through the state-0 branch. Short replies, and replies matching either of two resource
 * strings, yield null. Anything else is parsed as a list of PageRecord and split by side. The
 * static helpers are thin cast wrappers that MoveNext uses for field access.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Collections.Generic;
namespace App.Trading
{
    internal partial class OrderGateway
    {
        private sealed partial class GetBalanceState : IAsyncStateMachine
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            void IAsyncStateMachine.MoveNext()
            {
                // State 0 means MoveNext is resuming after the awaited request; -1 means it is
                // running, and any value other than 0 starts a new request.
                int num = State;
                AccountBalance result;
                try
                {
                    TaskAwaiter<string> taskAwaiter;
                    if (num != 0)
                    {
                        // body is reset to an empty string before each request; the composed
                        // query goes in path, which the unsigned GET fetches.
                        body = "";
                        path = string.Concat((string)GetString(7990), symbol, (string)GetString(8050));
                        taskAwaiter = OrderGateway.PostJsonAsync(body, path).GetAwaiter();
                        if (!taskAwaiter.IsCompleted)
                        {
                            // Setting State to 0 and keeping the awaiter in a field lets the
                            // resumed call take the else branch and pick up the same pending task.
                            State = num = 0;
                            awaiter = taskAwaiter;
                            GetBalanceState stateMachine = this;
                            Builder.AwaitUnsafeOnCompleted<TaskAwaiter<string>, GetBalanceState>(ref taskAwaiter, ref stateMachine);
                            return;
                        }
                    }
                    else
                    {
                        taskAwaiter = awaiter;
                        // The awaiter field is cleared once copied, and State returns to -1 so
                        // that a later await would start from a clean slate.
                        awaiter = default(TaskAwaiter<string>);
                        State = num = -1;
                    }

                    // If the request failed, GetResult rethrows its exception, which the outer
                    // catch turns into a faulted task rather than a null result.
                    rawResponse = taskAwaiter.GetResult();
                    responseText = rawResponse;
                    // rawResponse is cleared once copied to responseText, leaving only one field
                    // holding the response text.
                    rawResponse = null;
                    OrderGateway.BaseUrl = string.Concat(path, Resources2.ResourceStrings.RYVJr5LpfR(532), responseText);

                    // Replies shorter than five characters return null, and this check also keeps
                    // the Substring(0, 5) below from throwing.
                    if (responseText.Length < 5)
                    {
                        result = null;
                    }
                    else if (responseText.Substring(0, 5) == (string)GetString(7206))
                    {
                        // A reply whose first five characters equal this resource string is
                        // treated as a rejection and is never parsed.
                        result = null;
                    }
                    else if (responseText.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398)))
                    {
                        // The reply is lowercased before the search, so the match ignores the case
                        // of the reply.
                        result = null;
                    }
                    else
                    {
                        // A JSON error, a cast failure or a record with a null side (ToLower would
                        // throw) lands in the bare catch below, so malformed data gives null
                        // instead of a faulted task.
                        try
                        {
                            records = JsonConvert.DeserializeObject<List<PageRecord>>(responseText);
                            // A JSON null literal deserializes to null, and an empty array gives a
                            // count of 0; both return null.
                            if (records == null || CountRecords(records) <= 0)
                            {
                                result = null;
                            }
                            else
                            {
                                bids = new List<DataPoint2>();
                                // Bids are read front to back, so they keep the order in which the
                                // reply lists them.
                                for (bidIndex = 0; bidIndex < records.Count; bidIndex++)
                                {
                                    // Records whose lowercased side matches neither of the two
                                    // side strings go into neither list and are dropped.
                                    if (((string)GetSide(records[bidIndex])).ToLower() == (string)GetString(8072))
                                    {
                                        bid = new DataPoint2();
                                        SetSize(bid, GetSize(records[bidIndex]));
                                        SetPrice(bid, records[bidIndex].Price);
                                        bids.Add(bid);
                                        bid = null;
                                    }
                                }

                                asks = new List<DataPoint2>();
                                // Asks are read back to front, so matching records at positions 1,
                                // 3 and 4 end up in the list in the order 4, 3, 1.
                                for (askIndex = CountRecords(records) - 1; askIndex >= 0; askIndex--)
                                {
                                    if (((string)GetSide(records[askIndex])).ToLower() == (string)GetString(8082))
                                    {
                                        ask = new DataPoint2();
                                        // On this side Size is read straight from the record and
                                        // Price through GetPrice, the reverse of the first loop's
                                        // accessors, but each DataPoint2 still gets the record's
                                        // size and price.
                                        SetSize(ask, records[askIndex].Size);
                                        SetPrice(ask, GetPrice(records[askIndex]));
                                        asks.Add(ask);
                                        ask = null;
                                    }
                                }

                                // If no record matched either side, both lists are empty but a
                                // non-null AccountBalance is still returned.
                                book = new AccountBalance();
                                book.SetBids(bids);
                                book.SetAsks(asks);
                                result = book;
                            }
                        }
                        catch
                        {
                            result = null;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // -2 marks the machine finished, and SetException faults the task that the
                    // caller awaits.
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }

                State = -2;
                // The result may be null here, in which case the task completes successfully with
                // a null value.
                Builder.SetResult(result);
            }

            /// <summary>
            /// Left empty because this state machine is a class, and the builder already receives
            /// this reference through AwaitUnsafeOnCompleted.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InitResources()
            {
                Resources2.ResourceStrings.osKJNfbPRl();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InitBootstrap()
            {
                Bootstrapper.Startup.ElxsP1lzuQRFj();
            }

            /// <summary>
            /// Both this method and CurrentInstance read the static cachedInstance field without
            /// changing it.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsInstanceNull()
            {
                return cachedInstance == null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static GetBalanceState CurrentInstance() => cachedInstance;
            /// <summary>
            /// Returns object, so callers in MoveNext cast the value to string before comparing or
            /// concatenating it.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetString(int e)
            {
                return Resources2.ResourceStrings.RYVJr5LpfR(e);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int CountRecords(object e) => ((List<PageRecord>)e).Count;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetSide(object e) => ((PageRecord)e).Side;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static double GetSize(object e) => ((PageRecord)e).Size;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetSize(object e, double value) => ((DataPoint2)e).Size = value;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetPrice(object e, double value) => ((DataPoint2)e).Price = value;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static double GetPrice(object e) => ((PageRecord)e).Price;
        }
    }
}
