/*
 * Sends one signed HTTP request and produces the response body as text, as a state machine that
 * can pause and resume. Each MoveNext call reads State: 0 resumes after the response arrives, 1
 * resumes after the body is read, and any other value starts fresh. A fresh start takes a nonce
 * and signs it together with the url using ApiSecret. It then sends the request with the key,
 * nonce and signature headers and decodes the reply. Errors inside the request turn into result
 * text rather than a faulted task.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace App.Trading
{
    internal partial class OrderGateway
    {
        private sealed partial class PostJsonStateMachine : IAsyncStateMachine
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
			void IAsyncStateMachine.MoveNext() {
				// The local copy decides which blocks run; the same object's fields carry the
				// values across each pause.
				int state = State;
				string result;
				try {
					if (state != 0 && state != 1) {
						responseText = (string)LookupString(6850);
						// Sets a process-wide static, so every later ServicePointManager-based
						// connection in the process is also limited to TLS 1.2.
						ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
					}
					try {
						if (state != 0 && state != 1) {
							// The nonce is kept in a field so a resumed call reuses it. The signed
							// text is a looked-up prefix, then the url, then the nonce: url "/x"
							// with nonce 17 gives prefix + "/x17".
							long nonceValue = NextNonce();
							nonce = nonceValue.ToString();
							signedText = string.Concat((string)LookupString(6964), url, nonce);
							signatureBytes = ComputeHmac(Encoding.UTF8.GetBytes((string)ApiSecret), Encoding.UTF8.GetBytes(signedText));
							signature = (string)ToHex(signatureBytes);
							jsonBytes = Encoding.UTF8.GetBytes(json);
							content = new ByteArrayContent(jsonBytes);
							content.Headers.ContentType = new MediaTypeHeaderValue((string)LookupString(6670));
							content.Headers.Add(Resources2.ResourceStrings.RYVJr5LpfR(6894), nonce);
							content.Headers.Add((string)LookupString(6916), (string)ApiKey);
							content.Headers.Add((string)LookupString(6934), signature);
							client = new HttpClient();
						}
						try {
							if (state != 1) {
								TaskAwaiter<HttpResponseMessage> responseWait;
								if (state == 0) {
									responseWait = responseAwaiter;
									responseAwaiter = default(TaskAwaiter<HttpResponseMessage>);
									// Resetting to -1 before GetResult lets the finally blocks
									// below dispose the response and client once this step ends or
									// throws.
									State = state = -1;
								} else {
									client.DefaultRequestHeaders.Add((string)LookupString(6980), (string)LookupString(6670));
									client.DefaultRequestHeaders.Add(Resources2.ResourceStrings.RYVJr5LpfR(6894), nonce);
									client.DefaultRequestHeaders.Add((string)LookupString(6916), (string)ApiKey);
									client.DefaultRequestHeaders.Add((string)LookupString(6934), signature);
									// The url is joined to exchangeBaseUrl by plain concatenation,
									// so one of the two must supply the separating slash.
									responseWait = client.DeleteAsync(new Uri(string.Concat((string)exchangeBaseUrl, url))).GetAwaiter();
									// When the task is still pending, the machine stores the
									// awaiter and state 0 and then returns. The finally blocks see
									// a non-negative state and keep the client alive for the
									// resumed call.
									if (!responseWait.IsCompleted) {
										State = state = 0;
										responseAwaiter = responseWait;
										PostJsonStateMachine machine = this;
										Builder.AwaitUnsafeOnCompleted(ref responseWait, ref machine);
										return;
									}
								}
								nextResponse = responseWait.GetResult();
								response = nextResponse;
								nextResponse = null;
							}
							try {
								TaskAwaiter<byte[]> bytesWait;
								if (state == 1) {
									bytesWait = bytesAwaiter;
									bytesAwaiter = default(TaskAwaiter<byte[]>);
									State = state = -1;
								} else {
									bytesWait = response.Content.ReadAsByteArrayAsync().GetAwaiter();
									if (!bytesWait.IsCompleted) {
										State = state = 1;
										bytesAwaiter = bytesWait;
										PostJsonStateMachine machine = this;
										Builder.AwaitUnsafeOnCompleted(ref bytesWait, ref machine);
										return;
									}
								}
								readBytes = bytesWait.GetResult();
								bodyBytes = readBytes;
								readBytes = null;
								// Encoding.ASCII turns every byte above 127 into '?'.
								responseText = Encoding.ASCII.GetString(bodyBytes, 0, bodyBytes.Length);
								bodyBytes = null;
							} finally {
								if (state < 0 && response != null) {
									response.Dispose();
								}
							}
							response = null;
						} finally {
							if (state < 0 && client != null) {
								client.Dispose();
							}
						}
						// Clearing the fields drops references that are no longer needed once the
						// request is done.
						client = null;
						nonce = null;
						signedText = null;
						signatureBytes = null;
						signature = null;
						jsonBytes = null;
						content = null;
					} catch (Exception ex) {
						error = ex;
						responseText = string.Concat(Resources2.ResourceStrings.RYVJr5LpfR(6876), error.ToString());
					}
					result = responseText;
				} catch (Exception ex) {
					State = -2;
					Builder.SetException(ex);
					return;
				}
				// -2 marks the machine as finished.
				State = -2;
				Builder.SetResult(result);
			}

			[DebuggerHidden]
			[MethodImpl(MethodImplOptions.NoInlining)]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void PrepareNetwork() {
				Resources2.ResourceStrings.osKJNfbPRl();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void PrepareRuntime() {
				Bootstrapper.Startup.ElxsP1lzuQRFj();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsPendingNull()
			{
				return cachedStateMachine == null;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static PostJsonStateMachine GetPendingInstance()
			{
				return cachedStateMachine;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object LookupString(int e)
			{
				return Resources2.ResourceStrings.RYVJr5LpfR(e);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ToHex(object e)
			{
				return ToHexString(e);
			}
		}
	}
}
