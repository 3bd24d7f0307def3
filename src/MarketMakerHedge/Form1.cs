/*
 * Receives quote messages from a market-data feed, keeps the latest bid and ask for each
 * subscribed symbol, and shows them in a grid. It also writes a colour-coded log to a rolling file
 * and to an on-screen box. onReceiveBitmex filters and deserializes each message, stores the
 * prices in BidPriceBySymbol and AskPriceBySymbol, and pushes the raw strings to QuotesGrid
 * through SetGrid. While the feed is open, any failure is logged through Savelog. SetGrid and
 * Savelog call themselves again on the UI thread when reached from another thread, so the feed
 * handler can run off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Gives each field a starting value and creates the empty dictionaries and lists that the
        /// quote handler writes into, then calls InitializeComponent to build the form's controls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Form1()
        {
            LogFile = "";
            SettingsFile = "";
            StateFile = "";
            DataFile = "";
            SecondDataFile = "";
            TakeProfitSound = "";
            StopLossSound = "";
            IsConnected = false;
            IsRunning = false;
            LogFileCounter = 0;
            // This is the second character of 1.2 formatted in the current culture, which is that
            // culture's decimal separator (for example '.' or ','); onReceiveBitmex rewrites
            // prices with it so double.Parse reads them correctly.
            Separator = (1.2).ToString()[1];
            IsFeedOpen = false;
            FeedHistory = "";
            BandStatus = "";
            MaxChartPoints = 0;
            MaxReconnectAttempts = 0;
            LastHeartbeat = DateTime.Now;
            IsAuthenticated = false;
            HtDProfqlT = false;
            BandWidth = 0d;
            AskPrice2 = 0d;
            Leverage = 0;
            MinSpread = 0d;
            IsBuySide = false;
            IsSellSide = false;
            IsFlat = false;
            ExchangeUrl = "";
            Instrument = "";
            Currency = "";
            IsOrderPending = false;
            MainSymbol = "";
            Exchange = "";
            LastTradeSize = "";
            HasOpenHedge = false;
            LastHeartbeat2 = new DateTime(2018, 3, 26);
            GridRowBySymbol = new Dictionary<string, int>();
            BidPriceBySymbol = new Dictionary<string, double>();
            AskPriceBySymbol = new Dictionary<string, double>();
            UpperBand = new Dictionary<string, double>();
            LowerBand = new Dictionary<string, double>();
            MBYPRM1qB5 = new List<string>();
            SubscribedChannels = new List<string>();
            LegSizes = new Dictionary<string, int>();
            OpenHedgeSizes = new Dictionary<string, int>();
            LastPriceBySymbol = new Dictionary<string, double>();
            HedgeRatio = 0d;
            MaxOrderPrice = 0d;
            HedgeRatio2 = 0d;
            OrderCounter = 0;
            c7xPgopTIJ = false;
            IsAskFilled = false;
            IsMarginOk = false;
            IsPositionOpen = false;
            IsReady = false;
            BidRowCount = 0;
            AskRowCount = 0;
            MaxPositionSize = 0d;
            StepIndex = 0;
            PnlTotal = 0d;
            IsLoggedIn = false;
            IsDebugMode = false;
            PrimaryKey = 758909;
            Cooldown = 1265445;
            Socket = null;
            // The timer has a 2000 ms interval.
            HeartbeatTimer2 = new System.Timers.Timer(2000d);
            FeedBaseUrl = (string)BoxInt(682);
            FeedUrl = "";
            PendingQuotes = new List<App.Trading.OrderGateway.OrderItem>();
            OpenOrders = new List<Orders>();
            components = null;
            InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void onReceiveBitmex(string msg)
        {
            // Messages are dropped until IsFeedOpen is set. The catch checks it again, so nothing
            // is logged once it has been cleared.
            if (!IsFeedOpen)
                return;
            try
            {
                // A message that contains either of these two markers is ignored outright.
                if (msg.Contains((string)BoxInt(398)))
                    return;
                if (msg.Contains((string)BoxInt(412)))
                    return;
                // A message must also contain both of these markers to be parsed; any other
                // message returns silently.
                if (!msg.Contains((string)BoxInt(430)))
                    return;
                if (!msg.Contains((string)BoxInt(444)))
                    return;

                // The resource prefix and suffix wrap the raw message so it deserializes as a list
                // of QuoteFull. Only the last entry's last data item is used, so earlier quotes in
                // a batch are dropped, and an empty list or data array throws into the catch.
                var quotes = JsonConvert.DeserializeObject<List<QuoteFull>>(string.Concat(Resources2.ResourceStrings.GetString(460), msg, (string)BoxInt(466)));
                var lastQuote = quotes[quotes.Count - 1];
                var item = lastQuote.data[lastQuote.data.Length - 1];
                var symbol = (string)GetQuoteSymbol(item);

                // Quotes for symbols that are not in SubscribedChannels are parsed but never
                // stored.
                if (SubscribedChannels != null && SubscribedChannels.Contains(symbol))
                {
                    var bid = (string)GetQuoteBuyPrice(item);
                    var ask = (string)GetQuoteBidPrice(item);
                    // Every '.' and ',' becomes ',' and then Separator: "6543.5" turns into
                    // "6543,5" under a comma culture and back to "6543.5" under a dot culture
                    // before parsing.
                    BidPriceBySymbol[symbol] = double.Parse(bid.Replace('.', ',').Replace(',', Separator));
                    AskPriceBySymbol[symbol] = double.Parse(ask.Replace('.', ',').Replace(',', Separator));
                    // GridRowBySymbol is read here as the grid row for the symbol. A subscribed
                    // symbol with no entry throws KeyNotFoundException, which the catch below
                    // logs.
                    SetGrid(1, GridRowBySymbol[symbol], ask);
                    // Column 1 gets the ask string and column 2 the bid string, exactly as
                    // received, not the parsed numbers.
                    SetGrid(2, GridRowBySymbol[symbol], bid);
                }
            }
            catch (Exception ex)
            {
                if (IsFeedOpen)
                {
                    // The entry is logged in red and holds the raw message and the exception text.
                    Savelog(string.Concat((string)BoxInt(472), msg, (string)BoxInt(532), ex.Message, (string)BoxInt(532)), Color.Red);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Savelog(string tolog, Color color)
        {
            if (InvokeRequired)
            {
                // Runs the same call on the UI thread with the same arguments; Invoke waits until
                // that call finishes.
                Invoke(new SavelogDelegate(Savelog), new object[] { tolog, color });
                return;
            }

            // LogFile holds the log file path here. A file over 5,000,000 bytes triggers a new
            // dated name with a higher counter; a file that does not exist yet is never rolled.
            var logFile = new FileInfo(LogFile);
            if (logFile.Exists && logFile.Length > 5000000L)
            {
                LogFileCounter++;
                // The new name is built from today's date and the incremented counter, so a second
                // roll-over on the same day still gets its own file.
                LogFile = LogFileName();
            }

            try
            {
                tolog = string.Concat(DateTime.Now.ToString(), (string)BoxInt(578), tolog);
                // Any failure while writing the file is swallowed, so the line still reaches
                // LogBox.
                if (!File.Exists(LogFile))
                    File.WriteAllText(LogFile, tolog, Encoding.UTF8);
                else
                    File.AppendAllText(LogFile, tolog, Encoding.UTF8);
            }
            catch { }

            LogBox.SelectionColor = color;
            LogBox.AppendText(tolog);
            LogBox.ScrollToCaret();
            // Once the box passes 1000 lines it is cleared and restarted with a fixed resource
            // text, while the file keeps every line.
            if (LogBox.Lines.Length > 1000)
            {
                LogBox.Clear();
                LogBox.AppendText(Resources2.ResourceStrings.GetString(586));
            }
        }

        /// <summary>
        /// The dated log file in the start-up folder, numbered by the roll-over counter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string LogFileName()
        {
            // Month and day are not zero-padded, so single-digit values give one-digit parts in
            // the name.
            return string.Concat(
                Application.StartupPath,
                (string)BoxInt(538),
                DateTime.Now.Year.ToString(),
                (string)BoxInt(554),
                DateTime.Now.Month.ToString(),
                (string)BoxInt(554),
                DateTime.Now.Day.ToString(),
                Resources2.ResourceStrings.GetString(560),
                LogFileCounter.ToString(),
                (string)BoxInt(566));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetGrid(int col, int row, string quote)
        {
            if (InvokeRequired)
            {
                // SetGrid makes the same thread hop as Savelog, so QuotesGrid is only changed on
                // the UI thread.
                Invoke(new SetGridDelegate(SetGrid), new object[] { col, row, quote });
                return;
            }
            // row must be an existing grid row or the indexer throws; when the call comes from
            // onReceiveBitmex, that exception is caught and logged.
            QuotesGrid.Rows[row].Cells[col].Value = quote;
        }
    }
}
