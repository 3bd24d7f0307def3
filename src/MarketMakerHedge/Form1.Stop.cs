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
        /// and status grid, then sets the settings controls from OrderGateway.PositionCount. async
        /// void, so callers cannot await it and exceptions from the await surface on the UI
        /// context.
        /// </summary>
        async void StopTrading()
        {
            Disconnect();
            ResetButton.Enabled = false;
            OpenHedgeButton.Enabled = false;
            HeartbeatTimer.Stop();
            FeedHistory = "";
            // Row 6 is written here and nulled again further down, so the grid ends empty either
            // way.
            StatusGrid.Rows[6].Cells[1].Value = FeedHistory;
            OpenHedgeTimer.Stop();
            // Thread.Sleep blocks the UI thread for a full second; no messages, timer ticks or
            // repaints are processed during it.
            Thread.Sleep(1000);
            MarketStatsTimer.Stop();
            StatusTimer.Stop();
            // Assumes the chart has at least two series; fewer throws ArgumentOutOfRangeException.
            PriceChart.Series[0].Points.Clear();
            PriceChart.Series[1].Points.Clear();
            IsTrading = false;
            SettingsGroup.Enabled = true;
            StopButton.Enabled = false;
            CloseButton.Enabled = true;
            CloseAllButton.Enabled = true;
            Thread.Sleep(1000);
            LegSizesTimer.Stop();
            // Assumes StatusGrid has at least eight rows and two columns; indexing past them
            // throws.
            StatusGrid.Rows[0].Cells[1].Value = null;
            StatusGrid.Rows[1].Cells[1].Value = null;
            StatusGrid.Rows[2].Cells[1].Value = null;
            StatusGrid.Rows[3].Cells[1].Value = null;
            StatusGrid.Rows[4].Cells[1].Value = null;
            StatusGrid.Rows[5].Cells[1].Value = null;
            StatusGrid.Rows[6].Cells[1].Value = null;
            StatusGrid.Rows[7].Cells[1].Value = null;
            // The returned list is not used; the call is awaited before PositionCount is read
            // below.
            var list = await OrderGateway.GetPositionsAsync("");
            // A negative PositionCount is treated as a failed check: the settings controls keep
            // whatever Enabled state they had, and only IsConnected changes.
            if (OrderGateway.PositionCount < 0)
            {
                Savelog("Position check failed.", Color.Red);
                IsConnected = false;
                return;
            }
            // A positive PositionCount locks every settings control and the Start button; zero
            // unlocks them all. The two branches must list the same controls or some stay stuck.
            if (OrderGateway.PositionCount > 0)
            {
                Leg3SizeLabel.Enabled = false;
                Leg4SizeLabel.Enabled = false;
                MainLegLabel.Enabled = false;
                Leg2Label.Enabled = false;
                StatusIntervalLabel.Enabled = false;
                Leg5SizeLabel.Enabled = false;
                Leg6SizeLabel.Enabled = false;
                Leg7SizeLabel.Enabled = false;
                Leg8SizeLabel.Enabled = false;
                Leg3CheckBox.Enabled = false;
                Leg4CheckBox.Enabled = false;
                Leg5CheckBox.Enabled = false;
                Leg6CheckBox.Enabled = false;
                Leg7CheckBox.Enabled = false;
                Leg8CheckBox.Enabled = false;
                MainLegComboBox.Enabled = false;
                Leg2ComboBox.Enabled = false;
                Leg3ComboBox.Enabled = false;
                Leg4ComboBox.Enabled = false;
                Leg5ComboBox.Enabled = false;
                Leg6ComboBox.Enabled = false;
                Leg7ComboBox.Enabled = false;
                Leg8ComboBox.Enabled = false;
                StartButton.Enabled = false;
                Leg2SizeUpDown.Enabled = false;
                Leg3SizeUpDown.Enabled = false;
                Leg4SizeUpDown.Enabled = false;
                Leg5SizeUpDown.Enabled = false;
                Leg6SizeUpDown.Enabled = false;
                StatusIntervalUpDown.Enabled = false;
                Leg8SizeUpDown.Enabled = false;
            }
            else
            {
                Leg3SizeLabel.Enabled = true;
                Leg4SizeLabel.Enabled = true;
                MainLegLabel.Enabled = true;
                Leg2Label.Enabled = true;
                StatusIntervalLabel.Enabled = true;
                Leg5SizeLabel.Enabled = true;
                Leg6SizeLabel.Enabled = true;
                Leg7SizeLabel.Enabled = true;
                Leg8SizeLabel.Enabled = true;
                Leg3CheckBox.Enabled = true;
                Leg4CheckBox.Enabled = true;
                Leg5CheckBox.Enabled = true;
                Leg6CheckBox.Enabled = true;
                Leg7CheckBox.Enabled = true;
                Leg8CheckBox.Enabled = true;
                MainLegComboBox.Enabled = true;
                Leg2ComboBox.Enabled = true;
                Leg3ComboBox.Enabled = true;
                Leg4ComboBox.Enabled = true;
                Leg5ComboBox.Enabled = true;
                Leg6ComboBox.Enabled = true;
                Leg7ComboBox.Enabled = true;
                Leg8ComboBox.Enabled = true;
                StartButton.Enabled = true;
                Leg2SizeUpDown.Enabled = true;
                Leg3SizeUpDown.Enabled = true;
                Leg4SizeUpDown.Enabled = true;
                Leg5SizeUpDown.Enabled = true;
                Leg6SizeUpDown.Enabled = true;
                StatusIntervalUpDown.Enabled = true;
                Leg8SizeUpDown.Enabled = true;
            }
        }
    }
}
