using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Net.WebSockets;
using System.Windows.Forms;
using System.Threading;
using App.Trading;
using System.Windows.Forms.DataVisualization.Charting;
namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Tears down a trading session on the UI thread: disconnects, stops timers, clears chart
        /// and status grid, then sets the settings controls from OrderGateway.DefaultPrice. async
        /// void, so callers cannot await it and exceptions from the await surface on the UI
        /// context.
        /// </summary>
        async void WF()
        {
            Disconnect();
            ResetButton.Enabled = false;
            ExportButton.Enabled = false;
            HeartbeatTimer.Stop();
            LastRequestId = "";
            // Row 6 is written here and nulled again further down, so the grid ends empty either
            // way.
            PositionsGrid.Rows[6].Cells[1].Value = LastRequestId;
            OrderTimer.Stop();
            // Thread.Sleep blocks the UI thread for a full second; no messages, timer ticks or
            // repaints are processed during it.
            Thread.Sleep(1000);
            ChartTimer.Stop();
            StatusTimer.Stop();
            // Assumes the chart has at least two series; fewer throws ArgumentOutOfRangeException.
            PriceChart.Series[0].Points.Clear();
            PriceChart.Series[1].Points.Clear();
            IsTrading = false;
            SettingsGroup.Enabled = true;
            ConnectButton.Enabled = false;
            CloseButton.Enabled = true;
            StopButton.Enabled = true;
            Thread.Sleep(1000);
            DepthTimer.Stop();
            // Assumes PositionsGrid has at least eight rows and two columns; indexing past them
            // throws.
            PositionsGrid.Rows[0].Cells[1].Value = null;
            PositionsGrid.Rows[1].Cells[1].Value = null;
            PositionsGrid.Rows[2].Cells[1].Value = null;
            PositionsGrid.Rows[3].Cells[1].Value = null;
            PositionsGrid.Rows[4].Cells[1].Value = null;
            PositionsGrid.Rows[5].Cells[1].Value = null;
            PositionsGrid.Rows[6].Cells[1].Value = null;
            PositionsGrid.Rows[7].Cells[1].Value = null;
            // The returned list is not used; the call is awaited before DefaultPrice is read
            // below.
            var list = await OrderGateway.GetPositionsAsync("");
            // A negative DefaultPrice is treated as a failed check: the settings controls keep
            // whatever Enabled state they had, and only IsConnected changes.
            if (OrderGateway.DefaultPrice < 0)
            {
                Savelog("Position check failed.", Color.Red);
                IsConnected = false;
                return;
            }
            // A positive DefaultPrice locks every settings control and the Start button; zero
            // unlocks them all. The two branches must list the same controls or some stay stuck.
            if (OrderGateway.DefaultPrice > 0)
            {
                MaxDrawdownLabel.Enabled = false;
                LotSizeLabel.Enabled = false;
                IntervalLabel.Enabled = false;
                MaxPositionLabel.Enabled = false;
                MinSpreadLabel.Enabled = false;
                SpreadLabel.Enabled = false;
                HedgeSizeLabel.Enabled = false;
                OrderSizeLabel.Enabled = false;
                MaxOrdersLabel.Enabled = false;
                ShowChartCheckBox.Enabled = false;
                HedgeModeCheckBox.Enabled = false;
                PostOnlyCheckBox.Enabled = false;
                ReduceOnlyCheckBox.Enabled = false;
                LogEnabledCheckBox.Enabled = false;
                AutoReconnectCheckBox.Enabled = false;
                IntervalComboBox.Enabled = false;
                ExchangeComboBox.Enabled = false;
                ContractComboBox.Enabled = false;
                SymbolComboBox.Enabled = false;
                MarginModeComboBox.Enabled = false;
                TimeInForceComboBox.Enabled = false;
                TypeComboBox.Enabled = false;
                SideComboBox.Enabled = false;
                StartButton.Enabled = false;
                MaxPositionUpDown.Enabled = false;
                MaxDrawdownUpDown.Enabled = false;
                LotSizeUpDown.Enabled = false;
                SpreadUpDown.Enabled = false;
                HedgeSizeUpDown.Enabled = false;
                MinSpreadUpDown.Enabled = false;
                MaxOrdersUpDown.Enabled = false;
            }
            else
            {
                MaxDrawdownLabel.Enabled = true;
                LotSizeLabel.Enabled = true;
                IntervalLabel.Enabled = true;
                MaxPositionLabel.Enabled = true;
                MinSpreadLabel.Enabled = true;
                SpreadLabel.Enabled = true;
                HedgeSizeLabel.Enabled = true;
                OrderSizeLabel.Enabled = true;
                MaxOrdersLabel.Enabled = true;
                ShowChartCheckBox.Enabled = true;
                HedgeModeCheckBox.Enabled = true;
                PostOnlyCheckBox.Enabled = true;
                ReduceOnlyCheckBox.Enabled = true;
                LogEnabledCheckBox.Enabled = true;
                AutoReconnectCheckBox.Enabled = true;
                IntervalComboBox.Enabled = true;
                ExchangeComboBox.Enabled = true;
                ContractComboBox.Enabled = true;
                SymbolComboBox.Enabled = true;
                MarginModeComboBox.Enabled = true;
                TimeInForceComboBox.Enabled = true;
                TypeComboBox.Enabled = true;
                SideComboBox.Enabled = true;
                StartButton.Enabled = true;
                MaxPositionUpDown.Enabled = true;
                MaxDrawdownUpDown.Enabled = true;
                LotSizeUpDown.Enabled = true;
                SpreadUpDown.Enabled = true;
                HedgeSizeUpDown.Enabled = true;
                MinSpreadUpDown.Enabled = true;
                MaxOrdersUpDown.Enabled = true;
            }
        }
    }
}
