/*
 * Runs as an event handler in two guarded phases. First it records whether the feed socket is
 * alive as a rolling history in status row 6, and when that history ends in a fixed five-character
 * pattern it replaces the socket and polls for a connection. Then it compares each subscribed
 * symbol's mid price with its bands and writes a combined status to row 7. Each phase has its own
 * try block, so a failed reconnect still lets the band check run.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using WebSocketSharp;

namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
        private async void RunMarketLoop(Object sender, EventArgs e)
        {
            try
            {
                bool socketDown = !Socket.IsAlive;
                if (socketDown)
                {
                    FeedHistory = FeedHistory + (string)BoxInt(1510);
                }
                else
                {
                    FeedHistory = FeedHistory + (string)BoxInt(1516);
                }
                bool tooLong = FeedHistory.Length > 19;
                if (tooLong)
                {
                    // Once the history passes 19 characters, only its final character is kept. A
                    // 20-character history shrinks to 1 character and then grows again on later
                    // calls.
                    FeedHistory = FeedHistory.Substring(FeedHistory.Length - 1, 1);
                }
                StatusGrid.Rows[6].Cells[1].Value = FeedHistory;

                bool hasTail = FeedHistory.Length > 5;
                if (hasTail)
                {
                    bool stalled = FeedHistory.Substring(FeedHistory.Length - 5, 5) == (string)BoxInt(1522);
                    if (stalled)
                    {
                        Savelog((string)BoxInt(1536), Color.Red);
                        // The final character is swapped for another string and the grid row is
                        // refreshed, so the log shows that a reconnect was attempted.
                        FeedHistory = FeedHistory.Substring(0, FeedHistory.Length - 1) + (string)BoxInt(554);
                        StatusGrid.Rows[6].Cells[1].Value = FeedHistory;
                        try
                        {
                            // The old connection is closed first. All four handlers are attached
                            // before Connect, so events raised while this connection opens reach
                            // them.
                            Disconnect();
                            Socket = new WebSocketSharp.WebSocket(FeedUrl);
                            Socket.OnError += OnSocketError;
                            Socket.OnOpen += OnSocketOpened;
                            Socket.OnClose += OnSocketClosed;
                            Socket.OnMessage += OnSocketMessage;
                            Socket.Connect();

                            // IsAlive is checked before each wait, so a connection that is already
                            // up is logged at once. If all five waits pass without a connection,
                            // the loop ends with only the gray entries logged.
                            int attempt = 0;
                            while (attempt < 5)
                            {
                                if (Socket.IsAlive)
                                {
                                    Savelog((string)BoxInt(1740), Color.Blue);
                                    break;
                                }
                                // The wait lasts up to five times 3000 ms, about 15 seconds, and
                                // leaves the form responsive while it polls.
                                await Task.Delay(3000);
                                Savelog((string)BoxInt(1654), Color.Gray);
                                attempt++;
                            }
                        } catch (Exception ex)
                        {
                            Savelog((string)BoxInt(1814) + ex.Message + (string)BoxInt(532), Color.Red);
                        }
                    }
                }
            } catch (Exception ex)
            {
                Savelog((string)BoxInt(1878) + ex.Message + Resources2.ResourceStrings.RYVJr5LpfR(532), Color.Red);
            }

            try
            {
                // A null or empty channel list writes a fixed status and ends the handler.
                bool noChannels = SubscribedChannels == null || SubscribedChannels.Count <= 0;
                if (noChannels)
                {
                    BandStatus = Resources2.ResourceStrings.RYVJr5LpfR(1946);
                    StatusGrid.Rows[7].Cells[1].Value = BandStatus;
                    return;
                }
                string status = "";
                for (int i = 0; i < SubscribedChannels.Count; i++)
                {
                    string symbol = SubscribedChannels[i];
                    // A single symbol without both a bid and an ask stops the whole scan. Results
                    // already built for earlier symbols are dropped.
                    bool missingQuote = !BidPriceBySymbol.ContainsKey(symbol) || !AskPriceBySymbol.ContainsKey(symbol);
                    if (missingQuote)
                    {
                        BandStatus = (string)BoxInt(1982);
                        StatusGrid.Rows[7].Cells[1].Value = BandStatus;
                        return;
                    }
                    // The mid price must lie strictly between the bands. For bid 99 and ask 101,
                    // the mid is 100, which counts as out of range if either band is exactly 100.
                    double mid = (BidPriceBySymbol[symbol] + AskPriceBySymbol[symbol]) / 2d;
                    bool inRange = !(mid >= UpperBand[symbol]) && mid > LowerBand[symbol];
                    if (inRange)
                    {
                        status = status + (string)BoxInt(1516);
                    }
                    else
                    {
                        // Only the symbol's first three characters are shown. A shorter symbol
                        // throws an ArgumentOutOfRangeException, which is handled by the catch
                        // below.
                        status = status + (string)BoxInt(2024) + symbol.Substring(0, 3) + (string)BoxInt(2032);
                    }
                }
                BandStatus = status;
                StatusGrid.Rows[7].Cells[1].Value = BandStatus;
            } catch (Exception ex)
            {
                Savelog((string)BoxInt(2038) + ex.Message + (string)BoxInt(532), Color.Red);
                BandStatus = (string)BoxInt(2124);
                StatusGrid.Rows[7].Cells[1].Value = BandStatus;
            }
        }
    }
}
