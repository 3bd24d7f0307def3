/*
 * Closes every open position with a market order on the opposite side, cancels any unfilled
 * orders, then enables or disables the form's settings controls based on
 * OrderGateway.PositionCount. Positions and orders are each fetched from OrderGateway, but the
 * decisions read the gateway's PositionCount and OrderCount rather than the returned lists. Every
 * failure path logs, sets IsConnected to false and returns at once, so no later step runs,
 * including the control update. The method shares OrderGateway and IsConnected with the rest of
 * the form and must be awaited for its steps to complete in order.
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
        private async Task CloseAllAsync()
        {
            Savelog("★保有ポジション有無チェック！！", Color.Blue);
            // The count checks below run only after this await returns. The loop walks the
            // returned list, not PositionCount, so the number of closing orders sent follows
            // positions.Count.
            var positions = await OrderGateway.GetPositionsAsync("");

            // A negative PositionCount aborts before any order is sent; zero skips closing but
            // still goes on to the order cancellation step.
            if (OrderGateway.PositionCount < 0d)
            {
                Savelog("★処理を中断しました", Color.Red);
                // The controls keep whatever enabled state they already had, because the toggle at
                // the end of the method is never reached.
                IsConnected = false;
                return;
            }

            // Only a positive PositionCount closes positions, and the same check later decides
            // whether the controls are locked.
            if (OrderGateway.PositionCount > 0d)
            {
                // 保有ポジションを成行注文で決済
                for (int i = 0; i < positions.Count; i++)
                {
                    // The quantity picks the side: a long position (positive quantity) closes with
                    // a sell of that quantity, a short one with a buy of its absolute value.
                    if (positions[i].CurrentQty > 0d)
                    {
                        // A null result stops the whole method at this position. Later positions
                        // stay open and no pending orders are cancelled.
                        var result = await OrderGateway.PlaceMarketOrderAsync(positions[i].Symbol, "sell", positions[i].CurrentQty);
                        if (result == null)
                        {
                            Savelog("★決済注文エラー(" + OrderGateway.BaseUrl + ")", Color.Red);
                            // Orders already sent for earlier positions in the loop are not undone
                            // when a later one fails.
                            IsConnected = false;
                            return;
                        }
                        Savelog("●決済注文：" + result.OrderId + " を送信しました", Color.Green);
                        // For a long position Math.Abs returns the quantity unchanged. For a short
                        // position of -3, the buy above was sent for 3 and this line logs 3.
                        Savelog("●" + positions[i].Symbol + "：数量 " + Math.Abs(positions[i].CurrentQty) + " を決済", Color.Black);
                    }
                    else
                    {
                        var result = await OrderGateway.PlaceMarketOrderAsync(positions[i].Symbol, "buy", Math.Abs(positions[i].CurrentQty));
                        if (result == null)
                        {
                            Savelog("★決済注文エラー(" + OrderGateway.BaseUrl + ")", Color.Red);
                            IsConnected = false;
                            return;
                        }
                        Savelog("●決済注文：" + result.OrderId + " を送信しました", Color.Green);
                        Savelog("●" + positions[i].Symbol + "：数量 " + Math.Abs(positions[i].CurrentQty) + " を決済", Color.Black);
                    }
                }
            }

            // Orders are fetched even when no position was closed, so pending orders are cancelled
            // in either case.
            var orders = await OrderGateway.GetOrdersAsync("");

            // OrderCount gates cancellation the way PositionCount gates closing: negative
            // aborts, zero skips.
            if (OrderGateway.OrderCount < 0d)
            {
                Savelog("★処理を中断しました", Color.Red);
                IsConnected = false;
                return;
            }

            // A null list with a positive OrderCount skips cancellation without aborting or
            // logging anything.
            if (OrderGateway.OrderCount > 0d && orders != null)
            {
                // 未約定注文の取消
                for (int j = 0; j < orders.Count; j++)
                {
                    // The returned message is not checked. Each order is attempted and logged in
                    // turn, whatever the previous cancel returned, and a failed cancel does not
                    // clear IsConnected.
                    var message = await OrderGateway.CancelOrderAsync(orders[j].OrderId);
                    Savelog("●注文取消(" + message + ")", Color.Red);
                }
            }

            // PositionCount is read again here, so a value that turned negative during the awaits
            // above aborts before the controls change.
            if (OrderGateway.PositionCount < 0d)
            {
                Savelog("★処理を中断しました", Color.Red);
                IsConnected = false;
                return;
            }

            // A positive PositionCount disables every settings control, including StartButton; any
            // other value enables them all, so both lists must list the same controls.
            if (OrderGateway.PositionCount > 0d)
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
                Leg7SizeUpDown.Enabled = false;
                Leg8SizeUpDown.Enabled = false;
                ResetButton.Enabled = false;
                OpenHedgeButton.Enabled = false;
            }
            else
            {
                // Positions are not fetched again after the closing orders, so this branch runs
                // only when the gateway's PositionCount is not positive at this point.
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
                Leg7SizeUpDown.Enabled = true;
                Leg8SizeUpDown.Enabled = true;
                ResetButton.Enabled = true;
                OpenHedgeButton.Enabled = true;
            }
        }
    }
}
