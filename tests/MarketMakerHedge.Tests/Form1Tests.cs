/*
 * Drives a live Form1 through its private fields, controls and handlers, and checks what lands in
 * the log box, the grids, the chart and the INI files. Each test gets the form from Run and sets
 * the shared state a handler reads, such as LegSizes, SubscribedChannels, the price and band
 * dictionaries or PnlTotal. It then fires the handler through Raise or Call, or calls a public
 * method directly. Calls that go out to the exchange are answered by an Exchange, which serves
 * either a fixed reply or one chosen from the request text. Asynchronous work is waited on with
 * Pump and a condition on the form's state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using App.Trading;
using WebSocketSharp;
using Xunit;
using static MarketMakerHedge.Tests.Priv;
using static MarketMakerHedge.Tests.Ui;

namespace MarketMakerHedge.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// Lot size 1 for both symbols, so order quantities built in these tests reach the log
        /// uncut.
        /// </summary>
        private const string Instruments = "[{\"symbol\":\"XBTUSD\",\"lotSize\":1,\"tickSize\":0.5},{\"symbol\":\"ETHUSD\",\"lotSize\":1,\"tickSize\":0.05}]";

        /// <summary>
        /// Returns "" when the key is missing, because "" is the default passed in. Values longer
        /// than the 255-character buffer are cut.
        /// </summary>
        private static string Read(string file, int section, int key)
        {
            StringBuilder value = new StringBuilder(255);
            Form1.Win32.GetPrivateProfileString(S(section), S(key), "", value, 255, file);
            return value.ToString();
        }

        /// <summary>
        /// Sets up legs without going through Start. The first name becomes the main symbol and
        /// every name is subscribed. Each size is the name's length minus 3, so "XBTUSD" and
        /// "ETHUSD" both get 6 - 3 = 3, which is the 3 that later tests expect in sells and saved
        /// rows.
        /// </summary>
        private static void Legs(Form1 form, params string[] names)
        {
            Set(form, "MainSymbol", names[0]);
            Set(form, "SubscribedChannels", names.ToList());
            Set(form, "LegSizes", names.ToDictionary(name => name, name => name.Length - 3));
        }

        [Fact]
        public void StartOpensTheWindowWithItsControlsAndAFirstLogLine()
        {
            Run(form =>
            {
                Assert.True(form.Visible);
                // Later tests read rows 3 and 6 to 9 of this grid, so at least 10 rows must exist
                // from start-up.
                Assert.Equal(10, Control<DataGridView>(form, "StatusGrid").Rows.Count);
                Assert.Equal(3, Control<DataGridView>(form, "QuotesGrid").Columns.Count);
                Assert.Equal(2, Control<Chart>(form, "PriceChart").Series.Count);
                Assert.False(Control<GroupBox>(form, "SettingsGroup").Enabled);
                Assert.True(Control<Button>(form, "ConnectButton").Enabled);
                // Start-up writes this line both to the log box and to LogFile, so both are
                // checked.
                string line = "Settings: " + Path.Combine(Application.StartupPath, "settings.ini") + S(532);
                Assert.Contains(line, Log(form));
                Assert.Contains(line, File.ReadAllText(Get<string>(form, "LogFile")));
            }, keepPaths: true);
        }

        [Fact]
        public void SavelogWritesFileAndBoxAndRollsOverPastTheLimit()
        {
            Run(form =>
            {
                // GetTempFileName creates the file, and deleting it lets Savelog create it, so the
                // file holds only what Savelog writes.
                string log = Path.GetTempFileName();
                File.Delete(log);
                Set(form, "LogFile", log);
                form.Savelog("first", Color.Black);
                Assert.EndsWith(S(578) + "first", File.ReadAllText(log));
                Assert.EndsWith("first", Log(form));
                // A file of 5000001 characters is past the size limit. The next Savelog therefore
                // moves LogFile to a name built from the start-up folder, today's date and the
                // counter 1, and writes "second" there.
                File.WriteAllText(log, new string('x', 5000001));
                form.Savelog("second", Color.Red);
                DateTime now = DateTime.Now;
                string next = string.Concat(Application.StartupPath, S(538), now.Year, S(554), now.Month, S(554), now.Day, S(560), "1", S(566));
                Assert.Equal(next, Get<string>(form, "LogFile"));
                Assert.EndsWith("second", File.ReadAllText(next));
                File.Delete(log);
            });
        }

        [Fact]
        public void ConnectWithEmptyKeysLogsAndWritesNothing()
        {
            Run(form =>
            {
                // With both key boxes empty, Connect only logs. No settings file is written and
                // the settings group stays disabled.
                Control<Button>(form, "ConnectButton").PerformClick();
                Pump(() => Log(form).Contains(S(8534)));
                Assert.False(File.Exists(Get<string>(form, "SettingsFile")));
                Assert.False(Control<GroupBox>(form, "SettingsGroup").Enabled);
            });
        }

        [Fact]
        public void LicenceAndTrialChecksRefuse()
        {
            // A UriFormatException raised while building the licence request counts as a refusal,
            // the same as a false result.
            bool licensed;
            try
            {
                licensed = Security.isAuthorized("licence", S(9290), "wallet", out string note);
            }
            catch (UriFormatException)
            {
                licensed = false;
            }
            Assert.False(licensed);
            // Current UTC time in Unix milliseconds, the form of the timestamp the fake server
            // reply carries.
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            Run(form =>
            {
                using (new Exchange("{\"timestamp\":" + now + "}"))
                {
                    // With the server clock at now and LastHeartbeat2 a day earlier,
                    // RunHedgeLoopAsync must complete with false.
                    Set(form, "LastHeartbeat2", DateTime.Now.AddDays(-1));
                    Task<bool> expired = (Task<bool>)Call(form, "RunHedgeLoopAsync");
                    Pump(() => expired.IsCompleted);
                    Assert.False(expired.Result);
                }
                // With LastHeartbeat2 thirty days ahead, the date does not stop the loop. The
                // false here comes from the S(7206)-prefixed reply, which OrderGatewayTests also
                // treats as an error.
                using (new Exchange(S(7206) + "{}"))
                {
                    Set(form, "LastHeartbeat2", DateTime.Now.AddDays(30));
                    Task<bool> failed = (Task<bool>)Call(form, "RunHedgeLoopAsync");
                    Pump(() => failed.IsCompleted);
                    Assert.False(failed.Result);
                }
            });
        }

        [Fact]
        public void LoadReadsTheSavedLicenceAndHedgeFlag()
        {
            string settings = Path.Combine(Application.StartupPath, "settings.ini");
            try
            {
                // Written before Run, so the form's load finds them. The licence goes to
                // ApiSecretTextBox, ApiKeyTextBox stays empty, and the S(1052) flag ticks
                // HedgeCheckBox.
                Form1.Win32.WritePrivateProfileString(S(876), S(996), "licence-1", settings);
                Form1.Win32.WritePrivateProfileString(S(1014), S(1028), S(1052), settings);
                Run(form =>
                {
                    Assert.Equal("licence-1", Control<TextBox>(form, "ApiSecretTextBox").Text);
                    Assert.True(Control<CheckBox>(form, "HedgeCheckBox").Checked);
                    Assert.Equal("", Control<TextBox>(form, "ApiKeyTextBox").Text);
                }, keepPaths: true);
            }
            finally
            {
                // Deleted so the saved licence and flag do not carry over into later tests.
                File.Delete(settings);
            }
        }

        /// <summary>
        /// Picks XBTUSD as the main leg and ETHUSD as leg 2, and points the feed at the fake
        /// exchange's websocket address. The saved rows and minimum spread must be in the state
        /// file before the click, because Start reads them back under these keys.
        /// </summary>
        private static void ClickStart(Form1 form, Exchange exchange, string savedMain, string savedRows)
        {
            Control<ComboBox>(form, "MainLegComboBox").Items.Add("XBTUSD");
            Control<ComboBox>(form, "MainLegComboBox").SelectedIndex = 0;
            Control<ComboBox>(form, "Leg2ComboBox").Items.Add("ETHUSD");
            Control<ComboBox>(form, "Leg2ComboBox").SelectedIndex = 0;
            Set(form, "FeedBaseUrl", exchange.Address.Replace("http", "ws") + "feed");
            string state = Get<string>(form, "StateFile");
            Form1.Win32.WritePrivateProfileString(S(2198), S(2224), savedMain, state);
            Form1.Win32.WritePrivateProfileString(S(2198), S(2212), savedRows, state);
            // Formatted with the current culture, the same way the form writes this key (see
            // SavedLegSizesAndOpenHedgeLandUnderTheKeysTheStartReads).
            Form1.Win32.WritePrivateProfileString(S(2198), S(2238), (0.5).ToString(), state);
            Raise(form, "StartButton");
        }

        private static string StartReply(string request)
        {
            // Routes by request text. Requests containing S(7640) get the instrument list,
            // position requests get S(7504), and anything else gets an empty array.
            return request.Contains(S(7640)) ? Instruments : request.Contains("/position") ? S(7504) : "[]";
        }

        [Fact]
        public void StartTradingBuildsTheLegsSubscribesAndRestoresSavedSizes()
        {
            Run(form =>
            {
                using (Exchange exchange = new Exchange(StartReply))
                {
                    // The saved rows carry the start's own marker lookup, as its check requires.
                    Control<GroupBox>(form, "OrdersGroup").Enabled = true;
                    // With this box ticked, Start writes a data file with a header per leg. Its
                    // content is checked and the file deleted below.
                    Control<CheckBox>(form, "DataFileCheckBox").Checked = true;
                    ClickStart(form, exchange, "XBTUSD#3#" + S(10960), "ETHUSD#2#" + S(10960) + "*");
                    // PnlTotal reaching -100 is the point after which these checks are made.
                    Pump(() => Get<double>(form, "PnlTotal") == -100d);
                    string dataFile = Get<string>(form, "DataFile");
                    Assert.Equal(string.Concat(S(2250), "XBTUSD", S(11232), "XBTUSD", S(11250), S(2250), "ETHUSD", S(11232), "ETHUSD", S(11250), S(532)), File.ReadAllText(dataFile));
                    File.Delete(dataFile);
                    Assert.Equal(new[] { "XBTUSD", "ETHUSD" }, Get<List<string>>(form, "SubscribedChannels"));
                    Assert.Equal(new object[] { "XBTUSD", "ETHUSD" }, Control<DataGridView>(form, "QuotesGrid").Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value));
                    Assert.Equal(Get<string>(form, "FeedBaseUrl") + S(11460) + "XBTUSD" + S(11476) + "ETHUSD", Get<string>(form, "FeedUrl"));
                    Assert.NotNull(Get<WebSocket>(form, "Socket"));
                    Assert.True(Get<bool>(form, "IsFeedOpen"));
                    // Sizes 3 and 2 come from the "#3#" and "#2#" in the saved main row and saved
                    // rows.
                    Assert.Equal(new Dictionary<string, int> { { "XBTUSD", 3 }, { "ETHUSD", 2 } }, Get<Dictionary<string, int>>(form, "LegSizes"));
                    Assert.Equal(0.5d, Get<double>(form, "MinSpread"));
                    Assert.Contains(S(11940), Log(form));
                    Assert.True(Control<System.Windows.Forms.Timer>(form, "HeartbeatTimer").Enabled);
                    Assert.True(Control<Button>(form, "ResetButton").Enabled);
                    // Start also leaves S(8626) in the settings file under these keys.
                    Assert.Equal(S(8626), Read(Get<string>(form, "SettingsFile"), 1014, 9886));
                }
            });
        }

        [Fact]
        public void StartStopsAtABadSavedRowAndMarksUnknownLegs()
        {
            Run(form =>
            {
                using (Exchange exchange = new Exchange(StartReply))
                {
                    // "x" where the size belongs stops Start. The log names the bad value and the
                    // heartbeat timer is never enabled.
                    ClickStart(form, exchange, "XBTUSD#x#" + S(10960), "");
                    Pump(() => Log(form).Contains(S(10966) + "x"));
                    Assert.False(Control<System.Windows.Forms.Timer>(form, "HeartbeatTimer").Enabled);
                }
            });
            Run(form =>
            {
                using (Exchange exchange = new Exchange(StartReply))
                {
                    // ADAZ is not in the instrument list, so Start logs it as unknown and sets
                    // IsOrderPending.
                    ClickStart(form, exchange, "XBTUSD#3#" + S(10960), "ADAZ#2#" + S(10960) + "*");
                    Pump(() => Get<double>(form, "PnlTotal") == -100d);
                    Assert.Contains(S(11706) + "ADAZ", Log(form));
                    Assert.True(Get<bool>(form, "IsOrderPending"));
                }
            });
        }

        [Fact]
        public void QuoteFeedDropsMessagesWhileTheGateIsClosed()
        {
            Run(form =>
            {
                Legs(form, "XBTUSD");
                // A quote for the subscribed XBTUSD, followed by the two suffixes the handler
                // receives with it.
                string message = "{\"table\":\"quote\",\"data\":[{\"symbol\":\"XBTUSD\",\"bidPrice\":\"1\",\"askPrice\":\"2\"}]}" + S(430) + S(444);
                string before = Log(form);
                // IsFeedOpen is still false, so the message must leave the log unchanged. Once it
                // is true, the same message is logged behind S(472).
                form.onReceiveBitmex(message);
                Assert.Equal(before, Log(form));
                Set(form, "IsFeedOpen", true);
                form.onReceiveBitmex(message);
                Assert.Contains(S(472) + message, Log(form));
            });
        }

        [Fact]
        public void WatchdogTrimsItsHistoryAndBandStatusMarksLegsOutsideTheBand()
        {
            Run(form =>
            {
                // Port 9 on the loopback address gives a socket object that is never opened.
                Set(form, "Socket", new WebSocket("ws://127.0.0.1:9/"));
                DataGridView grid = Control<DataGridView>(form, "StatusGrid");
                Raise(form, "HeartbeatTimer");
                // With no legs, row 7 shows S(1946). With bids but no asks, it shows S(1982).
                Assert.Equal(S(1946), grid.Rows[7].Cells[1].Value);
                Legs(form, "XBTUSD", "ETHUSD");
                Set(form, "BidPriceBySymbol", new Dictionary<string, double> { { "XBTUSD", 99d }, { "ETHUSD", 199d } });
                Raise(form, "HeartbeatTimer");
                Assert.Equal(S(1982), grid.Rows[7].Cells[1].Value);
                Set(form, "AskPriceBySymbol", new Dictionary<string, double> { { "XBTUSD", 101d }, { "ETHUSD", 201d } });
                Set(form, "UpperBand", new Dictionary<string, double> { { "XBTUSD", 110d }, { "ETHUSD", 110d } });
                Set(form, "LowerBand", new Dictionary<string, double> { { "XBTUSD", 90d }, { "ETHUSD", 90d } });
                Raise(form, "HeartbeatTimer");
                // Each tick adds one S(1510) to row 6, including the first tick with no legs, so
                // three ticks show three.
                Assert.Equal(S(1510) + S(1510) + S(1510), grid.Rows[6].Cells[1].Value);
                // XBTUSD at 99/101 lies inside the 90 to 110 band, while ETHUSD at 199/201 is
                // above 110, so only "ETH" is named.
                Assert.Equal(S(1516) + S(2024) + "ETH" + S(2032), grid.Rows[7].Cells[1].Value);
                Raise(form, "HeartbeatTimer");
                string history = S(1510) + S(1510) + S(1510) + S(1510);
                // After a fourth tick, FeedHistory holds only the last of the four entries, so the
                // history is cut back rather than growing.
                Assert.Equal(history.Substring(history.Length - 1), Get<string>(form, "FeedHistory"));
            });
        }

        [Fact]
        public void MarketStatsSetsTheBandsFromDailyCandles()
        {
            StringBuilder candles = new StringBuilder("[");
            // 51 candles with high 105 and low 100. The close is 99 + min(i, 2), which gives 99,
            // then 100, then 101 for the remaining 49.
            for (int i = 0; i < 51; i++)
                candles.Append(i == 0 ? "" : ",").Append("{\"timestamp\":\"2026-01-01T00:00:00Z\",\"high\":105,\"low\":100,\"close\":" + (99 + Math.Min(i, 2)) + "}");
            Run(form =>
            {
                using (new Exchange(candles.Append("]").ToString()))
                {
                    Legs(form, "XBTUSD");
                    // Bands start at 0 so the values checked below can only come from this run.
                    Set(form, "UpperBand", new Dictionary<string, double> { { "XBTUSD", 0d } });
                    Set(form, "LowerBand", new Dictionary<string, double> { { "XBTUSD", 0d } });
                    Set(form, "BandWidth", 2d);
                    // With BandWidth 2 and these candles, the run must set the XBTUSD bands to 110
                    // and 90, to six decimal places.
                    Raise(form, "MarketStatsTimer");
                    Pump(() => !Get<bool>(form, "IsRunning"));
                    Assert.Equal(110d, Get<Dictionary<string, double>>(form, "UpperBand")["XBTUSD"], 6);
                    Assert.Equal(90d, Get<Dictionary<string, double>>(form, "LowerBand")["XBTUSD"], 6);
                    // A restart empties the legs while the candles are on their way: the run throws
                    // and still frees its re-entry guard.
                    Raise(form, "MarketStatsTimer");
                    // Cleared after the raise but before the reply is read. Pump then proves
                    // IsRunning still drops back to false.
                    Get<List<string>>(form, "SubscribedChannels").Clear();
                    Pump(() => !Get<bool>(form, "IsRunning"));
                }
            });
        }

        [Fact]
        public void OpeningTheHedgeSavesItsFlagsAndSellsTheMainLegUnlessAtTheLossLimit()
        {
            Run(form =>
            {
                // PnlTotal -100 is at the loss limit, so the button only logs S(16212) and writes
                // no state file.
                Set(form, "PnlTotal", -100d);
                Raise(form, "OpenHedgeButton");
                Assert.Contains(S(16212), Log(form));
                Assert.False(File.Exists(Get<string>(form, "StateFile")));

                // LotSizes is static and shared by every test, so it is set here. With lot 1 the
                // main leg's size 3 from Legs is sold uncut.
                OrderGateway.LotSizes["XBTUSD"] = 1d;
                Legs(form, "XBTUSD", "ETHUSD");
                Set(form, "BidPriceBySymbol", new Dictionary<string, double> { { "XBTUSD", 100d } });
                Set(form, "PnlTotal", 5d);
                using (new Exchange("{\"orderID\":\"o1\"}"))
                {
                    Raise(form, "OpenHedgeButton");
                    // The signed sell ends with IsAuthenticated false, which marks the handler as
                    // done.
                    Pump(() => !Get<bool>(form, "IsAuthenticated"));
                }
                string state = Get<string>(form, "StateFile");
                // The state section keeps S(1052), two S(8626) flags and the PnlTotal of 5 in
                // current-culture form.
                Assert.Equal(S(1052), Read(state, 10820, 10888));
                Assert.Equal(S(8626), Read(state, 10820, 10874));
                Assert.Equal((5d).ToString(), Read(state, 10820, 10850));
                Assert.Equal(S(8626), Read(state, 10820, 10900));
                // The open-hedge sizes are a copy of the leg sizes at the moment the hedge opens.
                Assert.Equal(Get<Dictionary<string, int>>(form, "LegSizes"), Get<Dictionary<string, int>>(form, "OpenHedgeSizes"));
                // The signed order stops at its hidden content type; the log keeps the sell it built.
                Assert.Contains(S(14048) + string.Concat(S(7016), "XBTUSD", S(7042), S(13104), S(7070), "3", S(7592)), Log(form));
                // The per-second copy of the pass opens the hedge the same way.
                Set(form, "IsFlat", true);
                using (new Exchange("{\"orderID\":\"o1\"}"))
                {
                    Call(form, "RunHedgePass");
                    Pump(() => !Get<bool>(form, "IsAuthenticated"));
                }
                // The pass clears IsFlat once it opens the hedge.
                Assert.False(Get<bool>(form, "IsFlat"));
            });
        }

        [Fact]
        public void SavedLegSizesAndOpenHedgeLandUnderTheKeysTheStartReads()
        {
            Run(form =>
            {
                // Legs gives both legs size 3, so the saved values below all carry 3.
                Legs(form, "XBTUSD", "ETHUSD");
                Set(form, "MinSpread", 0.5d);
                Set(form, "Exchange", "XBTUSD");
                Set(form, "OpenHedgeSizes", new Dictionary<string, int> { { "ETHUSD", 4 }, { "XBTUSD", 1 } });
                Raise(form, "LegSizesTimer");
                Raise(form, "OpenHedgeTimer");
                string state = Get<string>(form, "StateFile");
                // The main leg is stored alone under its own key. The rows key holds the other
                // legs, each ending in "*". These are the same section and keys that ClickStart
                // fills for Start to read.
                Assert.Equal("XBTUSD#3", Read(state, 2198, 2224));
                Assert.Equal("ETHUSD#3*", Read(state, 2198, 2212));
                Assert.Equal((0.5d).ToString(), Read(state, 2198, 2238));
                // OpenHedgeSizes lists ETHUSD first, yet the main leg XBTUSD still goes to its own
                // key, with the rest as "*"-ended rows.
                Assert.Equal("XBTUSD#1", Read(state, 10820, 10918));
                Assert.Equal("ETHUSD#4*", Read(state, 10820, 10940));
            });
        }

        [Fact]
        public void CloseAllSellsLongsBuysShortsAndCancelsOpenOrders()
        {
            Run(form =>
            {
                OrderGateway.LotSizes["XBTUSD"] = 1d;
                OrderGateway.LotSizes["ETHUSD"] = 1d;
                Control<GroupBox>(form, "SettingsGroup").Enabled = true;
                // A long of 5 must be sold and a short of -3 bought back. Lot 1 leaves both
                // quantities as they are.
                foreach (var close in new[] { Tuple.Create("[{\"symbol\":\"XBTUSD\",\"currentQty\":5}]", "XBTUSD", "sell", "5"), Tuple.Create("[{\"symbol\":\"ETHUSD\",\"currentQty\":-3}]", "ETHUSD", "buy", "3") })
                {
                    using (new Exchange(close.Item1))
                    {
                        Raise(form, "CloseAllButton");
                        Pump(() => Log(form).Contains("(" + string.Concat(S(7016), close.Item2, S(7042), close.Item3, S(7070), close.Item4, S(7592))));
                    }
                }
                string orders = "[{\"orderID\":\"a\",\"ordStatus\":\"" + S(7512) + "\",\"leavesQty\":1,\"price\":1},{\"orderID\":\"b\",\"ordStatus\":\"" + S(7512) + "\",\"leavesQty\":1,\"price\":1}]";
                // Disabled first, so its coming back on in Pump marks the end of the close-all
                // run.
                Control<Button>(form, "StartButton").Enabled = false;
                using (new Exchange(request => request.Contains("/position") ? S(7504) : orders))
                {
                    Raise(form, "CloseAllButton");
                    Pump(() => Control<Button>(form, "StartButton").Enabled);
                }
                // Counts the cancel log prefix by splitting on it: number of pieces minus one.
                // Each of the two open orders is cancelled once.
                Assert.Equal(2, Log(form).Split(new[] { "●注文取消(" }, StringSplitOptions.None).Length - 1);
                // BaseUrl keeps the last cancel request, for "b", so the orders are cancelled in
                // the order of the reply.
                Assert.StartsWith(S(7246) + "b" + S(7274), (string)OrderGateway.BaseUrl);
            });
        }

        [Fact]
        public void StopHaltsTheTimersAndClearsGridAndChart()
        {
            Run(form =>
            {
                using (new Exchange("[{\"symbol\":\"XBTUSD\",\"currentQty\":2}]"))
                {
                    foreach (string timer in new[] { "HeartbeatTimer", "OpenHedgeTimer", "MarketStatsTimer", "StatusTimer", "LegSizesTimer" })
                        Control<System.Windows.Forms.Timer>(form, timer).Interval = 3600000;
                    foreach (string timer in new[] { "HeartbeatTimer", "OpenHedgeTimer", "MarketStatsTimer", "StatusTimer", "LegSizesTimer" })
                        Control<System.Windows.Forms.Timer>(form, timer).Start();
                    DataGridView grid = Control<DataGridView>(form, "StatusGrid");
                    grid.Rows[3].Cells[1].Value = "x";
                    Set(form, "MaxChartPoints", 5);
                    // The chart gets one point per series, and the grid cell is filled, so that
                    // Stop has something to clear.
                    form.AddPoints(1d, 2d);
                    Raise(form, "StopButton");
                    Assert.All(new[] { "HeartbeatTimer", "OpenHedgeTimer", "MarketStatsTimer", "StatusTimer", "LegSizesTimer" }, timer => Assert.False(Control<System.Windows.Forms.Timer>(form, timer).Enabled));
                    Assert.Null(grid.Rows[3].Cells[1].Value);
                    Assert.Equal(0, Control<Chart>(form, "PriceChart").Series[1].Points.Count);
                    Assert.True(Control<GroupBox>(form, "SettingsGroup").Enabled);
                    // The position reply still shows 2 XBTUSD. Pump waits until StartButton is
                    // disabled.
                    Pump(() => !Control<Button>(form, "StartButton").Enabled);
                }
            });
        }

        [Fact]
        public void BalanceButtonShowsTheTwoPartsOfTheReply()
        {
            Run(form =>
            {
                using (new Exchange("x#y"))
                {
                    Raise(form, "BalanceButton");
                    DataGridView grid = Control<DataGridView>(form, "StatusGrid");
                    // The reply is split at '#': "x" goes to row 8 behind S(532), and "y" to row
                    // 9.
                    Pump(() => "y".Equals(grid.Rows[9].Cells[1].Value));
                    Assert.Equal(S(532) + "x", grid.Rows[8].Cells[1].Value);
                }
            });
        }

        [Fact]
        public void ResetFlagsEmptiesTheCountersAndHoldsTheRestore()
        {
            Run(form =>
            {
                string state = Get<string>(form, "StateFile");
                Form1.Win32.WritePrivateProfileString("STFLAGS", "S_CNT", "4", state);
                Raise(form, "ResetButton");
                StringBuilder value = new StringBuilder(255);
                Form1.Win32.GetPrivateProfileString("STFLAGS", "S_CNT", "none", value, 255, state);
                // "" rather than the default "none" means the key still exists but was emptied,
                // not deleted.
                Assert.Equal("", value.ToString());
                // Reset sets IsOrderPending, which holds back the restore.
                Assert.True(Get<bool>(form, "IsOrderPending"));
                Assert.Contains("Reset Flags...", Log(form));
            });
        }

        [Fact]
        public void ChartKeepsTheLastPointsAndPadsItsAxis()
        {
            Run(form =>
            {
                // With at most 2 points, the first call's values 1 and 10 drop out of the series.
                Set(form, "MaxChartPoints", 2);
                Set(form, "MinSpread", 1d);
                form.AddPoints(1d, 10d);
                form.AddPoints(2d, 20d);
                form.AddPoints(3d, 30d);
                Chart chart = Control<Chart>(form, "PriceChart");
                Assert.Equal(new[] { 2d, 3d }, chart.Series[0].Points.Select(point => point.YValues[0]));
                Assert.Equal(new[] { 20d, 30d }, chart.Series[1].Points.Select(point => point.YValues[0]));
                // The lowest value on show is 2 from series 0 and the highest is 30 from series 1.
                // With MinSpread 1, the axis is padded by 2.8 on each side.
                Assert.Equal(2d - 2.8d, chart.ChartAreas[0].AxisY.Minimum, 9);
                Assert.Equal(30d + 2.8d, chart.ChartAreas[0].AxisY.Maximum, 9);
                form.ChartClear();
                Assert.Empty(chart.Series[0].Points);
                Assert.Empty(chart.Series[1].Points);
            });
        }

        [Fact]
        public void TakeProfitAndStopLossSoundsPlayTheShippedFiles()
        {
            Run(form =>
            {
                // The names Form1_Load gives, beside the program (the runner's folder is the start-up one).
                string folder = Path.GetDirectoryName(new Uri(typeof(Form1).Assembly.CodeBase).LocalPath);
                foreach (string sound in new[] { "TakeProfitSound", "StopLossSound" })
                    Set(form, sound, Path.Combine(folder, Path.GetFileName(Get<string>(form, sound))));
                form.PlayTP();
                form.PlaySL();
                System.Threading.Thread.Sleep(500); // SoundPlayer loads the file on a pool thread
                // Passes only if neither failure message for the two sounds reached the log.
                Assert.DoesNotContain(S(2390), Log(form));
                Assert.DoesNotContain(S(2456), Log(form));
            });
        }

        [Fact]
        public void IniGivesTheDefaultOverwritesAndCutsToSize()
        {
            // GetTempFileName gives an empty file, so the first read falls back to the default
            // "def".
            string file = Path.GetTempFileName();
            StringBuilder value = new StringBuilder(255);
            Form1.Win32.GetPrivateProfileString("A", "k", "def", value, 255, file);
            Assert.Equal("def", value.ToString());
            Form1.Win32.WritePrivateProfileString("A", "k", "one", file);
            Form1.Win32.WritePrivateProfileString("B", "k", "other", file);
            // Writing the same key again replaces "one" with "two". Section B keeps its own value.
            Form1.Win32.WritePrivateProfileString("A", "k", "two", file);
            Form1.Win32.GetPrivateProfileString("A", "k", "", value, 255, file);
            Assert.Equal("two", value.ToString());
            // The key lookup ignores case ("K" finds "k"). A buffer of 4 holds 3 characters plus
            // the terminating null, and the call returns 3.
            Assert.Equal(3, Form1.Win32.GetPrivateProfileString("B", "K", "", value, 4, file));
            Assert.Equal("oth", value.ToString());
            File.Delete(file);
        }
    }
}
