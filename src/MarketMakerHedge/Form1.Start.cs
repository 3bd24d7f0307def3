/*
 * Runs a trading session when Start is pressed. It loads the tradable symbols from OrderGateway,
 * writes the form's settings to the INI file at SettingsFile, and reads the saved state from
 * StateFile into fields and OpenHedgeSizes. It then registers the main leg and each selected leg
 * in the same order across several keyed collections, fills QuotesGrid, builds FeedUrl and calls
 * start(). If IsOrderPending is false, it restores saved leg sizes and checks them against the
 * configured legs. Last, it starts the timers, locks the settings controls and queries open
 * positions. Every early return leaves whatever state was rebuilt up to that point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using App.Trading;
using Strings = Resources2.ResourceStrings;

namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
        #region Start
        /// <summary>
        /// The handler is async void, so exceptions from the awaited calls go to the WinForms
        /// synchronization context. The button states are changed only near the end, so a return
        /// before then leaves Start enabled and the user can run it again.
        /// </summary>
        private async void StartButton_Click(object sender, EventArgs e)
        {
            // The grid is cleared before the legs are rebuilt, so that grid row i lines up with
            // SubscribedChannels[i] when the rows are added later.
            QuotesGrid.Rows.Clear();
            StepIndex = 0;
            if (TradableSymbols != null)
            {
                TradableSymbols.Clear();
            }
            // A null or empty symbol list stops the run before any setting is written, and the log
            // names OrderGateway.BaseUrl.
            List<OrderGateway.SymbolInfo2> symbols = await OrderGateway.GetSymbolsAsync();
            if (symbols == null || symbols.Count <= 0)
            {
                Savelog(Strings.Get(9784) + OrderGateway.BaseUrl + Strings.Get(532), Color.Black);
                return;
            }
            for (int i = 0; i < symbols.Count; i++)
            {
                // Only symbols that do not contain the Strings.Get(560) fragment go into
                // TradableSymbols. The same fragment also appears in the DataFile path below.
                if (!symbols[i].Symbol.Contains(Strings.Get(560)))
                {
                    TradableSymbols.Add(symbols[i].Symbol);
                }
            }

            // Each checkbox is stored as one of two fixed strings under one section of the INI
            // file at SettingsFile. The reader compares against Strings.Get(1052) exactly, so both
            // sides must use the same pair.
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9886), Leg3CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9908), Leg4CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9930), Leg5CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9952), Leg6CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9974), Leg7CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9996), Leg8CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10018), SoundCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10038), DataFileCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10054), Option3CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10072), Option4CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10084), Option5CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10104), Option6CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10122), Option7CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10142), Option8CheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), SettingsFile);

            // A leg combo with no items is skipped, so its previous INI value stays in the file.
            if (MainLegComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10156), MainLegComboBox.SelectedItem.ToString(), SettingsFile);
            }
            if (Leg2ComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10172), Leg2ComboBox.SelectedItem.ToString(), SettingsFile);
            }
            if (Leg3ComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10188), Leg3ComboBox.SelectedItem.ToString(), SettingsFile);
            }
            if (Leg4ComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10204), Leg4ComboBox.SelectedItem.ToString(), SettingsFile);
            }
            if (Leg5ComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10220), Leg5ComboBox.SelectedItem.ToString(), SettingsFile);
            }
            if (Leg6ComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10236), Leg6ComboBox.SelectedItem.ToString(), SettingsFile);
            }
            if (Leg7ComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10252), Leg7ComboBox.SelectedItem.ToString(), SettingsFile);
            }
            if (Leg8ComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10268), Leg8ComboBox.SelectedItem.ToString(), SettingsFile);
            }

            // The numeric values are written with decimal.ToString in the current culture.
            // NoteTextBox.Text is written as typed.
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10284), CooldownUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10296), ToleranceUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10312), Leg2SizeUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10330), StatusIntervalUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10346), TargetDeltaUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10366), LeverageUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10374), Leg3SizeUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10392), Leg4SizeUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10410), Leg5SizeUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10428), Leg6SizeUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10446), Leg7SizeUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10464), Leg8SizeUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10482), ChartPointsUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10504), DepthLevelsUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10524), DepthIntervalUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10532), BandWidthUpDown.Value.ToString(), SettingsFile);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10548), NoteTextBox.Text, SettingsFile);

            // An open hedge only raises a modal notice. Startup continues once the user closes it.
            if (HasOpenHedge)
            {
                MessageBox.Show(Strings.Get(10738));
            }

            // One 255-character buffer is reused for every read, and each call overwrites it. A
            // missing key reads as the empty default, and TryParse then leaves 0.
            StringBuilder value = new StringBuilder(255);
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10832), "", value, 255, StateFile);
            int leverage = 0;
            int.TryParse(value.ToString(), out leverage);
            Leverage = leverage;
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10850), "", value, 255, StateFile);
            double askPrice = 0d;
            // This parse uses the current culture, unlike the MinSpread read below, which
            // normalizes the decimal separator first.
            double.TryParse(value.ToString(), out askPrice);
            AskPrice2 = askPrice;
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10874), "", value, 255, StateFile);
            // Each flag is true only on an exact match with Strings.Get(1052), the same token the
            // settings writes use for a checked box.
            IsBuySide = value.ToString() == Strings.Get(1052);
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10888), "", value, 255, StateFile);
            IsSellSide = value.ToString() == Strings.Get(1052);
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10900), "", value, 255, StateFile);
            IsFlat = value.ToString() == Strings.Get(1052);
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10918), "", value, 255, StateFile);
            string savedExchange = value.ToString();
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10940), "", value, 255, StateFile);
            string savedAskRows = value.ToString();

            // OpenHedgeSizes is rebuilt from two entries. The first is a single "name#number"
            // pair. The second is a '*'-separated list of those pairs. Each entry is parsed only
            // if it contains the Strings.Get(10960) marker.
            if (OpenHedgeSizes != null)
            {
                OpenHedgeSizes.Clear();
            }
            if (savedExchange.Contains(Strings.Get(10960)))
            {
                string[] parts = savedExchange.Split(new char[] { '#' });
                int row = 0;
                // A non-numeric count logs the bad value and aborts the whole start, after the
                // settings have already been saved.
                if (!int.TryParse(parts[1], out row))
                {
                    Savelog(string.Concat(new string[] { Strings.Get(10966), parts[1], Strings.Get(11034), parts[0], Strings.Get(11044) }), Color.Black);
                    return;
                }
                Exchange = parts[0];
                OpenHedgeSizes.Add(parts[0], row);
            }
            if (savedAskRows.Contains(Strings.Get(10960)))
            {
                // A trailing separator leaves an empty last item. For example, "A#3*B#5*" splits
                // into "A#3", "B#5" and "", and the Length check skips the empty one.
                string[] items = savedAskRows.Split(new char[] { '*' });
                if (items.Length != 0)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (items[i].Length > 0)
                        {
                            string[] parts = items[i].Split(new char[] { '#' });
                            int row = 0;
                            if (!int.TryParse(parts[1], out row))
                            {
                                Savelog(string.Concat(new string[] { Strings.Get(11072), parts[1], Strings.Get(11034), parts[0], Strings.Get(11044) }), Color.Black);
                                return;
                            }
                            OpenHedgeSizes.Add(parts[0], row);
                        }
                    }
                }
            }

            // The control values are copied into fields by fixed pairs as written, for example
            // HedgeRatio from CooldownUpDown. AskRowCount is reset to 0 on every start.
            IsAskFilled = SoundCheckBox.Checked;
            IsMarginOk = Option3CheckBox.Checked;
            IsPositionOpen = Option4CheckBox.Checked;
            IsAuthenticated = Option5CheckBox.Checked;
            IsDebugMode = Option6CheckBox.Checked;
            IsAutoScroll = Option7CheckBox.Checked;
            IsReady = Option8CheckBox.Checked;
            // A decimal cast to int truncates toward zero, so 12.9 gives 12.
            MaxChartPoints = (int)ChartPointsUpDown.Value;
            HedgeRatio = (double)CooldownUpDown.Value;
            MaxOrderPrice = (double)ToleranceUpDown.Value;
            OrderCounter = (int)TargetDeltaUpDown.Value;
            BidRowCount = (int)DepthLevelsUpDown.Value;
            AskRowCount = 0;
            MaxPositionSize = (double)DepthIntervalUpDown.Value;
            BandWidth = (double)BandWidthUpDown.Value;
            HedgeRatio2 = (double)LeverageUpDown.Value;
            LastTradeSize = NoteTextBox.Text;

            // The file name is the startup path, the note text, a fragment, the date parts and
            // then the time parts, with Strings.Get(554) between the parts. The parts are not
            // zero-padded, so 9:05:07 appears as 9, 5 and 7. SecondDataFile differs only in the
            // fragment after the note.
            DataFile = string.Concat(new string[]
            {
                Application.StartupPath, Strings.Get(854), LastTradeSize, Strings.Get(560),
                DateTime.Today.Year.ToString(), Strings.Get(554), DateTime.Today.Month.ToString(), Strings.Get(554), DateTime.Today.Day.ToString(), Strings.Get(1510),
                DateTime.Now.Hour.ToString(), Strings.Get(554), DateTime.Now.Minute.ToString(), Strings.Get(554), DateTime.Now.Second.ToString(), Strings.Get(11140)
            });
            SecondDataFile = string.Concat(new string[]
            {
                Application.StartupPath, Strings.Get(854), LastTradeSize, Strings.Get(11152),
                DateTime.Today.Year.ToString(), Strings.Get(554), DateTime.Today.Month.ToString(), Strings.Get(554), DateTime.Today.Day.ToString(), Strings.Get(1510),
                DateTime.Now.Hour.ToString(), Strings.Get(554), DateTime.Now.Minute.ToString(), Strings.Get(554), DateTime.Now.Second.ToString(), Strings.Get(11140)
            });
            // The interval is entered in seconds and set in milliseconds, so 5 becomes 5000. The
            // timer itself starts only on the data-file branch below.
            StatusTimer.Interval = (int)StatusIntervalUpDown.Value * 1000;

            // These collections are cleared so that a second Start does not add keys that already
            // exist.
            if (SubscribedChannels != null)
            {
                SubscribedChannels.Clear();
            }
            if (GridRowBySymbol != null)
            {
                GridRowBySymbol.Clear();
            }
            if (LegSizes != null)
            {
                LegSizes.Clear();
            }
            if (LastPriceBySymbol != null)
            {
                LastPriceBySymbol.Clear();
            }
            if (UpperBand != null)
            {
                UpperBand.Clear();
            }
            if (LowerBand != null)
            {
                LowerBand.Clear();
            }

            // The interval entry always takes index 0 and row 0. It also becomes MainSymbol,
            // which the restore step below checks saved data against.
            string interval = MainLegComboBox.SelectedItem.ToString();
            // The main leg's LastPriceBySymbol entry is not added here. It is added after the
            // loop, as the sum of the other legs' sizes.
            SubscribedChannels.Add(interval);
            GridRowBySymbol.Add(interval, 0);
            LegSizes.Add(interval, 0);
            MainSymbol = interval;
            UpperBand.Add(interval, 0d);
            LowerBand.Add(interval, 0d);
            double total = 0d;

            // The second leg is always registered, at row 1. If it repeats the main leg, the run
            // logs the symbol and aborts.
            string exchange = Leg2ComboBox.SelectedItem.ToString();
            if (!SubscribedChannels.Contains(exchange))
            {
                SubscribedChannels.Add(exchange);
                GridRowBySymbol.Add(exchange, 1);
                LegSizes.Add(exchange, 0);
                LastPriceBySymbol.Add(exchange, (double)Leg2SizeUpDown.Value);
                total += (double)Leg2SizeUpDown.Value;
                UpperBand.Add(exchange, 0d);
                LowerBand.Add(exchange, 0d);
            }
            else
            {
                Savelog(Strings.Get(11328) + exchange + Strings.Get(11388), Color.Black);
                return;
            }

            // orderIndex grows only when an optional leg is added, so the rows stay contiguous.
            // For example, with Leg3 unchecked and Leg4 checked, Leg4 gets row 2.
            int orderIndex = 2;
            if (Leg3CheckBox.Checked)
            {
                string contract = Leg3ComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(contract))
                {
                    SubscribedChannels.Add(contract);
                    GridRowBySymbol.Add(contract, orderIndex);
                    LegSizes.Add(contract, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(contract, (double)Leg3SizeUpDown.Value);
                    total += (double)Leg3SizeUpDown.Value;
                    UpperBand.Add(contract, 0d);
                    LowerBand.Add(contract, 0d);
                }
                else
                {
                    // A duplicate aborts with the collections partly filled, because the legs
                    // before it are already registered.
                    Savelog(Strings.Get(11328) + contract + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            if (Leg4CheckBox.Checked)
            {
                string symbol = Leg4ComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(symbol))
                {
                    SubscribedChannels.Add(symbol);
                    GridRowBySymbol.Add(symbol, orderIndex);
                    LegSizes.Add(symbol, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(symbol, (double)Leg4SizeUpDown.Value);
                    total += (double)Leg4SizeUpDown.Value;
                    UpperBand.Add(symbol, 0d);
                    LowerBand.Add(symbol, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + symbol + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            if (Leg5CheckBox.Checked)
            {
                string marginMode = Leg5ComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(marginMode))
                {
                    SubscribedChannels.Add(marginMode);
                    GridRowBySymbol.Add(marginMode, orderIndex);
                    LegSizes.Add(marginMode, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(marginMode, (double)Leg5SizeUpDown.Value);
                    total += (double)Leg5SizeUpDown.Value;
                    UpperBand.Add(marginMode, 0d);
                    LowerBand.Add(marginMode, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + marginMode + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            if (Leg6CheckBox.Checked)
            {
                string timeInForce = Leg6ComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(timeInForce))
                {
                    SubscribedChannels.Add(timeInForce);
                    GridRowBySymbol.Add(timeInForce, orderIndex);
                    LegSizes.Add(timeInForce, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(timeInForce, (double)Leg6SizeUpDown.Value);
                    total += (double)Leg6SizeUpDown.Value;
                    UpperBand.Add(timeInForce, 0d);
                    LowerBand.Add(timeInForce, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + timeInForce + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            if (Leg7CheckBox.Checked)
            {
                string type = Leg7ComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(type))
                {
                    SubscribedChannels.Add(type);
                    GridRowBySymbol.Add(type, orderIndex);
                    LegSizes.Add(type, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(type, (double)Leg7SizeUpDown.Value);
                    total += (double)Leg7SizeUpDown.Value;
                    UpperBand.Add(type, 0d);
                    LowerBand.Add(type, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + type + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            if (Leg8CheckBox.Checked)
            {
                string side = Leg8ComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(side))
                {
                    SubscribedChannels.Add(side);
                    GridRowBySymbol.Add(side, orderIndex);
                    LegSizes.Add(side, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(side, (double)Leg8SizeUpDown.Value);
                    total += (double)Leg8SizeUpDown.Value;
                    UpperBand.Add(side, 0d);
                    LowerBand.Add(side, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + side + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            // The main leg's entry is the total of every added leg's size. For example, sizes 1, 2
            // and 0.5 give 3.5.
            LastPriceBySymbol.Add(interval, total);

            if (SubscribedChannels == null || SubscribedChannels.Count <= 0)
            {
                Savelog(Strings.Get(11396), Color.Black);
                return;
            }
            // The rows are added in SubscribedChannels order, so each row index matches the value
            // that GridRowBySymbol stored for that symbol.
            for (int i = 0; i < SubscribedChannels.Count; i++)
            {
                int row = QuotesGrid.Rows.Add();
                QuotesGrid.Rows[row].Cells[0].Value = SubscribedChannels[i];
            }

            // The data file's header names each leg, so it is written once the grid holds them.
            if (DataFileCheckBox.Checked)
            {
                Savelog(Strings.Get(11172) + DataFile + Strings.Get(532), Color.Blue);
                try
                {
                    string text = "";
                    // The header repeats each leg name twice between fixed fragments. WriteAllText
                    // replaces any existing file.
                    for (int i = 0; i < QuotesGrid.Rows.Count; i++)
                    {
                        text = text + Strings.Get(2250) + QuotesGrid.Rows[i].Cells[0].Value + Strings.Get(11232) + QuotesGrid.Rows[i].Cells[0].Value + Strings.Get(11250);
                    }
                    File.WriteAllText(DataFile, text + Strings.Get(532), Encoding.UTF8);
                }
                catch
                {
                    // A failed write is only logged. The StatusTimer still starts on this branch.
                    Savelog(Strings.Get(11266), Color.Black);
                }
                StatusTimer.Start();
            }

            int count = 0;
            // The first channel is prefixed with FeedBaseUrl, and each later one is joined with
            // the separator string.
            for (int i = 0; i < SubscribedChannels.Count; i++)
            {
                if (count == 0)
                {
                    // With channels A, B and C, the result is FeedBaseUrl + Strings.Get(11460) +
                    // A, then Strings.Get(11476) + B, then Strings.Get(11476) + C.
                    FeedUrl = FeedBaseUrl + Strings.Get(11460) + SubscribedChannels[i];
                    count++;
                }
                else if (count > 0)
                {
                    FeedUrl = FeedUrl + Strings.Get(11476) + SubscribedChannels[i];
                    count++;
                }
            }

            try
            {
                Savelog(Strings.Get(11494), Color.Green);
                // If start() throws, the message is logged and the run stops before the timers
                // start or the buttons change.
                start();
            }
            catch (Exception xe)
            {
                Savelog(Strings.Get(11564) + xe.Message + Strings.Get(532), Color.Black);
                return;
            }

            // The restore runs only when IsOrderPending is false on entry. This handler only ever
            // sets it to true, and any mismatch below stops the summary log from being written.
            if (!IsOrderPending)
            {
                StringBuilder saved = new StringBuilder(255);
                Win32.GetPrivateProfileString(Strings.Get(2198), Strings.Get(2224), "", saved, 255, StateFile);
                string savedChannel = saved.ToString();
                Win32.GetPrivateProfileString(Strings.Get(2198), Strings.Get(2212), "", saved, 255, StateFile);
                string savedRows = saved.ToString();
                Win32.GetPrivateProfileString(Strings.Get(2198), Strings.Get(2238), "", saved, 255, StateFile);
                double minSpread = 0d;
                // Both '.' and ',' are mapped to Separator before parsing. With Separator set to
                // '.', both "0.25" and "0,25" parse as 0.25.
                double.TryParse(saved.ToString().Replace('.', ',').Replace(',', Separator), out minSpread);
                MinSpread = minSpread;
                List<string> savedSymbols = new List<string>();
                // If the saved main entry has no marker, there is nothing to restore, so the run
                // is flagged pending.
                if (savedChannel.Contains(Strings.Get(10960)))
                {
                    string[] parts = savedChannel.Split(new char[] { '#' });
                    savedSymbols.Add(parts[0]);
                    // A different saved main symbol is logged and flagged, but parsing continues
                    // so that the other legs can still be read.
                    if (parts[0] != MainSymbol)
                    {
                        Savelog(string.Concat(new string[] { Strings.Get(11626), parts[0], Strings.Get(11660), MainSymbol, Strings.Get(532) }), Color.Red);
                        IsOrderPending = true;
                    }
                    int row = 0;
                    // A bad number here aborts after start() has run, so the timer starts and
                    // button changes at the end are skipped.
                    if (!int.TryParse(parts[1], out row))
                    {
                        Savelog(string.Concat(new string[] { Strings.Get(10966), parts[1], Strings.Get(11034), parts[0], Strings.Get(532) }), Color.Black);
                        return;
                    }
                    // Only legs that are already configured take a saved size. An unknown symbol
                    // is logged and flagged instead.
                    if (LegSizes.ContainsKey(parts[0]))
                    {
                        LegSizes[parts[0]] = row;
                    }
                    else
                    {
                        Savelog(Strings.Get(11670) + parts[0] + Strings.Get(11388), Color.Red);
                        IsOrderPending = true;
                    }
                }
                else
                {
                    IsOrderPending = true;
                }
                if (savedRows.Contains(Strings.Get(10960)))
                {
                    // The saved rows use the same "name#number" items separated by '*' as the
                    // OpenHedgeSizes list above.
                    string[] items = savedRows.Split(new char[] { '*' });
                    if (items.Length != 0)
                    {
                        for (int i = 0; i < items.Length; i++)
                        {
                            if (items[i].Length > 0)
                            {
                                string[] parts = items[i].Split(new char[] { '#' });
                                savedSymbols.Add(parts[0]);
                                int row = 0;
                                if (!int.TryParse(parts[1], out row))
                                {
                                    Savelog(string.Concat(new string[] { Strings.Get(11072), parts[1], Strings.Get(11034), parts[0], Strings.Get(532) }), Color.Black);
                                    return;
                                }
                                if (LegSizes.ContainsKey(parts[0]))
                                {
                                    LegSizes[parts[0]] = row;
                                }
                                else
                                {
                                    Savelog(Strings.Get(11706) + parts[0] + Strings.Get(11388), Color.Red);
                                    IsOrderPending = true;
                                }
                            }
                        }
                    }
                }
                // Every configured leg must have been saved. For example, three configured legs
                // and two saved entries set IsOrderPending.
                if (savedSymbols.Count != LegSizes.Count)
                {
                    Savelog(Strings.Get(11784), Color.Red);
                    IsOrderPending = true;
                }
                if (!IsOrderPending)
                {
                    Savelog(Strings.Get(11940), Color.Blue);
                    // This indexing is reached only when IsOrderPending is false, which requires
                    // the saved main channel to equal MainSymbol and to be present in
                    // LegSizes.
                    Savelog(string.Concat(new object[] { Strings.Get(11984), MainSymbol, Strings.Get(12002), LegSizes[MainSymbol], Strings.Get(11388) }), Color.Blue);
                    for (int i = 0; i < savedSymbols.Count; i++)
                    {
                        // The main symbol is skipped here because its size was logged on the line
                        // above.
                        if (savedSymbols[i] != MainSymbol)
                        {
                            Savelog(string.Concat(new object[] { Strings.Get(12022), savedSymbols[i], Strings.Get(12002), LegSizes[savedSymbols[i]], Strings.Get(11388) }), Color.Blue);
                        }
                    }
                    Savelog(Strings.Get(12042) + MinSpread + Strings.Get(532), Color.Blue);
                }
            }

            // The run state is reset before the timers start. SetMarketStats and SaveLegSizes are
            // called once directly, so their first pass happens now rather than after the first
            // tick.
            FeedHistory = "";
            BandStatus = "";
            IsLoggedIn = false;
            HeartbeatTimer.Start();
            IsConnected = false;
            OpenHedgeTimer.Start();
            IsRunning = false;
            MarketStatsTimer.Start();
            SetMarketStats(null, EventArgs.Empty);
            LegSizesTimer.Start();
            SaveLegSizes(null, EventArgs.Empty);
            Savelog(Strings.Get(12070), Color.DarkGreen);
            IsStarted = true;
            // Disabling the settings and Start prevents a second start while running. Stop becomes
            // the only way out.
            SettingsGroup.Enabled = false;
            StartButton.Enabled = false;
            CloseAllButton.Enabled = false;
            StopButton.Enabled = true;

            // The position query returns nothing that is used here. The result is read afterwards
            // from OrderGateway.PositionCount.
            await OrderGateway.GetPositionsAsync("");
            // A negative PositionCount is treated as a failed position check. IsConnected is
            // cleared, and LastHeartbeat and PnlTotal are not set.
            if (OrderGateway.PositionCount < 0d)
            {
                Savelog(Strings.Get(10564), Color.Black);
                IsConnected = false;
                return;
            }
            // Open positions disable Reset and OpenHedge. A zero count enables them.
            if (OrderGateway.PositionCount > 0d)
            {
                ResetButton.Enabled = false;
                OpenHedgeButton.Enabled = false;
            }
            else
            {
                ResetButton.Enabled = true;
                OpenHedgeButton.Enabled = true;
            }
            // These two values are set only when the position check succeeds.
            LastHeartbeat = DateTime.Now;
            PnlTotal = -100d;
        }
        #endregion
    }
}
