/*
 * Calls the static OrderGateway against an Exchange that serves a canned reply. Each test checks
 * how a call parses a good reply, what it gives back on a rejected one, and the request it builds.
 * Results and side effects live in static fields, such as LotSizes, TickSizes, PositionCount,
 * OrderCount, BaseUrl and LastNonce. Tests therefore set the sizes they depend on before a call
 * and read those fields after it, and values left behind carry into later tests.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using App.Trading;
using Xunit;
using static MarketMakerHedge.Tests.Priv;

namespace MarketMakerHedge.Tests
{
    public class OrderGatewayTests
    {
        /// <summary>
        /// ETHUSD's lot of 10 differs from XBTUSD's 1, so the test below can see that each lot size
        /// was parsed separately.
        /// </summary>
        private const string Instruments = "[{\"symbol\":\"XBTUSD\",\"lotSize\":1,\"tickSize\":0.5},{\"symbol\":\"ETHUSD\",\"lotSize\":10,\"tickSize\":0.05}]";

        [Fact]
        public async Task CheckConnectionFillsStepsAndRefusesAnErrorReply()
        {
            using (Exchange exchange = new Exchange(Instruments))
            {
                Assert.True(await OrderGateway.CheckConnectionAsync());
                Assert.Equal(10d, OrderGateway.LotSizes["ETHUSD"]);
                Assert.Equal(0.5d, OrderGateway.TickSizes["XBTUSD"]);
                // The check sends exactly one request, and it is a GET.
                Assert.StartsWith("GET ", exchange.Seen().Single());
            }
            // An object carrying an error turns the check false, even though the reply is valid
            // JSON.
            using (new Exchange("{\"error\":{\"message\":\"bad\"}}"))
                Assert.False(await OrderGateway.CheckConnectionAsync());
        }

        [Fact]
        public async Task GetSymbolsListsTheInstruments()
        {
            using (new Exchange(Instruments))
            {
                var symbols = await OrderGateway.GetSymbolsAsync();
                Assert.Equal(new[] { "XBTUSD", "ETHUSD" }, symbols.Select(symbol => symbol.ToString()));
            }
        }

        [Fact]
        public async Task GetPositionsKeepsTheOpenOnesAndCountsThem()
        {
            using (new Exchange("[{\"symbol\":\"XBTUSD\",\"currentQty\":5},{\"symbol\":\"ETHUSD\",\"currentQty\":0},{\"symbol\":\"ADAZ\",\"currentQty\":-2}]"))
            {
                // The ETHUSD entry with quantity 0 is dropped. PositionCount counts the two that
                // remain, and filtering by symbol brings it to 1.
                var all = await OrderGateway.GetPositionsAsync("");
                Assert.Equal(new[] { "XBTUSD", "ADAZ" }, all.Select(position => position.Symbol));
                Assert.Equal(2d, OrderGateway.PositionCount);
                var one = await OrderGateway.GetPositionsAsync("ADAZ");
                Assert.Equal(-2d, one.Single().CurrentQty);
                Assert.Equal(1d, OrderGateway.PositionCount);
            }
            using (new Exchange(S(7206) + "{\"message\":\"denied\"}"))
            {
                // An error reply gives null and sets PositionCount to -1.
                Assert.Null(await OrderGateway.GetPositionsAsync(""));
                Assert.Equal(-1d, OrderGateway.PositionCount);
            }
        }

        [Fact]
        public async Task GetOrdersKeepsOnlyOpenEntriesWithQuantityAndPrice()
        {
            // Entry "c" is dropped for its Filled status and "d" for having no leavesQty. "a" and
            // "b" remain under their two statuses.
            string reply = "[" +
                "{\"orderID\":\"a\",\"symbol\":\"XBTUSD\",\"ordStatus\":\"" + S(7512) + "\",\"leavesQty\":1,\"price\":10}," +
                "{\"orderID\":\"b\",\"symbol\":\"ETHUSD\",\"ordStatus\":\"" + S(7522) + "\",\"leavesQty\":2,\"price\":20}," +
                "{\"orderID\":\"c\",\"symbol\":\"XBTUSD\",\"ordStatus\":\"Filled\",\"leavesQty\":3,\"price\":30}," +
                "{\"orderID\":\"d\",\"symbol\":\"XBTUSD\",\"ordStatus\":\"" + S(7512) + "\",\"price\":40}]";
            using (new Exchange(reply))
            {
                Assert.Equal(new[] { "a", "b" }, (await OrderGateway.GetOrdersAsync("")).Select(order => order.OrderId));
                Assert.Equal(2d, OrderGateway.OrderCount);
                Assert.Equal(new[] { "a" }, (await OrderGateway.GetOrdersAsync("XBTUSD")).Select(order => order.OrderId));
                Assert.Equal(1d, OrderGateway.OrderCount);
            }
            using (new Exchange(S(7504)))
            {
                // Unlike positions, a rejected orders reply leaves OrderCount at 0, not -1.
                Assert.Null(await OrderGateway.GetOrdersAsync(""));
                Assert.Equal(0d, OrderGateway.OrderCount);
            }
        }

        // The signed calls stop at their hidden content type and take their
        // error path; BaseUrl keeps the request they built and the error text.
        [Fact]
        public async Task PlaceOrderCutsQuantityToTheLotAndPriceToTheTick()
        {
            OrderGateway.LotSizes["XBTUSD"] = 2d;
            OrderGateway.TickSizes["XBTUSD"] = 0.5d;
            using (new Exchange("{\"orderID\":\"o1\"}"))
            {
                // With lot 2, quantity 7 is cut down to 6. With tick 0.5, price 100.3 becomes
                // 100.5. Both show in the body BaseUrl keeps.
                Assert.Null(await OrderGateway.PlaceOrderAsync("XBTUSD", "side", 7d, 100.3d));
                string body = string.Concat(S(7016), "XBTUSD", S(7042), "side", S(7070), "6", S(7104), "100.5", S(7130));
                Assert.StartsWith(body + S(532) + S(6876), (string)OrderGateway.BaseUrl);
            }
        }

        [Fact]
        public async Task PlaceMarketOrderBuildsTheCutQuantityWithoutPrice()
        {
            OrderGateway.LotSizes["XBTUSD"] = 2d;
            using (new Exchange("{\"orderID\":\"o2\"}"))
            {
                // Lot 2 cuts 5 down to 4. The body ends in S(7592) and carries no price field.
                Assert.Null(await OrderGateway.PlaceMarketOrderAsync("XBTUSD", "sell", 5d));
                string body = string.Concat(S(7016), "XBTUSD", S(7042), "sell", S(7070), "4", S(7592));
                Assert.StartsWith(body + S(532) + S(6876), (string)OrderGateway.BaseUrl);
            }
        }

        [Fact]
        public async Task CancelOrderNamesTheOrderAndGivesEmptyOnFailure()
        {
            using (new Exchange("[{\"orderID\":\"o3\"}]"))
            {
                // The signed cancel fails, so the result is "". BaseUrl still names the order
                // "o3".
                Assert.Equal("", await OrderGateway.CancelOrderAsync("o3"));
                Assert.StartsWith(S(7246) + "o3" + S(7274) + S(532) + S(6876), (string)OrderGateway.BaseUrl);
            }
        }

        [Fact]
        public async Task GetCandlesReadsTheBars()
        {
            using (Exchange exchange = new Exchange("[{\"timestamp\":\"2026-01-02T00:00:00.000Z\",\"open\":1,\"high\":4,\"low\":0.5,\"close\":3,\"volume\":9}]"))
            {
                var candle = (await OrderGateway.GetCandlesAsync("XBTUSD", "Day", 2)).Single();
                Assert.Equal(new[] { 1d, 4d, 0.5d, 3d }, new[] { candle.Open, candle.High, candle.Low, candle.Close });
                Assert.Equal(9L, candle.Volume);
                // The single request carries the symbol after S(7922).
                Assert.Contains(S(7922) + "XBTUSD", exchange.Seen().Single());
            }
        }

        [Fact]
        public async Task GetBalanceSplitsTheBookIntoBidsAndReversedAsks()
        {
            string reply = "[" +
                "{\"side\":\"" + S(8082) + "\",\"size\":1,\"price\":103}," +
                "{\"side\":\"" + S(8082) + "\",\"size\":2,\"price\":102}," +
                "{\"side\":\"" + S(8072) + "\",\"size\":3,\"price\":101}," +
                "{\"side\":\"" + S(8072) + "\",\"size\":4,\"price\":100}]";
            using (new Exchange(reply))
            {
                var book = await OrderGateway.GetBalanceAsync("XBTUSD");
                // The S(8072) rows are kept in reply order, 101 then 100. The S(8082) rows are
                // reversed to 102 then 103, and their sizes follow them.
                Assert.Equal(new[] { 101d, 100d }, book.Bids.Select(point => point.Price));
                Assert.Equal(new[] { 3d, 4d }, book.Bids.Select(point => point.Size));
                Assert.Equal(new[] { 102d, 103d }, book.Asks.Select(point => point.Price));
                Assert.Equal(new[] { 2d, 1d }, book.Asks.Select(point => point.Size));
            }
        }

        [Fact]
        public async Task ServerInfoGivesFundsAndMarginInWholeUnits()
        {
            using (new Exchange("{\"funds\":123456789,\"marginBalance\":250000000}"))
                Assert.Equal((1.23456789).ToString() + S(8178) + (2.5).ToString() + S(8186), await OrderGateway.GetServerInfoAsync());
        }

        [Fact]
        public async Task ServerTimeLatencyAndLastPriceReadTheirFigures()
        {
            using (new Exchange("{\"timestamp\":1700000000000,\"referrerAccount\":42}"))
            {
                Assert.Equal((1700000000000d).ToString(), await OrderGateway.GetServerTimeAsync());
                // GetLatencyAsync gives the referrerAccount field of the same reply, 42.
                Assert.Equal(42, await OrderGateway.GetLatencyAsync());
            }
            using (Exchange exchange = new Exchange("\"12345.5\""))
            {
                Assert.Equal("12345.5", await OrderGateway.GetLastPriceAsync("XBTUSD"));
                // The symbol travels in the signed call's JSON body.
                Assert.EndsWith(" " + S(7694) + "XBTUSD" + S(7274), exchange.Seen().Single());
            }
        }

        /// <summary>
        /// Three reply shapes that every call below must reject: an array of a number, an
        /// S(7206)-prefixed object, and a message object holding S(398).
        /// </summary>
        public static readonly object[][] Rejected =
        {
            new object[] { "[1]" },
            new object[] { S(7206) + "{\"x\":1}" },
            new object[] { "{\"message\":\"" + S(398) + "\"}" },
        };

        [Theory]
        [MemberData(nameof(Rejected))]
        public async Task RejectedRepliesGiveNullEmptyOrFalse(string reply)
        {
            using (new Exchange(reply))
            {
                Assert.False(await OrderGateway.CheckConnectionAsync());
                Assert.Null(await OrderGateway.GetSymbolsAsync());
                Assert.Null(await OrderGateway.GetCandlesAsync("XBTUSD", "Day", 1));
                Assert.Null(await OrderGateway.GetBalanceAsync("XBTUSD"));
                // GetLastPriceAsync gives "" on rejection, while the others give null or false.
                Assert.Equal("", await OrderGateway.GetLastPriceAsync("XBTUSD"));
                Assert.Null(await OrderGateway.GetLatencyAsync());
            }
        }

        [Fact]
        public void NonceRisesStrictlyEvenWhenTheClockDoesNot()
        {
            MethodInfo next = typeof(OrderGateway).GetMethod("NextNonce", All);
            // Two calls in a row must rise even within the same clock tick.
            long first = (long)next.Invoke(null, null);
            Assert.True((long)next.Invoke(null, null) > first);
            // With LastNonce far above the clock, the next nonce is LastNonce + 1, so MaxValue -
            // 10 gives MaxValue - 9. LastNonce is reset afterwards so later calls follow the clock
            // again.
            OrderGateway.LastNonce = long.MaxValue - 10;
            Assert.Equal(long.MaxValue - 9, (long)next.Invoke(null, null));
            OrderGateway.LastNonce = 0;
        }

        [Fact]
        public void HmacMatchesTheRfc4231Vector()
        {
            // The key "Jefe" and this message make up the well-known HMAC-SHA256 test vector. A
            // match shows ComputeHmac takes the key first and the data second.
            byte[] mac = OrderGateway.ComputeHmac(Encoding.ASCII.GetBytes("Jefe"), Encoding.ASCII.GetBytes("what do ya want for nothing?"));
            Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843", BitConverter.ToString(mac).Replace("-", "").ToLower());
        }

        [Fact]
        public void DeShifrovkaReadsWhatShifrovkaWrote()
        {
            // The cipher must differ from the input and decrypt back to it. An empty string stays
            // empty.
            string cipher = Form1.Shifrovka("api-key-123");
            Assert.NotEqual("api-key-123", cipher);
            Assert.Equal("api-key-123", Form1.DeShifrovka(cipher));
            Assert.Equal("", Form1.Shifrovka(""));
        }
    }
}
