/*
 * Recomputes a price band for each subscribed symbol in turn from its daily candles. The mean
 * high-low range over all returned bars sets the band's width, and the mean close of the first
 * three bars sets its centre. Results overwrite existing UpperBand and LowerBand entries, and the
 * IsRunning flag stops a new run from starting while one is in progress.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Trading;

namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
        public async void SetMarketStats(object sender, EventArgs e)
        {
            // A call arriving while a run is awaiting returns at once; the finally block clears
            // the flag however the run ends.
            if (IsRunning) { return; }
            IsRunning = true;

            try
            {
                int PeriodCount = 3;
                int LookbackDays = 50;

                if (SubscribedChannels == null || SubscribedChannels.Count <= 0)
                {
                    Savelog("No subscribed symbols", Color.Red);
                    IsRunning = false;
                    return;
                }

                for (int SymbolIndex = 0; SymbolIndex < SubscribedChannels.Count; SymbolIndex++)
                {
                    List<OrderGateway.Candle> Bars = await OrderGateway.GetCandlesAsync(SubscribedChannels[SymbolIndex], "Day", LookbackDays + 1);
                    // One extra bar is requested, but 50 are enough; if 51 come back, the range
                    // average below divides by 51.
                    if (Bars == null || Bars.Count < LookbackDays)
                    {
                        Savelog("Candle data unavailable: " + SubscribedChannels[SymbolIndex] + " - " + OrderGateway.BaseUrl + " - ", Color.Red);
                        IsRunning = false;
                        return;
                    }

                    double AverageRange = 0;
                    for (int BarIndex = 0; BarIndex < Bars.Count; BarIndex++)
                    {
                        AverageRange += Bars[BarIndex].High - Bars[BarIndex].Low;
                    }
                    AverageRange /= Bars.Count;

                    // calc day moving average
                    double MeanValue = 0;
                    for (int WindowIndex = 0; WindowIndex < PeriodCount; WindowIndex++)
                    {
                        MeanValue += Bars[WindowIndex].Close;
                    }
                    MeanValue /= PeriodCount;

                    // Only existing keys are updated, so a symbol without band entries stops the
                    // whole run and leaves the remaining symbols unchanged.
                    if (!UpperBand.ContainsKey(SubscribedChannels[SymbolIndex]) || !LowerBand.ContainsKey(SubscribedChannels[SymbolIndex]))
                    {
                        Savelog("Missing price entry: " + SubscribedChannels[SymbolIndex] + " - ", Color.Red);
                        IsRunning = false;
                        return;
                    }

                    // Band = mean ± BandWidth × average range, e.g. 100 ± 2 × 5 gives 110 and 90.
                    UpperBand[SubscribedChannels[SymbolIndex]] = MeanValue + BandWidth * AverageRange;
                    LowerBand[SubscribedChannels[SymbolIndex]] = MeanValue - BandWidth * AverageRange;
                    // Waits one second before fetching the next symbol's candles.
                    await Task.Delay(1000);
                }
            }
            finally
            {
                IsRunning = false;
            }
        }
    }
}
