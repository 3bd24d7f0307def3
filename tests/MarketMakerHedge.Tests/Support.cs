using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App.Trading;
using MarketMakerHedge;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MarketMakerHedge.Tests
{
    /// <summary>
    /// A loopback HTTP listener that OrderGateway's base address points at: it records each request
    /// as "METHOD url body" and answers with the text the test gives for it.
    /// </summary>
    internal sealed class Exchange : IDisposable
    {
        /// <summary>
        /// Written from listener callback threads and read through Seen, so every access locks this
        /// list.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        public readonly string Address;
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<string, string> reply;

        public Exchange(Func<string, string> reply)
        {
            this.reply = reply;
            // Binding port 0 lets the OS choose a free loopback port; the probe is stopped so
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Address);
            listener.Start();
            // Serve re-arms the next wait each time, so this one call starts a continuous accept
            // chain.
            listener.BeginGetContext(Serve, null);
            // The base URL is a static non-public field, so this redirect is process-wide, not per
            // instance.
            typeof(OrderGateway).GetField("exchangeBaseUrl", Priv.All).SetValue(null, Address);
            OrderGateway.ApiKey = "key";
            OrderGateway.ApiSecret = "secret";
        }

        public Exchange(string reply) : this(request => reply)
        {
        }

        private void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                // Once Dispose closes the listener, the pending callback still runs and
                // EndGetContext throws; the catch ends the chain.
                context = listener.EndGetContext(result);
                // Re-arming before answering lets another request be accepted while this one is
                // handled, which is why Requests is locked.
                listener.BeginGetContext(Serve, null);
            }
            catch
            {
                return;
            }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            // A GET of /x with no body is recorded as "GET /x " with a trailing space.
            string request = context.Request.HttpMethod + " " + context.Request.RawUrl + " " + body;
            lock (Requests)
                Requests.Add(request);
            // The reply function receives the same recorded string, so it can choose an answer by
            // method, path or body.
            byte[] bytes = Encoding.UTF8.GetBytes(reply(request));
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Returns a copy, so callers can inspect it while later requests keep arriving.
        /// </summary>
        public string[] Seen()
        {
            lock (Requests)
                return Requests.ToArray();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    internal static class Priv
    {
        public const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, All).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, All).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Invoke wraps exceptions thrown by the target in TargetInvocationException; Ui.Run
            // unwraps one level.
            return target.GetType().GetMethod(name, All).Invoke(target, args);
        }

        public static string S(int id)
        {
            return Resources2.ResourceStrings.Get(id);
        }
    }

    /// <summary>
    /// Runs each test on one UI thread (Mono keeps the first thread's synchronization context for
    /// all forms) with Form1 created and shown as AppStarter does, its INI files moved to a fresh
    /// folder unless the test keeps the start-up ones.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Test bodies are consumed in order by the single thread started in the static
        /// constructor.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static Exception uiError;

        static Ui()
        {
            // Exceptions from form event handlers are stored here; Pump rethrows them on its next
            // pass.
            Application.ThreadException += (sender, e) => uiError = e.Exception;
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action<Form1> body, bool keepPaths = false)
        {
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                work.Add(() =>
                {
                    Form1 form = null;
                    string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                    try
                    {
                        uiError = null;
                        // These tables are static, so clearing them keeps sizes cached by one test
                        // out of the next.
                        OrderGateway.LotSizes.Clear();
                        OrderGateway.TickSizes.Clear();
                        form = new Form1();
                        form.Show();
                        // The paths are replaced only after Show, so start-up uses the usual files
                        // and later reads and writes go to the empty temp folder.
                        if (!keepPaths)
                        {
                            Directory.CreateDirectory(folder);
                            Priv.Set(form, "SettingsFile", Path.Combine(folder, "settings.ini"));
                            Priv.Set(form, "StateFile", Path.Combine(folder, "state.ini"));
                        }
                        body(form);
                        // One last message pass runs queued work and surfaces any error a handler
                        // recorded.
                        Pump(() => true);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        if (form != null)
                        {
                            // The log path is never redirected, so its file is deleted even when
                            // the temp folder is used.
                            File.Delete(Priv.Get<string>(form, "LogFile"));
                            form.Dispose();
                        }
                        if (Directory.Exists(folder))
                            Directory.Delete(folder, true);
                        done.Set();
                    }
                });
                done.WaitOne();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error is TargetInvocationException ? error.InnerException : error).Throw();
        }

        /// <summary>Processes window messages until the condition holds; fails after the time-out.</summary>
        public static void Pump(Func<bool> done, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                if (uiError != null)
                    throw uiError;
                if (done())
                    return;
                Thread.Sleep(10);
            }
            while (watch.ElapsedMilliseconds < milliseconds);
            // After the time-out, done is checked once more; with the default, a condition still
            // false after 20000 ms fails as "timed out".
            Assert.True(done(), "timed out");
        }

        public static T Control<T>(Form1 form, string name)
        {
            return Priv.Get<T>(form, name);
        }

        /// <summary>Raises a control's Click or a timer's Tick, as the control or timer does.</summary>
        public static void Raise(Form1 form, string name)
        {
            object control = Priv.Get<object>(form, name);
            // OnClick and OnTick are protected, so reflection calls them; this runs the form's
            // handlers synchronously, as a real click or tick would.
            control.GetType().GetMethod(control is System.Windows.Forms.Timer ? "OnTick" : "OnClick", Priv.All).Invoke(control, new object[] { EventArgs.Empty });
        }

        public static string Log(Form1 form)
        {
            return Control<RichTextBox>(form, "LogBox").Text;
        }
    }
}
