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
        /// This runs as an async void handler, so an exception after an await is raised on the UI
        /// synchronization context and not returned to any caller.
        /// </summary>
        private async void StartButton_Click(object sender, EventArgs e)
        {
            OrdersGrid.Rows.Clear();
            StepIndex = 0;
            if (TradableSymbols != null)
            {
                TradableSymbols.Clear();
            }
            // The await resumes on the UI thread, so the grid and controls below can be touched
            // directly.
            List<OrderGateway.SymbolInfo2> symbols = await OrderGateway.GetSymbolsAsync();
            // A null or empty symbol list stops the start before any setting is written or any
            // table is built.
            if (symbols == null || symbols.Count <= 0)
            {
                Savelog(Strings.Get(9784) + OrderGateway.BaseUrl + Strings.Get(532), Color.Black);
                return;
            }
            for (int i = 0; i < symbols.Count; i++)
            {
                // Symbols whose name contains this marker are left out of the tradable list.
                if (!symbols[i].Symbol.Contains(Strings.Get(560)))
                {
                    TradableSymbols.Add(symbols[i].Symbol);
                }
            }

            // Each checkbox is stored as one of two fixed strings under one section of the INI
            // file at ApiSecret. The reader compares against Strings.Get(1052) exactly, so both
            // sides must use the same pair.
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9886), ShowChartCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9908), HedgeModeCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9930), PostOnlyCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9952), ReduceOnlyCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9974), LogEnabledCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(9996), AutoReconnectCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10018), AskFillCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10038), ChartEnabledCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10054), DepthEnabledCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10072), AlertEnabledCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10084), MuteCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10104), DarkModeCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10122), AutoScrollCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10142), ConfirmCheckBox.Checked ? Strings.Get(1052) : Strings.Get(8626), ApiSecret);

            // These writes are skipped when a combo box has no items, so the INI file keeps its
            // earlier value for that key.
            if (IntervalComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10156), IntervalComboBox.SelectedItem.ToString(), ApiSecret);
            }
            if (ExchangeComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10172), ExchangeComboBox.SelectedItem.ToString(), ApiSecret);
            }
            if (ContractComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10188), ContractComboBox.SelectedItem.ToString(), ApiSecret);
            }
            if (SymbolComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10204), SymbolComboBox.SelectedItem.ToString(), ApiSecret);
            }
            if (MarginModeComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10220), MarginModeComboBox.SelectedItem.ToString(), ApiSecret);
            }
            if (TimeInForceComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10236), TimeInForceComboBox.SelectedItem.ToString(), ApiSecret);
            }
            if (TypeComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10252), TypeComboBox.SelectedItem.ToString(), ApiSecret);
            }
            if (SideComboBox.Items.Count > 0)
            {
                Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10268), SideComboBox.SelectedItem.ToString(), ApiSecret);
            }

            // NumericUpDown values are written with ToString() under the current culture, so the
            // decimal mark in the file follows the machine's locale.
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10284), CooldownUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10296), ToleranceUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10312), MaxPositionUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10330), MinSpreadUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10346), TargetDeltaUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10366), LeverageUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10374), MaxDrawdownUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10392), LotSizeUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10410), SpreadUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10428), HedgeSizeUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10446), TypeSizeUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10464), MaxOrdersUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10482), ChartPointsUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10504), DepthLevelsUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10524), DepthIntervalUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10532), AlertThresholdUpDown.Value.ToString(), ApiSecret);
            Win32.WritePrivateProfileString(Strings.Get(1014), Strings.Get(10548), NoteTextBox.Text, ApiSecret);

            if (HasOpenHedge)
            {
                MessageBox.Show(Strings.Get(10738));
            }

            // One 255-character buffer is reused for every read, so longer INI values come back
            // cut short. A missing key yields the empty default.
            StringBuilder value = new StringBuilder(255);
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10832), "", value, 255, SessionToken);
            int leverage = 0;
            // A failed parse leaves 0. The same holds for the ask price below.
            int.TryParse(value.ToString(), out leverage);
            Leverage = leverage;
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10850), "", value, 255, SessionToken);
            double askPrice = 0d;
            double.TryParse(value.ToString(), out askPrice);
            AskPrice2 = askPrice;
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10874), "", value, 255, SessionToken);
            // Only an exact match with the "on" string counts as true. A missing key or any other
            // text reads as false.
            IsBuySide = value.ToString() == Strings.Get(1052);
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10888), "", value, 255, SessionToken);
            IsSellSide = value.ToString() == Strings.Get(1052);
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10900), "", value, 255, SessionToken);
            IsFlat = value.ToString() == Strings.Get(1052);
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10918), "", value, 255, SessionToken);
            string savedExchange = value.ToString();
            Win32.GetPrivateProfileString(Strings.Get(10820), Strings.Get(10940), "", value, 255, SessionToken);
            string savedAskRows = value.ToString();

            if (AskRowBySymbol != null)
            {
                AskRowBySymbol.Clear();
            }
            // A saved entry has the form "name#row". A row that does not parse logs an error and
            // ends the start before the grid is filled.
            if (savedExchange.Contains(Strings.Get(10960)))
            {
                string[] parts = savedExchange.Split(new char[] { '#' });
                int row = 0;
                if (!int.TryParse(parts[1], out row))
                {
                    Savelog(string.Concat(new string[] { Strings.Get(10966), parts[1], Strings.Get(11034), parts[0], Strings.Get(11044) }), Color.Black);
                    return;
                }
                Exchange = parts[0];
                // Dictionary.Add throws ArgumentException if the same name is already present.
                AskRowBySymbol.Add(parts[0], row);
            }
            if (savedAskRows.Contains(Strings.Get(10960)))
            {
                // Entries are separated by '*'. Empty segments, such as one left by a trailing
                // '*', are skipped.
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
                            // A name that appears twice in the saved list, or that matches the
                            // exchange entry above, makes Add throw.
                            AskRowBySymbol.Add(parts[0], row);
                        }
                    }
                }
            }

            // These flags copy the checkbox states only after all saved rows have loaded. An early
            // return above leaves them at their previous values.
            IsAskFilled = AskFillCheckBox.Checked;
            IsMarginOk = DepthEnabledCheckBox.Checked;
            IsPositionOpen = AlertEnabledCheckBox.Checked;
            IsAuthenticated = MuteCheckBox.Checked;
            IsDebugMode = DarkModeCheckBox.Checked;
            IsAutoScroll = AutoScrollCheckBox.Checked;
            IsReady = ConfirmCheckBox.Checked;
            PendingCount = (int)ChartPointsUpDown.Value;
            HedgeRatio = (double)CooldownUpDown.Value;
            MaxOrderPrice = (double)ToleranceUpDown.Value;
            OrderCounter = (int)TargetDeltaUpDown.Value;
            BidRowCount = (int)DepthLevelsUpDown.Value;
            AskRowCount = 0;
            MaxPositionSize = (double)DepthIntervalUpDown.Value;
            BidPrice2 = (double)AlertThresholdUpDown.Value;
            HedgeRatio2 = (double)LeverageUpDown.Value;
            LastTradeSize = NoteTextBox.Text;

            // The file name is built from the startup path, the note text and the current date and
            // time. The parts are not zero-padded, so 9:05:07 becomes 9, 5 and 7. Starting twice
            // within the same second produces the same path.
            ApiSecret2 = string.Concat(new string[]
            {
                Application.StartupPath, Strings.Get(854), LastTradeSize, Strings.Get(560),
                DateTime.Today.Year.ToString(), Strings.Get(554), DateTime.Today.Month.ToString(), Strings.Get(554), DateTime.Today.Day.ToString(), Strings.Get(1510),
                DateTime.Now.Hour.ToString(), Strings.Get(554), DateTime.Now.Minute.ToString(), Strings.Get(554), DateTime.Now.Second.ToString(), Strings.Get(11140)
            });
            OrderType2 = string.Concat(new string[]
            {
                Application.StartupPath, Strings.Get(854), LastTradeSize, Strings.Get(11152),
                DateTime.Today.Year.ToString(), Strings.Get(554), DateTime.Today.Month.ToString(), Strings.Get(554), DateTime.Today.Day.ToString(), Strings.Get(1510),
                DateTime.Now.Hour.ToString(), Strings.Get(554), DateTime.Now.Minute.ToString(), Strings.Get(554), DateTime.Now.Second.ToString(), Strings.Get(11140)
            });
            // The control value is in seconds and the timer takes milliseconds, so 5 becomes 5000.
            // A Windows Forms Timer rejects an interval below 1 with ArgumentOutOfRangeException.
            StatusTimer.Interval = (int)MinSpreadUpDown.Value * 1000;

            // Each per-symbol table is cleared here, and every key is added again below. Add would
            // throw on a key left over from an earlier start.
            if (SubscribedChannels != null)
            {
                SubscribedChannels.Clear();
            }
            if (OrderQuantities != null)
            {
                OrderQuantities.Clear();
            }
            if (BidRowBySymbol != null)
            {
                BidRowBySymbol.Clear();
            }
            if (LastPriceBySymbol != null)
            {
                LastPriceBySymbol.Clear();
            }
            if (Balances != null)
            {
                Balances.Clear();
            }
            if (AskSizeBySymbol != null)
            {
                AskSizeBySymbol.Clear();
            }

            // The interval entry always takes index 0 and row 0. It also becomes ChannelName,
            // which the restore step below checks saved data against.
            string interval = IntervalComboBox.SelectedItem.ToString();
            SubscribedChannels.Add(interval);
            OrderQuantities.Add(interval, 0);
            BidRowBySymbol.Add(interval, 0);
            ChannelName = interval;
            Balances.Add(interval, 0d);
            AskSizeBySymbol.Add(interval, 0d);
            // This sums the per-channel limit values. It is stored under the interval key once
            // every optional channel has been added.
            double total = 0d;

            string exchange = ExchangeComboBox.SelectedItem.ToString();
            // The exchange always takes index 1. A name that repeats an earlier channel aborts the
            // start, and the tables are left partly filled.
            if (!SubscribedChannels.Contains(exchange))
            {
                SubscribedChannels.Add(exchange);
                OrderQuantities.Add(exchange, 1);
                BidRowBySymbol.Add(exchange, 0);
                LastPriceBySymbol.Add(exchange, (double)MaxPositionUpDown.Value);
                total += (double)MaxPositionUpDown.Value;
                Balances.Add(exchange, 0d);
                AskSizeBySymbol.Add(exchange, 0d);
            }
            else
            {
                Savelog(Strings.Get(11328) + exchange + Strings.Get(11388), Color.Black);
                return;
            }

            // Optional channels take consecutive indexes from 2 in the order of the blocks below.
            // Reordering the blocks changes which index each channel gets.
            int orderIndex = 2;
            if (ShowChartCheckBox.Checked)
            {
                string contract = ContractComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(contract))
                {
                    SubscribedChannels.Add(contract);
                    OrderQuantities.Add(contract, orderIndex);
                    BidRowBySymbol.Add(contract, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(contract, (double)MaxDrawdownUpDown.Value);
                    total += (double)MaxDrawdownUpDown.Value;
                    Balances.Add(contract, 0d);
                    AskSizeBySymbol.Add(contract, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + contract + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            if (HedgeModeCheckBox.Checked)
            {
                string symbol = SymbolComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(symbol))
                {
                    SubscribedChannels.Add(symbol);
                    OrderQuantities.Add(symbol, orderIndex);
                    BidRowBySymbol.Add(symbol, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(symbol, (double)LotSizeUpDown.Value);
                    total += (double)LotSizeUpDown.Value;
                    Balances.Add(symbol, 0d);
                    AskSizeBySymbol.Add(symbol, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + symbol + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            if (PostOnlyCheckBox.Checked)
            {
                string marginMode = MarginModeComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(marginMode))
                {
                    SubscribedChannels.Add(marginMode);
                    OrderQuantities.Add(marginMode, orderIndex);
                    BidRowBySymbol.Add(marginMode, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(marginMode, (double)SpreadUpDown.Value);
                    total += (double)SpreadUpDown.Value;
                    Balances.Add(marginMode, 0d);
                    AskSizeBySymbol.Add(marginMode, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + marginMode + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            if (ReduceOnlyCheckBox.Checked)
            {
                string timeInForce = TimeInForceComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(timeInForce))
                {
                    SubscribedChannels.Add(timeInForce);
                    OrderQuantities.Add(timeInForce, orderIndex);
                    BidRowBySymbol.Add(timeInForce, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(timeInForce, (double)HedgeSizeUpDown.Value);
                    total += (double)HedgeSizeUpDown.Value;
                    Balances.Add(timeInForce, 0d);
                    AskSizeBySymbol.Add(timeInForce, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + timeInForce + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            if (LogEnabledCheckBox.Checked)
            {
                string type = TypeComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(type))
                {
                    SubscribedChannels.Add(type);
                    OrderQuantities.Add(type, orderIndex);
                    BidRowBySymbol.Add(type, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(type, (double)TypeSizeUpDown.Value);
                    total += (double)TypeSizeUpDown.Value;
                    Balances.Add(type, 0d);
                    AskSizeBySymbol.Add(type, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + type + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            if (AutoReconnectCheckBox.Checked)
            {
                string side = SideComboBox.SelectedItem.ToString();
                if (!SubscribedChannels.Contains(side))
                {
                    SubscribedChannels.Add(side);
                    OrderQuantities.Add(side, orderIndex);
                    BidRowBySymbol.Add(side, 0);
                    orderIndex++;
                    LastPriceBySymbol.Add(side, (double)MaxOrdersUpDown.Value);
                    total += (double)MaxOrdersUpDown.Value;
                    Balances.Add(side, 0d);
                    AskSizeBySymbol.Add(side, 0d);
                }
                else
                {
                    Savelog(Strings.Get(11328) + side + Strings.Get(11388), Color.Black);
                    return;
                }
            }
            // This is added last because the total is only complete here. With limits of 10 and 5
            // it stores 15. The key cannot collide, because duplicates of the interval were
            // rejected above.
            LastPriceBySymbol.Add(interval, total);

            if (SubscribedChannels == null || SubscribedChannels.Count <= 0)
            {
                Savelog(Strings.Get(11396), Color.Black);
                return;
            }
            // Grid rows follow SubscribedChannels order, so row i shows channel i.
            for (int i = 0; i < SubscribedChannels.Count; i++)
            {
                int row = OrdersGrid.Rows.Add();
                OrdersGrid.Rows[row].Cells[0].Value = SubscribedChannels[i];
            }

            // The data file's header names each leg, so it is written once the grid holds them.
            if (ChartEnabledCheckBox.Checked)
            {
                Savelog(Strings.Get(11172) + ApiSecret2 + Strings.Get(532), Color.Blue);
                try
                {
                    string text = "";
                    for (int i = 0; i < OrdersGrid.Rows.Count; i++)
                    {
                        text = text + Strings.Get(2250) + OrdersGrid.Rows[i].Cells[0].Value + Strings.Get(11232) + OrdersGrid.Rows[i].Cells[0].Value + Strings.Get(11250);
                    }
                    File.WriteAllText(ApiSecret2, text + Strings.Get(532), Encoding.UTF8);
                }
                catch
                {
                    Savelog(Strings.Get(11266), Color.Black);
                }
                StatusTimer.Start();
            }

            int count = 0;
            // The first channel is prefixed with DefaultStatus, and each later one is joined with
            // the separator string.
            for (int i = 0; i < SubscribedChannels.Count; i++)
            {
                if (count == 0)
                {
                    CurrentStatus = DefaultStatus + Strings.Get(11460) + SubscribedChannels[i];
                    count++;
                }
                else if (count > 0)
                {
                    CurrentStatus = CurrentStatus + Strings.Get(11476) + SubscribedChannels[i];
                    count++;
                }
            }

            // If start() fails, the error is logged and the handler returns before any timer is
            // started or any control is disabled.
            try
            {
                Savelog(Strings.Get(11494), Color.Green);
                start();
            }
            catch (Exception xe)
            {
                Savelog(Strings.Get(11564) + xe.Message + Strings.Get(532), Color.Black);
                return;
            }

            // Saved rows are restored only while no earlier problem has set IsOrderPending. Any
            // mismatch below sets it and suppresses the restore summary.
            if (!IsOrderPending)
            {
                StringBuilder saved = new StringBuilder(255);
                Win32.GetPrivateProfileString(Strings.Get(2198), Strings.Get(2224), "", saved, 255, SessionToken);
                string savedChannel = saved.ToString();
                Win32.GetPrivateProfileString(Strings.Get(2198), Strings.Get(2212), "", saved, 255, SessionToken);
                string savedRows = saved.ToString();
                Win32.GetPrivateProfileString(Strings.Get(2198), Strings.Get(2238), "", saved, 255, SessionToken);
                double minSpread = 0d;
                // The decimal mark is normalized first to ',' and then to Separator. With
                // Separator '.', both "0.5" and "0,5" parse as 0.5. A failed parse leaves
                // MinSpread at 0.
                double.TryParse(saved.ToString().Replace('.', ',').Replace(',', Separator), out minSpread);
                MinSpread = minSpread;
                List<string> savedSymbols = new List<string>();
                if (savedChannel.Contains(Strings.Get(10960)))
                {
                    string[] parts = savedChannel.Split(new char[] { '#' });
                    savedSymbols.Add(parts[0]);
                    // A saved main channel that differs from the current interval is logged, and
                    // the saved state is marked as not usable.
                    if (parts[0] != ChannelName)
                    {
                        Savelog(string.Concat(new string[] { Strings.Get(11626), parts[0], Strings.Get(11660), ChannelName, Strings.Get(532) }), Color.Red);
                        IsOrderPending = true;
                    }
                    int row = 0;
                    // A row that does not parse ends the whole handler here, so the timers below
                    // never start.
                    if (!int.TryParse(parts[1], out row))
                    {
                        Savelog(string.Concat(new string[] { Strings.Get(10966), parts[1], Strings.Get(11034), parts[0], Strings.Get(532) }), Color.Black);
                        return;
                    }
                    // Rows are applied only to channels that exist in this session. Unknown names
                    // are logged and mark the saved state as not usable.
                    if (BidRowBySymbol.ContainsKey(parts[0]))
                    {
                        BidRowBySymbol[parts[0]] = row;
                    }
                    else
                    {
                        Savelog(Strings.Get(11670) + parts[0] + Strings.Get(11388), Color.Red);
                        IsOrderPending = true;
                    }
                }
                else
                {
                    // A missing or malformed main-channel entry also marks the saved state as not
                    // usable.
                    IsOrderPending = true;
                }
                if (savedRows.Contains(Strings.Get(10960)))
                {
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
                                if (BidRowBySymbol.ContainsKey(parts[0]))
                                {
                                    BidRowBySymbol[parts[0]] = row;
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
                // Every current channel must appear in the saved data. A count mismatch, including
                // one caused by a name listed twice, marks the saved state as not usable.
                if (savedSymbols.Count != BidRowBySymbol.Count)
                {
                    Savelog(Strings.Get(11784), Color.Red);
                    IsOrderPending = true;
                }
                if (!IsOrderPending)
                {
                    Savelog(Strings.Get(11940), Color.Blue);
                    // This indexing is reached only when IsOrderPending is false, which requires
                    // the saved main channel to equal ChannelName and to be present in
                    // BidRowBySymbol.
                    Savelog(string.Concat(new object[] { Strings.Get(11984), ChannelName, Strings.Get(12002), BidRowBySymbol[ChannelName], Strings.Get(11388) }), Color.Blue);
                    for (int i = 0; i < savedSymbols.Count; i++)
                    {
                        if (savedSymbols[i] != ChannelName)
                        {
                            Savelog(string.Concat(new object[] { Strings.Get(12022), savedSymbols[i], Strings.Get(12002), BidRowBySymbol[savedSymbols[i]], Strings.Get(11388) }), Color.Blue);
                        }
                    }
                    Savelog(Strings.Get(12042) + MinSpread + Strings.Get(532), Color.Blue);
                }
            }

            // State is reset before the timers start. The timers tick on the UI thread, so no tick
            // runs until this handler yields at the next await.
            LastRequestId = "";
            LastOrderId = "";
            IsLoggedIn = false;
            HeartbeatTimer.Start();
            IsConnected = false;
            OrderTimer.Start();
            IsRunning = false;
            ChartTimer.Start();
            // The two handlers are called directly with a null sender, so they must not rely on
            // sender.
            SetMarketStats(null, EventArgs.Empty);
            DepthTimer.Start();
            OnTpRequested(null, EventArgs.Empty);
            Savelog(Strings.Get(12070), Color.DarkGreen);
            IsStarted = true;
            SettingsGroup.Enabled = false;
            StartButton.Enabled = false;
            // Start and Stop are both disabled, which leaves only Connect available after a start.
            StopButton.Enabled = false;
            ConnectButton.Enabled = true;

            // This runs after the timers are already running, so a failure here does not stop
            // them.
            await OrderGateway.GetPositionsAsync("");
            // A negative DefaultPrice is treated as a failed position check. IsConnected is
            // cleared, and LastHeartbeat and PnlTotal are not set.
            if (OrderGateway.DefaultPrice < 0d)
            {
                Savelog(Strings.Get(10564), Color.Black);
                IsConnected = false;
                return;
            }
            // A positive value is treated as an open position, so Reset and Export stay disabled.
            // A value of exactly 0 enables them.
            if (OrderGateway.DefaultPrice > 0d)
            {
                ResetButton.Enabled = false;
                ExportButton.Enabled = false;
            }
            else
            {
                ResetButton.Enabled = true;
                ExportButton.Enabled = true;
            }
            LastHeartbeat = DateTime.Now;
            // PnlTotal starts at -100 at the end of each successful start.
            PnlTotal = -100d;
        }
        #endregion
    }
}
