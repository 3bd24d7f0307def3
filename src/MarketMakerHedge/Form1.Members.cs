/*
 * Holds the main window's settings, feed and persistence plumbing. On load it fixes the log,
 * settings, state and sound paths beside the executable. It then fills the key, symbol, secret and
 * hedge controls from settings.ini, decrypting two of the values with DeShifrovka. start opens a
 * WebSocketSharp feed that passes each message to onReceiveBitmex. The two save handlers write leg
 * sizes, MinSpread and the open hedge into state.ini through SaveRows, and Win32 reads and writes
 * these INI files in managed code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Trading;
using WebSocketSharp;

namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
        private string LogFile;
        private string SettingsFile;
        private string StateFile;
        private string DataFile;
        private string SecondDataFile;
        // The take-profit and stop-loss sound files.
        private string TakeProfitSound;
        private string StopLossSound;
        private bool IsConnected;
        private bool IsRunning;
        private int LogFileCounter;
        private char Separator;
        // The feed gate: quotes are dropped until start() opens it.
        private bool IsFeedOpen;
        private string FeedHistory;
        private string BandStatus;
        private int MaxChartPoints;
        private int MaxReconnectAttempts;
        private DateTime LastHeartbeat;
        private bool IsAuthenticated;
        private bool HtDProfqlT;
        private double BandWidth;
        private double AskPrice2;
        private int Leverage;
        private double MinSpread;
        private bool IsBuySide;
        private bool IsSellSide;
        private bool IsFlat;
        private string ExchangeUrl;
        private string Instrument;
        private string Currency;
        private bool IsOrderPending;
        private string MainSymbol;
        private string Exchange;
        private string LastTradeSize;
        private bool HasOpenHedge;
        // The trial's expiry date.
        private DateTime LastHeartbeat2;
        private Dictionary<string, int> GridRowBySymbol;
        private Dictionary<string, double> BidPriceBySymbol;
        private Dictionary<string, double> AskPriceBySymbol;
        private Dictionary<string, double> UpperBand;
        private Dictionary<string, double> LowerBand;
        private List<string> MBYPRM1qB5;
        private List<string> SubscribedChannels;
        /// <summary>
        /// Saved to the state file by AsyncSaveHandler, with MainSymbol's entry written under its
        /// own key.
        /// </summary>
        private Dictionary<string, int> LegSizes;
        /// <summary>
        /// Saved by DictionaryWalker, with Exchange's entry written under its own key.
        /// </summary>
        private Dictionary<string, int> OpenHedgeSizes;
        private Dictionary<string, double> LastPriceBySymbol;
        private double HedgeRatio;
        private double MaxOrderPrice;
        private double HedgeRatio2;
        private int OrderCounter;
        private bool c7xPgopTIJ;
        private bool IsAskFilled;
        private bool IsMarginOk;
        private bool IsPositionOpen;
        private bool IsReady;
        private int BidRowCount;
        private int AskRowCount;
        private double MaxPositionSize;
        private int StepIndex;
        private double PnlTotal;
        private bool IsLoggedIn;
        private bool IsDebugMode;
        private int PrimaryKey;
        private int Cooldown;
        private WebSocket Socket;
        private System.Timers.Timer HeartbeatTimer2;
        private string FeedBaseUrl;
        /// <summary>
        /// start connects to this URL, so it must be set before start is called.
        /// </summary>
        private string FeedUrl;
        private List<OrderGateway.OrderItem> PendingQuotes;
        private List<Orders> OpenOrders;
        private bool HedgeEnabled;
        private bool IsAutoScroll;
        private bool IsTrading;
        private bool IsStarted;
        private List<string> TradableSymbols;
        private List<string> QuoteSymbols;

        /// <summary>
        /// Returns the resource string for id typed as object; each caller here casts it back to
        /// string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object BoxInt(int id)
        {
            return Resources2.ResourceStrings.RYVJr5LpfR(id);
        }

        /// <summary>
        /// Fixes the file paths beside the executable and fills the settings controls from
        /// settings.ini, logging the settings path last.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Form1_Load(object sender, EventArgs e)
        {
            // The log file takes the name Savelog rolls over to, with counter 0.
            LogFile = LogFileName();
            // Application.StartupPath puts the settings, state and sound files in the executable's
            // folder.
            SettingsFile = Path.Combine(Application.StartupPath, "settings.ini");
            StateFile = Path.Combine(Application.StartupPath, "state.ini");
            TakeProfitSound = Path.Combine(Application.StartupPath, "tp.wav");
            StopLossSound = Path.Combine(Application.StartupPath, "sl.wav");
            TradableSymbols = new List<string>();
            QuoteSymbols = new List<string>();

            // The keys as LoadAsync writes them; the two encrypted ones with the arguments it gives
            // Shifrovka.
            string Str(int id) => Resources2.ResourceStrings.Get(id);
            // One builder is reused for all four reads. Each read clears it first, so no earlier
            // value carries over, and at most 254 characters come back.
            StringBuilder value = new StringBuilder(255);
            Win32.GetPrivateProfileString(Str(876), Str(896), "", value, 255, SettingsFile);
            ApiKeyTextBox.Text = DeShifrovka(value.ToString(), Str(912), Str(932), 2, Str(944), 256);
            Win32.GetPrivateProfileString(Str(876), Str(980), "", value, 255, SettingsFile);
            SymbolTextBox.Text = DeShifrovka(value.ToString(), Str(912), Str(932), 2, Str(944), 256);
            Win32.GetPrivateProfileString(Str(876), Str(996), "", value, 255, SettingsFile);
            // The secret is read as stored, with no decryption.
            ApiSecretTextBox.Text = value.ToString();
            Win32.GetPrivateProfileString(Str(1014), Str(1028), "", value, 255, SettingsFile);
            // Checked only when the stored text equals resource string 1052 exactly; any other
            // text leaves it unchecked.
            HedgeCheckBox.Checked = value.ToString() == Str(1052);
            Savelog("Settings: " + SettingsFile + Str(532), Color.Black);
        }

        /// <summary>
        /// DeShifrovka's encrypting mirror: the same parameters, the text encrypted as UTF-8 and
        /// returned as Base64; "" for an empty text or on failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Shifrovka(string plainText, string sol = "SALT_PLACEHOLDER", string cryptographicAlgorithm = "SHA1", int passIter = 2, string initVec = "IV_PLACEHOLDER16", int keySize = 256)
        {
            // A null or empty text returns "" before any key is derived.
            if (string.IsNullOrEmpty(plainText))
                return "";
            try
            {
                // The IV's ASCII bytes must number 16 to fit Rijndael's default 128-bit block; any
                // other length throws into the catch.
                byte[] rgbIV = Encoding.ASCII.GetBytes(initVec);
                byte[] salt = Encoding.ASCII.GetBytes(sol);
                // PasswordDeriveBytes derives the key from resource string 2328 with the salt,
                // hash name and iteration count. keySize 256 gives 256 / 8 = 32 bytes; a size
                // Rijndael does not accept throws into the catch.
                byte[] rgbKey = new PasswordDeriveBytes((string)BoxInt(2328), salt, cryptographicAlgorithm, passIter).GetBytes(keySize / 8);
                // CBC with the default PKCS7 padding rounds the output up to whole 16-byte blocks:
                // 5 bytes of text give 16 bytes, which is 24 Base64 characters.
                using (RijndaelManaged rijndaelManaged = new RijndaelManaged { Mode = CipherMode.CBC })
                using (ICryptoTransform transform = rijndaelManaged.CreateEncryptor(rgbKey, rgbIV))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                    return Convert.ToBase64String(transform.TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
            catch (Exception e)
            {
                // The error is shown to the user and "" is returned, the same result as for an
                // empty text.
                MessageBox.Show(e.Source + (string)BoxInt(532) + e.Message, (string)BoxInt(2352));
                return "";
            }
        }

        // Per the note in onReceiveBitmex: the bid text is used as the ask and the ask as the bid.
        private static object GetQuoteSymbol(Quote quote) => quote.Symbol;
        private static object GetQuoteBidPrice(Quote quote) => quote.BidPrice;
        private static object GetQuoteBuyPrice(Quote quote) => quote.AskPrice;

        /// <summary>
        /// Opens the quote feed on FeedUrl and opens the feed gate.
        /// </summary>
        private void start()
        {
            Socket = new WebSocket(FeedUrl);
            Socket.OnError += OnSocketError;
            Socket.OnOpen += OnSocketOpened;
            Socket.OnClose += OnSocketClosed;
            // Each text message goes straight to onReceiveBitmex; the other three handlers only
            // log.
            Socket.OnMessage += OnSocketMessage;
            Socket.Connect();
            // The gate opens only after the blocking Connect returns, so messages that arrive
            // during the handshake meet a closed gate.
            IsFeedOpen = true;
        }

        private void Disconnect()
        {
            // Before start has run there is no socket, and nothing happens; the feed gate is not
            // closed here.
            if (Socket != null)
                Socket.Close();
        }

        private void OnSocketOpened(object sender, EventArgs e)
        {
            // Each feed event is logged with resource string 532 appended: blue for open, red for
            // errors and black for close.
            Savelog("Feed connected." + (string)BoxInt(532), Color.Blue);
        }

        private void OnSocketError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            Savelog("Feed error: " + e.Message + (string)BoxInt(532), Color.Red);
        }

        private void OnSocketClosed(object sender, CloseEventArgs e)
        {
            Savelog("Feed closed: " + e.Code + " " + e.Reason + (string)BoxInt(532), Color.Black);
        }

        private void OnSocketMessage(object sender, MessageEventArgs e)
        {
            onReceiveBitmex(e.Data);
        }

        /// <summary>
        /// The trial check: true only while the exchange's time (Unix milliseconds) is before the
        /// expiry in LastHeartbeat2; false on any failure.
        /// </summary>
        private async Task<bool> RunHedgeLoopAsync()
        {
            try
            {
                // The gateway returns the exchange's time as text, which the next line reads as
                // Unix milliseconds.
                string serverTime = await OrderGateway.GetServerTimeAsync();
                // The milliseconds are added to the Unix epoch in UTC and shifted to local time
                // for the comparison with LastHeartbeat2; for example, 86400000 gives one day
                // after the epoch. double.Parse follows the current culture.
                DateTime now = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(double.Parse(serverTime)).ToLocalTime();
                return now < LastHeartbeat2;
            }
            catch
            {
                // A failed request or an unparsable time returns false, the same result as expiry.
                return false;
            }
        }

        /// <summary>
        /// Writes rows as the start reads them back: the main entry as "name#size" and the others
        /// as "name#size*…".
        /// </summary>
        private void SaveRows(Dictionary<string, int> rows, string main, int section, int mainKey, int rowsKey)
        {
            // With rows A 3, B 2 and C 1 and main B, the main key gets "B#2" and the other key
            // gets "A#3*C#1*", in the dictionary's order with a trailing star. A main absent from
            // rows writes an empty main key.
            string mainRow = "";
            string otherRows = "";
            foreach (KeyValuePair<string, int> row in rows)
            {
                if (row.Key == main)
                    mainRow = row.Key + "#" + row.Value;
                else
                    otherRows += row.Key + "#" + row.Value + "*";
            }
            Win32.WritePrivateProfileString(Resources2.ResourceStrings.Get(section), Resources2.ResourceStrings.Get(mainKey), mainRow, StateFile);
            Win32.WritePrivateProfileString(Resources2.ResourceStrings.Get(section), Resources2.ResourceStrings.Get(rowsKey), otherRows, StateFile);
        }

        /// <summary>
        /// Saves the leg sizes that StartButton_Click restores, and MinSpread.
        /// </summary>
        private sealed class AsyncSaveHandler : IAsyncStateMachine
        {
            public Form1 owner;
            public object sender;
            public EventArgs Args;
            public AsyncVoidMethodBuilder builder;
            public int state;

            /// <summary>
            /// Runs to the end in one call, since nothing is awaited; state -2 marks the machine
            /// finished before the builder is told.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    owner.SaveRows(owner.LegSizes, owner.MainSymbol, 2198, 2224, 2212);
                    // MinSpread.ToString() follows the current culture, so 0.5 may be written as
                    // "0,5".
                    Win32.WritePrivateProfileString(Resources2.ResourceStrings.Get(2198), Resources2.ResourceStrings.Get(2238), owner.MinSpread.ToString(), owner.StateFile);
                }
                catch (Exception ex)
                {
                    state = -2;
                    // For an async void method, the builder raises the exception on the captured
                    // synchronization context instead of returning it.
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Walks OpenHedgeSizes and saves the open hedge under the keys the start reads into
        /// Exchange and OpenHedgeSizes.
        /// </summary>
        private sealed class DictionaryWalker : IAsyncStateMachine
        {
            public Form1 owner;
            public object sender;
            public EventArgs Args;
            public AsyncVoidMethodBuilder builder;
            public int state;

            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    // Exchange picks which entry goes under the main key; the section and keys are
                    // resource ids 10820, 10918 and 10940.
                    owner.SaveRows(owner.OpenHedgeSizes, owner.Exchange, 10820, 10918, 10940);
                }
                catch (Exception ex)
                {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        private sealed partial class ClickHandlerStateMachine
        {
            /// <summary>
            /// Fields kept between the click handler's awaits: the loop index, the order awaiter
            /// and its results, and the dictionary enumerator with its current entry.
            /// </summary>
            public Form1 Owner;
            public object sender;
            public EventArgs Args;
            public AsyncVoidMethodBuilder Builder;
            public int State;
            private int index;
            private TaskAwaiter<OrderGateway.OrderResult> awaiter;
            private OrderGateway.OrderResult loaded;
            private OrderGateway.OrderResult current;
            private OrderGateway.OrderResult completedQuote;
            private Dictionary<string, int>.Enumerator dictEnumerator;
            private KeyValuePair<string, int> currentEntry;
        }

        /// <summary>
        /// A managed stand-in for kernel32's INI calls (absent under Mono), with their signatures:
        /// a missing key gives the default, and a value longer than size - 1 is cut.
        /// </summary>
        public static class Win32
        {
            public static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
            {
                // The default stands when the file is missing or the key is not found.
                string value = def;
                if (File.Exists(filePath))
                {
                    List<string> lines = new List<string>(File.ReadAllLines(filePath));
                    int line = FindKey(lines, section, key, out _);
                    if (line >= 0)
                        value = lines[line].Substring(lines[line].IndexOf('=') + 1).Trim();
                }
                // size counts room for a terminator, as in the Windows call: size 255 keeps at
                // most 254 characters, and Math.Max turns size 0 into an empty value.
                if (value.Length > size - 1)
                    value = value.Substring(0, Math.Max(size - 1, 0));
                retVal.Clear().Append(value);
                return value.Length;
            }

            public static long WritePrivateProfileString(string section, string key, string val, string filePath)
            {
                try
                {
                    List<string> lines = File.Exists(filePath) ? new List<string>(File.ReadAllLines(filePath)) : new List<string>();
                    int line = FindKey(lines, section, key, out int sectionEnd);
                    if (line >= 0)
                        lines[line] = key + "=" + val;
                    else if (sectionEnd >= 0)
                        lines.Insert(sectionEnd, key + "=" + val);
                    else
                        lines.AddRange(new string[] { "[" + section + "]", key + "=" + val });
                    File.WriteAllLines(filePath, lines);
                    return 1;
                }
                catch
                {
                    return 0;
                }
            }

            // The line of the key in the section, or -1; sectionEnd is where a new key goes (-1
            // when there is no such section). Names match without regard to case, as in Windows.
            private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
            {
                sectionEnd = -1;
                bool inSection = false;
                for (int i = 0; i < lines.Count; i++)
                {
                    string text = lines[i].Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        // Reaching a header after the matching section ends the search, so only
                        // the first section of that name is searched.
                        if (inSection)
                            return -1;
                        inSection = string.Equals(text.Substring(1, text.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                        if (inSection)
                            sectionEnd = i + 1;
                    }
                    else if (inSection)
                    {
                        int eq = text.IndexOf('=');
                        // eq > 0 keeps a line that starts with '=' from matching. Names are
                        // compared trimmed, so "  Key  =1" matches "key".
                        if (eq > 0 && string.Equals(text.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                            return i;
                        if (text.Length > 0)
                            sectionEnd = i + 1;
                    }
                }
                return -1;
            }
        }
    }
}
