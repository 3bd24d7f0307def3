/*
 * Sends a JSON body as a signed HTTP POST and yields the reply body as a string, driven by a
 * hand-written async state machine. MoveNext signs a prefix, the url, a fresh nonce and the JSON
 * with an HMAC and attaches nonce, API key and signature as headers. It then posts to the exchange
 * base URL plus url and UTF-8 decodes the reply. State and the awaiter fields record which of two
 * suspension points to resume from, and request failures become a returned error text rather than
 * a faulted task.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;

namespace App.Trading
{
    internal partial class OrderGateway
    {
        private sealed partial class JsonPostStateMachine : IAsyncStateMachine
        {
            void IAsyncStateMachine.MoveNext()
            {
                int state = State;
                string result;
                try
                {
                    // Casting to uint turns negative values into large ones, so this single test
                    // matches every state except the resume points 0 and 1. For example, a fresh
                    // start at -1 becomes 4294967295 and runs the setup.
                    if ((uint)state > 1u)
                    {
                        // responseText doubles as the result holder; this resource string is what
                        // is returned if nothing later overwrites it.
                        responseText = Resources2.ResourceStrings.RYVJr5LpfR(6850);
                        // This changes the protocol setting for the whole process, not just this
                        // request, and it is reassigned on every fresh call.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }

                    try
                    {
                        if ((uint)state > 1u)
                        {
                            nonce = TakeNonce().ToString();
                            // The signature covers prefix + url + nonce + json in exactly this
                            // order, so the same nonce and url must also go into the headers and
                            // the request URI for the signature to match.
                            signedText = string.Concat((string)GetResourceString(6658), url, nonce, json);
                            // The HMAC key is ApiSecret as UTF-8 bytes, and the raw digest is
                            // hex-encoded so it can travel in a header.
                            signatureBytes = OrderGateway.ComputeHmac(Encoding.UTF8.GetBytes((string)OrderGateway.ApiSecret), Encoding.UTF8.GetBytes(signedText));
                            signature = OrderGateway.ToHexString(signatureBytes);
                            jsonBytes = Encoding.UTF8.GetBytes(json);
                            content = new ByteArrayContent(jsonBytes);
                            content.Headers.ContentType = new MediaTypeHeaderValue((string)GetResourceString(6670));
                            content.Headers.Add((string)GetResourceString(6894), nonce);
                            content.Headers.Add((string)GetResourceString(6916), (string)OrderGateway.ApiKey);
                            content.Headers.Add(Resources2.ResourceStrings.RYVJr5LpfR(6934), signature);
                            // A client is created per call, and the finally block below disposes
                            // it once the call has really finished.
                            client = new HttpClient();
                        }

                        try
                        {
                            // When resuming in state 1 the POST is skipped, because response is
                            // already held in its field.
                            if (state != 1)
                            {
                                TaskAwaiter<HttpResponseMessage> postAwaiter;
                                if (state != 0)
                                {
                                    postAwaiter = client.PostAsync(new Uri(string.Concat((string)OrderGateway.exchangeBaseUrl, url)), content).GetAwaiter();
                                    // An already finished task needs no suspension, so execution
                                    // simply continues.
                                    if (!postAwaiter.IsCompleted)
                                    {
                                        // State is set before scheduling so the resumed MoveNext
                                        // takes the right awaiter. The awaiter goes into a field
                                        // because locals are lost on return.
                                        State = state = 0;
                                        responseAwaiter = postAwaiter;
                                        JsonPostStateMachine machine = this;
                                        // This arranges for MoveNext to run again on completion.
                                        // Returning leaves the finally blocks with state 0, so
                                        // their state < 0 check keeps client alive.
                                        Builder.AwaitUnsafeOnCompleted(ref postAwaiter, ref machine);
                                        return;
                                    }
                                }
                                else
                                {
                                    // The field is cleared to drop the finished task, and state -1
                                    // marks normal running again so the cleanup below takes
                                    // effect.
                                    postAwaiter = responseAwaiter;
                                    responseAwaiter = default(TaskAwaiter<HttpResponseMessage>);
                                    State = state = -1;
                                }

                                // GetResult rethrows a failed POST, which lands in the catch that
                                // builds the error text.
                                nextResponse = postAwaiter.GetResult();
                                response = nextResponse;
                                nextResponse = null;
                            }

                            try
                            {
                                TaskAwaiter<byte[]> readAwaiter;
                                if (state != 1)
                                {
                                    readAwaiter = response.Content.ReadAsByteArrayAsync().GetAwaiter();
                                    if (!readAwaiter.IsCompleted)
                                    {
                                        State = state = 1;
                                        bytesAwaiter = readAwaiter;
                                        JsonPostStateMachine machine = this;
                                        Builder.AwaitUnsafeOnCompleted(ref readAwaiter, ref machine);
                                        return;
                                    }
                                }
                                else
                                {
                                    readAwaiter = bytesAwaiter;
                                    bytesAwaiter = default(TaskAwaiter<byte[]>);
                                    State = state = -1;
                                }

                                readBytes = readAwaiter.GetResult();
                                bodyBytes = readBytes;
                                readBytes = null;
                                // The whole body is decoded regardless of status code, so a
                                // non-success reply's body is returned as ordinary text.
                                responseText = Encoding.UTF8.GetString(bodyBytes, 0, bodyBytes.Length);
                                bodyBytes = null;
                            }
                            finally
                            {
                                // For example, suspending at the read sets state 1, so response
                                // survives. After resuming, state is -1 and it is disposed once
                                // reading succeeds or throws.
                                if (state < 0 && response != null)
                                {
                                    response.Dispose();
                                }
                            }

                            response = null;
                        }
                        finally
                        {
                            if (state < 0 && client != null)
                            {
                                client.Dispose();
                            }
                        }

                        // Clearing these fields stops the machine from holding request objects
                        // after they are done.
                        client = null;
                        nonce = null;
                        signedText = null;
                        signatureBytes = null;
                        signature = null;
                        jsonBytes = null;
                        content = null;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        // The caller receives this text as a normal result, so failure shows only
                        // through the string's content.
                        responseText = string.Concat((string)GetResourceString(6876), error.Message);
                    }

                    result = responseText;
                }
                catch (Exception ex)
                {
                    // This only sees failures outside the inner catch, such as the initial
                    // resource lookup or protocol assignment. -2 marks the machine as finished.
                    State = -2;
                    Builder.SetException(ex);
                    return;
                }

                State = -2;
                Builder.SetResult(result);
            }

            /// <summary>
            /// The machine is a class and the builder already references this instance, so there is
            /// nothing to store.
            /// </summary>
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }

            internal static void EnsureInitialized()
            {
                Resources2.ResourceStrings.osKJNfbPRl();
            }

            internal static void RegisterCallbacks()
            {
                Bootstrapper.Startup.ElxsP1lzuQRFj();
            }

            /// <summary>
            /// Called once at each fresh start, so every request gets its own nonce value for both
            /// the header and the signed text.
            /// </summary>
            internal static long TakeNonce()
            {
                return OrderGateway.NextNonce();
            }

            /// <summary>
            /// The return type is object, so callers cast the result to string.
            /// </summary>
            internal static object GetResourceString(int index)
            {
                return Resources2.ResourceStrings.RYVJr5LpfR(index);
            }
        }

        private sealed partial class PostJsonStateMachine : IAsyncStateMachine
        {
            /// <summary>
            /// -1 (or any value other than 0 and 1) means fresh or running, 0 means waiting on the
            /// POST, 1 means waiting on the body read, and -2 means done.
            /// </summary>
            public int State;
            public AsyncTaskMethodBuilder<string> Builder;
            public string json;
            /// <summary>
            /// The url is both appended to exchangeBaseUrl and included in the signed text.
            /// </summary>
            public string url;
            /// <summary>
            /// Holds the default resource text first, then the decoded body or the error text, and
            /// becomes the task's result.
            /// </summary>
            private string responseText;
            private string nonce;
            private string signedText;
            private byte[] signatureBytes;
            private string signature;
            private byte[] jsonBytes;
            private ByteArrayContent content;
            private HttpClient client;
            private HttpResponseMessage response;
            private HttpResponseMessage nextResponse;
            private byte[] bodyBytes;
            private byte[] readBytes;
            private Exception error;
            /// <summary>
            /// These awaiters keep pending operations across a suspension and are reset to default
            /// after resuming.
            /// </summary>
            private TaskAwaiter<HttpResponseMessage> responseAwaiter;
            private TaskAwaiter<byte[]> bytesAwaiter;
            private static PostJsonStateMachine cachedStateMachine;

            public PostJsonStateMachine()
            {
                PrepareNetwork();
                PrepareRuntime();
            }
        }
    }
}
