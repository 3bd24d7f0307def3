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
        /// Closes held positions, cancels resting orders, then locks or unlocks the settings
        /// controls. Any failure or negative mode value stops the run early and sets IsConnected to
        /// false, leaving later steps undone.
        /// </summary>
        private async Task InitializeAsync()
        {
            Savelog("★保有ポジション有無チェック！！", Color.Blue);
            var positions = await OrderGateway.GetPositionsAsync("");

            // A negative DefaultPrice aborts before any order is sent; zero skips closing but
            // still goes on to the order cancellation step.
            if (OrderGateway.DefaultPrice < 0d)
            {
                Savelog("★処理を中断しました", Color.Red);
                IsConnected = false;
                return;
            }

            // Only a positive DefaultPrice closes positions, and the same check later decides
            // whether the controls are locked.
            if (OrderGateway.DefaultPrice > 0d)
            {
                // 保有ポジションを成行注文で決済
                for (int i = 0; i < positions.Count; i++)
                {
                    // The quantity picks the side: a long position (positive quantity) closes with
                    // a sell of that quantity, a short one with a buy of its absolute value.
                    if (positions[i].CurrentQty > 0d)
                    {
                        var result = await OrderGateway.PlaceMarketOrderAsync(positions[i].Symbol, "sell", positions[i].CurrentQty);
                        // A null result ends the whole run at once, so positions after this one
                        // stay open and no orders are cancelled.
                        if (result == null)
                        {
                            Savelog("★決済注文エラー(" + OrderGateway.BaseUrl + ")", Color.Red);
                            IsConnected = false;
                            return;
                        }
                        Savelog("●決済注文：" + result.OrderId + " を送信しました", Color.Green);
                        // The logged quantity is always the absolute value, even in the branch
                        // that sent it signed.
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

            // Orders are fetched after closing, so any order created by the market orders above is
            // also in this list.
            var orders = await OrderGateway.GetOrdersAsync("");

            // DefaultQuantity gates cancellation the way DefaultPrice gates closing: negative
            // aborts, zero skips.
            if (OrderGateway.DefaultQuantity < 0d)
            {
                Savelog("★処理を中断しました", Color.Red);
                IsConnected = false;
                return;
            }

            // A null order list skips cancellation without aborting.
            if (OrderGateway.DefaultQuantity > 0d && orders != null)
            {
                // 未約定注文の取消
                for (int j = 0; j < orders.Count; j++)
                {
                    // The cancel result is only logged; a failed cancel does not stop the loop or
                    // change IsConnected.
                    var message = await OrderGateway.CancelOrderAsync(orders[j].OrderId);
                    Savelog("●注文取消(" + message + ")", Color.Red);
                }
            }

            // DefaultPrice is read again here, so a value that turned negative during the awaits
            // above aborts before the controls change.
            if (OrderGateway.DefaultPrice < 0d)
            {
                Savelog("★処理を中断しました", Color.Red);
                IsConnected = false;
                return;
            }

            // A positive DefaultPrice disables every settings control, including StartButton; any
            // other value enables them all, so both lists must list the same controls.
            if (OrderGateway.DefaultPrice > 0d)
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
                TypeSizeUpDown.Enabled = false;
                MaxOrdersUpDown.Enabled = false;
                ResetButton.Enabled = false;
                ExportButton.Enabled = false;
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
                TypeSizeUpDown.Enabled = true;
                MaxOrdersUpDown.Enabled = true;
                ResetButton.Enabled = true;
                ExportButton.Enabled = true;
            }
        }
    }
}
