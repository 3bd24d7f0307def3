/*
 * Places a market sell on MainSymbol and then a market buy on each other subscribed symbol,
 * logging every price and result. Before ordering it records the request in StateFile and resets
 * per-pass fields, and any failed order clears IsAuthenticated and ends the pass.
 */
using App.Trading;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs one hedge pass: a sell on MainSymbol, then a buy on every other subscribed symbol,
        /// stopping at the first failed order.
        /// </summary>
        private async void RunHedgePass()
        {
            // The loss floor is inclusive, so a PnlTotal of -99 or -100 stops here while -98.5
            // continues.
            if (PnlTotal <= -99d)
            {
                Savelog("Loss limit reached, hedge stopped.", Color.Red);
                return;
            }
            // IsAuthenticated stays true from here until an order fails or the final delay ends.
            IsAuthenticated = true;
            // These REQUEST keys are written to StateFile before any order is sent.
            Win32.WritePrivateProfileString("REQUEST", "FLAG", "1", StateFile);
            Win32.WritePrivateProfileString("REQUEST", "SIDE", "SELL", StateFile);
            Win32.WritePrivateProfileString("REQUEST", "PNL", PnlTotal.ToString(), StateFile);
            Win32.WritePrivateProfileString("REQUEST", "STATUS", "1", StateFile);
            IsSellSide = true;
            IsBuySide = false;
            Exchange = MainSymbol;
            if (OpenHedgeSizes != null)
            {
                OpenHedgeSizes.Clear();
            }
            // Copies the sizes from LegSizes into OpenHedgeSizes; Add throws on a duplicate
            // key, so the Clear above must run first.
            foreach (var entry in LegSizes) { OpenHedgeSizes.Add(entry.Key, entry.Value); }
            AskPrice2 = PnlTotal;
            Leverage = 1;
            Savelog("[PNL] " + Math.Round(PnlTotal, 2) + " USDT", Color.Blue);
            // This custom format prints up to 339 fractional digits, drops trailing zeros and
            // avoids exponent notation.
            string priceFormat = "0." + new string('#', 339);
            Savelog($"[OredrMESSAGE CYCLE BODY] FCB-API: {MainSymbol} {BidPriceBySymbol[MainSymbol].ToString(priceFormat)}", Color.Blue);
            Win32.WritePrivateProfileString("REQUEST", "ORDER", "1", StateFile);
            IsFlat = false;
            // A null result is the only failure signal checked here, and it stops the pass before
            // any hedge leg.
            OrderGateway.OrderResult mainResult = await OrderGateway.PlaceMarketOrderAsync(MainSymbol, "sell", LegSizes[MainSymbol]);
            if (mainResult == null)
            {
                Savelog("[ORDER FAILED] " + OrderGateway.BaseUrl, Color.Red);
                IsAuthenticated = false;
                return;
            }
            Savelog("[ORDER RESULT] " + mainResult.OrderId + " (main)", Color.Green);
            // Legs are bought in SubscribedChannels order, so a failure leaves the earlier buys
            // placed and the later ones unsent.
            for (int i = 0; i < SubscribedChannels.Count; i++)
            {
                if (SubscribedChannels[i] != MainSymbol)
                {
                    Savelog($"[CALLED PER SECONDS] FCB-API: {SubscribedChannels[i]} {AskPriceBySymbol[SubscribedChannels[i]].ToString(priceFormat)}", Color.Blue);
                    OrderGateway.OrderResult result = await OrderGateway.PlaceMarketOrderAsync(SubscribedChannels[i], "buy", LegSizes[SubscribedChannels[i]]);
                    if (result == null)
                    {
                        Savelog("[ORDER FAILED] " + OrderGateway.BaseUrl, Color.Red);
                        IsAuthenticated = false;
                        return;
                    }
                    Savelog("[ORDER RESULT] " + result.OrderId + " (hedge)", Color.Green);
                }
            }
            Savelog("Hedge orders completed.", Color.Black);
            // Holds IsAuthenticated true for five more seconds after the last order succeeds.
            await Task.Delay(5000);
            IsAuthenticated = false;
        }
    }
}
