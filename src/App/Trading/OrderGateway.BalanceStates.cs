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
                int num = State;
                AccountBalance result;
                try
                {
                    TaskAwaiter<string> taskAwaiter;
                    if (num != 0)
                    {
                        // pageUrl is reset to an empty string before each request; the composed
                        // query text goes in pageSymbol and is sent as the body.
                        pageUrl = "";
                        pageSymbol = string.Concat((string)GetString(7990), symbol, (string)GetString(8050));
                        taskAwaiter = OrderGateway.PostJsonAsync(pageUrl, pageSymbol).GetAwaiter();
                        if (!taskAwaiter.IsCompleted)
                        {
                            // Setting State to 0 before registering the continuation lets the
                            // resumed MoveNext take the else branch and pick up the stored
                            // awaiter.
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
                        // The stored awaiter is cleared and State set to -1 so a resumed run is
                        // marked as executing and holds no stale awaiter.
                        awaiter = default(TaskAwaiter<string>);
                        State = num = -1;
                    }

                    pageBody = taskAwaiter.GetResult();
                    json2 = pageBody;
                    // pageBody is cleared once copied to json2, leaving only one field holding the
                    // response text.
                    pageBody = null;
                    // BaseUrl is overwritten on every call that gets a response, including ones
                    // that later return null, so it always reflects the latest query.
                    OrderGateway.BaseUrl = string.Concat(pageSymbol, Resources2.ResourceStrings.RYVJr5LpfR(532), json2);

                    // Answers shorter than five characters are treated as no data; for example
                    // "[]" has length 2 and returns null without being parsed.
                    if (json2.Length < 5)
                    {
                        result = null;
                    }
                    else if (json2.Substring(0, 5) == (string)GetString(7206))
                    {
                        result = null;
                    }
                    else if (json2.ToLower().Contains(Resources2.ResourceStrings.RYVJr5LpfR(398)))
                    {
                        result = null;
                    }
                    else
                    {
                        // Any exception from deserializing or building the lists is swallowed here
                        // and turns into a null result instead of a faulted task.
                        try
                        {
                            records = JsonConvert.DeserializeObject<List<PageRecord>>(json2);
                            // A null or empty list yields no result, so callers never get an
                            // AccountBalance with both sides empty from this path.
                            if (records == null || CountRecords(records) <= 0)
                            {
                                result = null;
                            }
                            else
                            {
                                forwardPoints = new List<DataPoint2>();
                                for (forwardIndex = 0; forwardIndex < records.Count; forwardIndex++)
                                {
                                    // Records whose Side matches this label go to the bid list in
                                    // response order.
                                    if (((string)GetLabel(records[forwardIndex])).ToLower() == (string)GetString(8072))
                                    {
                                        currentLink = new DataPoint2();
                                        SetLow(currentLink, GetLow(records[forwardIndex]));
                                        SetHigh(currentLink, records[forwardIndex].Price);
                                        forwardPoints.Add(currentLink);
                                        currentLink = null;
                                    }
                                }

                                pendingLinks = new List<DataPoint2>();
                                // The second side is walked from the last record to the first, so
                                // its points come out in reverse of the response order; charts
                                // that read this list rely on that order.
                                for (linkCount = CountRecords(records) - 1; linkCount >= 0; linkCount--)
                                {
                                    if (((string)GetLabel(records[linkCount])).ToLower() == (string)GetString(8082))
                                    {
                                        lastLink = new DataPoint2();
                                        // On this side Size is read straight from the record and
                                        // Price through GetHigh, the reverse of the first loop's
                                        // accessors, but each DataPoint2 still gets the record's
                                        // size and price.
                                        SetLow(lastLink, records[linkCount].Size);
                                        SetHigh(lastLink, GetHigh(records[linkCount]));
                                        pendingLinks.Add(lastLink);
                                        lastLink = null;
                                    }
                                }

                                // Both lists are set even when one is empty, so a response holding
                                // only one side still gives a result.
                                seriesBuilder = new AccountBalance();
                                seriesBuilder.SetBids(forwardPoints);
                                seriesBuilder.SetAsks(pendingLinks);
                                result = seriesBuilder;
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
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }

                // State -2 marks the machine as finished on both the result and exception paths.
                State = -2;
                Builder.SetResult(result);
            }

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

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsInstanceNull()
            {
                return cachedInstance == null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static GetBalanceState CurrentInstance() => cachedInstance;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetString(int e)
            {
                return Resources2.ResourceStrings.RYVJr5LpfR(e);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int CountRecords(object e) => ((List<PageRecord>)e).Count;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetLabel(object e) => ((PageRecord)e).Side;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static double GetLow(object e) => ((PageRecord)e).Size;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetLow(object e, double value) => ((DataPoint2)e).Size = value;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetHigh(object e, double value) => ((DataPoint2)e).Price = value;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static double GetHigh(object e) => ((PageRecord)e).Price;
        }
    }
}
