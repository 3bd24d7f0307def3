/*
 * Connects the form to the trading gateway and restores saved settings in one async pass.
 * LoadAsync writes the encoded credentials and hedge flag to the profile file at SettingsFile,
 * then may parse a date from the ApiSecretTextBox text and run RunHedgeLoopAsync. When both
 * credential boxes are filled, it checks the connection, reads a last price, calls
 * Security.isAuthorized and fills the leg combo boxes and QuoteSymbols from GetSymbolsAsync. Local
 * helpers then read section Str(1014) back into the controls, the credential inputs are locked,
 * and with hedging off the position count decides which trading inputs stay enabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Trading;

namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Each early return below leaves the saved options unread and the groups and buttons in
        /// whatever state they had before the call. Each Application.Exit call ends the program
        /// instead.
        /// </summary>
        private async Task LoadAsync()
        {
            // Every key, section name, message and compare value in this method comes through this
            // lookup by numeric id.
            string Str(int id) => Resources2.ResourceStrings.Get(id);

            // Both values go through Shifrovka with the same arguments and differ only in the
            // input text. An empty result from either one stops the method before anything is
            // written to SettingsFile.
            string EncodedKey = Shifrovka(ApiKeyTextBox.Text, Str(912), Str(932), 2, Str(944), 256);
            string EncodedSecret = Shifrovka(SymbolTextBox.Text, Str(912), Str(932), 2, Str(944), 256);
            if (EncodedKey == "" || EncodedSecret == "")
            {
                Savelog(Str(8534), Color.Red);
                return;
            }

            // All settings go to the file path held in SettingsFile. Section Str(876) holds the
            // encoded keys, and section Str(1014) holds the options read back below.
            Win32.WritePrivateProfileString(Str(876), Str(896), EncodedKey, SettingsFile);
            Win32.WritePrivateProfileString(Str(876), Str(980), EncodedSecret, SettingsFile);
            Win32.WritePrivateProfileString(Str(876), Str(996), ApiSecretTextBox.Text, SettingsFile);
            // HedgeEnabled is stored here and read again at the end of the method to decide
            // whether the position check runs.
            HedgeEnabled = HedgeCheckBox.Checked;
            if (!HedgeCheckBox.Checked)
                Win32.WritePrivateProfileString(Str(1014), Str(1028), Str(8626), SettingsFile);
            else
                Win32.WritePrivateProfileString(Str(1014), Str(1028), Str(1052), SettingsFile);

            // The text is split on '_' and the second part gives two 2-character pieces. For
            // "AB_CDEF", Currency is "CD" and Venue is "EF". These are joined with Str(554) and
            // the current year, then parsed with format Str(8644) into LastHeartbeat2.
            if (ApiSecretTextBox.Text.Contains(Str(8632)))
            {
                HasOpenHedge = true;
                string[] Symbols = ApiSecretTextBox.Text.Split(new char[] { '_' });
                string Currency = Symbols[1].Substring(0, 2);
                string Venue = Symbols[1].Substring(2, 2);
                CultureInfo Culture = CultureInfo.InvariantCulture;
                string Prefix = Str(8644);
                string Suffix = Currency + Str(554) + Venue + Str(554) + DateTime.Now.Year.ToString();
                // A failed parse shows the text it tried and today's date, waits five seconds on
                // the calling thread and exits the application.
                if (!DateTime.TryParseExact(Suffix, Prefix, Culture, DateTimeStyles.None, out LastHeartbeat2))
                {
                    MessageBox.Show(Str(8668) + Suffix + Str(8840) + DateTime.Now.ToShortDateString());
                    Thread.Sleep(5000);
                    Application.Exit();
                    return;
                }
                Savelog(Str(8862) + LastHeartbeat2.ToString() + Str(8910), Color.Green);
            }
            else
                HasOpenHedge = false;

            if (HasOpenHedge)
                Savelog(Str(8946), Color.Green);
            // IsLive starts true so the exit check below can only fire when RunHedgeLoopAsync ran
            // and returned false.
            bool IsLive = true;
            if (HasOpenHedge)
                IsLive = await RunHedgeLoopAsync();
            if (HasOpenHedge && !IsLive)
            {
                MessageBox.Show(Str(9050));
                Thread.Sleep(5000);
                Application.Exit();
                return;
            }

            // The whole gateway block runs only when both boxes hold text. Otherwise the combo
            // boxes keep their earlier items, and the settings are read against those items.
            if (ApiKeyTextBox.Text != "" && SymbolTextBox.Text != "")
            {
                OrderGateway.ApiKey = ApiKeyTextBox.Text;
                OrderGateway.ApiSecret = SymbolTextBox.Text;
                bool Connected = await OrderGateway.CheckConnectionAsync();
                if (!Connected)
                {
                    Savelog(Str(9086) + OrderGateway.BaseUrl + Str(532), Color.Red);
                    return;
                }

                // An empty string means the price call failed. The returned text is also passed to
                // Security.isAuthorized as its third argument.
                string Label = await OrderGateway.GetLastPriceAsync(Str(9150));
                if (Label == "")
                {
                    Savelog(Str(9160) + OrderGateway.BaseUrl + Str(532), Color.Red);
                    return;
                }
                Savelog(Str(9260) + Label + Str(532), Color.Black);

                string Note;
                // A false result logs, shows a message containing Note and exits the application,
                // so nothing after this runs.
                if (!Security.isAuthorized(ApiSecretTextBox.Text, Str(9290), Label, out Note))
                {
                    Savelog(Str(9302), Color.Red);
                    MessageBox.Show(Str(9358) + Note + Str(532));
                    Application.Exit();
                    return;
                }
                Savelog(Str(9396), Color.Blue);

                // This extra check runs only when the text contains Str(9456). GetLatencyAsync
                // must return a value equal to PrimaryKey or Cooldown. A null value or a mismatch
                // shows a message and returns without loading the symbol lists.
                if (ApiSecretTextBox.Text.Contains(Str(9456)))
                {
                    Savelog(Str(9468), Color.Blue);
                    int? MinQuantity = await OrderGateway.GetLatencyAsync();
                    if (!MinQuantity.HasValue)
                    {
                        MessageBox.Show(Str(9572));
                        return;
                    }
                    int Attempts = MinQuantity.Value;
                    if (Attempts != PrimaryKey && Attempts != Cooldown)
                    {
                        MessageBox.Show(Str(9638) + Attempts.ToString() + Str(9714) + PrimaryKey.ToString() + Str(9714) + Cooldown.ToString());
                        return;
                    }
                    Savelog(Str(9720), Color.Blue);
                }

                // A null or empty list returns before any combo box is cleared, so the earlier
                // items stay in place.
                List<OrderGateway.SymbolInfo2> Instruments = await OrderGateway.GetSymbolsAsync();
                if (Instruments == null || Instruments.Count <= 0)
                {
                    Savelog(Str(9784) + OrderGateway.BaseUrl + Str(532), Color.Red);
                    return;
                }

                // Clearing every list before the loop keeps a repeated load from adding the same
                // symbols twice.
                if (MainLegComboBox.Items != null) MainLegComboBox.Items.Clear();
                if (Leg2ComboBox.Items != null) Leg2ComboBox.Items.Clear();
                if (Leg3ComboBox.Items != null) Leg3ComboBox.Items.Clear();
                if (Leg4ComboBox.Items != null) Leg4ComboBox.Items.Clear();
                if (Leg5ComboBox.Items != null) Leg5ComboBox.Items.Clear();
                if (Leg6ComboBox.Items != null) Leg6ComboBox.Items.Clear();
                if (Leg7ComboBox.Items != null) Leg7ComboBox.Items.Clear();
                if (Leg8ComboBox.Items != null) Leg8ComboBox.Items.Clear();
                if (QuoteSymbols != null) QuoteSymbols.Clear();

                for (int Index = 0; Index < Instruments.Count; Index++)
                {
                    // Entries are skipped by matching on both Symbol and ToString().
                    // Leg2ComboBox gets Symbol while the other lists get ToString(), so their
                    // contents can differ.
                    if (Instruments[Index].Symbol.Contains(Str(560)) || Instruments[Index].Symbol.Contains(Str(9866)) || Instruments[Index].ToString().Contains(Str(9876)))
                        continue;
                    MainLegComboBox.Items.Add(Instruments[Index].ToString());
                    Leg2ComboBox.Items.Add(Instruments[Index].Symbol);
                    Leg3ComboBox.Items.Add(Instruments[Index].ToString());
                    Leg4ComboBox.Items.Add(Instruments[Index].ToString());
                    Leg5ComboBox.Items.Add(Instruments[Index].ToString());
                    Leg6ComboBox.Items.Add(Instruments[Index].ToString());
                    Leg7ComboBox.Items.Add(Instruments[Index].ToString());
                    Leg8ComboBox.Items.Add(Instruments[Index].ToString());
                    QuoteSymbols.Add(Instruments[Index].ToString());
                }
            }

            // One buffer serves every ReadSetting call. Its capacity matches the 255 passed as the
            // size, so longer stored values come back cut short.
            StringBuilder Buffer = new StringBuilder(255);

            // Reads a key from section Str(1014), the section the hedge flag is written to above.
            // A missing key returns the empty default.
            string ReadSetting(int key)
            {
                Win32.GetPrivateProfileString(Str(1014), Str(key), "", Buffer, 255, SettingsFile);
                return Buffer.ToString();
            }

            void ReadCheck(CheckBox box, int key)
            {
                // A box is checked only when the stored text equals Str(1052), the same value
                // written for hedge-on. A missing key gives "" and leaves the box unchecked.
                box.Checked = ReadSetting(key) == Str(1052);
            }

            void ReadChoice(ComboBox box, int key)
            {
                string value = ReadSetting(key);
                // A saved value is used only when it is one of the box's items. Otherwise the box
                // shows its first item, so a symbol that is no longer listed falls back silently.
                if (box.Items.Contains(value))
                    box.Text = value;
                else
                    box.Text = box.Items[0].ToString();
            }

            void ReadNumber(NumericUpDown box, int key)
            {
                // Both '.' and ',' become Separator, so "1.5" and "1,5" both turn into "1" +
                // Separator + "5". If parsing fails, Number is 0, and NumericUpDown.Value
                // throws when 0 is outside the control's Minimum..Maximum.
                decimal.TryParse(ReadSetting(key).Replace('.', ',').Replace(',', Separator), out decimal Number);
                box.Value = Number;
            }

            ReadCheck(Leg3CheckBox, 9886);
            ReadCheck(Leg4CheckBox, 9908);
            ReadCheck(Leg5CheckBox, 9930);
            ReadCheck(Leg6CheckBox, 9952);
            ReadCheck(Leg7CheckBox, 9974);
            ReadCheck(Leg8CheckBox, 9996);
            ReadCheck(SoundCheckBox, 10018);
            ReadCheck(DataFileCheckBox, 10038);
            ReadCheck(Option3CheckBox, 10054);
            ReadCheck(Option4CheckBox, 10072);
            ReadCheck(Option5CheckBox, 10084);
            ReadCheck(Option6CheckBox, 10104);
            ReadCheck(Option7CheckBox, 10122);
            ReadCheck(Option8CheckBox, 10142);

            // These calls depend on the symbol loop above having filled the lists, because
            // ReadChoice matches saved text against Items.
            ReadChoice(MainLegComboBox, 10156);
            ReadChoice(Leg2ComboBox, 10172);
            ReadChoice(Leg3ComboBox, 10188);
            ReadChoice(Leg4ComboBox, 10204);
            ReadChoice(Leg5ComboBox, 10220);
            ReadChoice(Leg6ComboBox, 10236);
            ReadChoice(Leg7ComboBox, 10252);
            ReadChoice(Leg8ComboBox, 10268);

            ReadNumber(CooldownUpDown, 10284);
            ReadNumber(ToleranceUpDown, 10296);
            ReadNumber(Leg2SizeUpDown, 10312);
            ReadNumber(StatusIntervalUpDown, 10330);
            ReadNumber(TargetDeltaUpDown, 10346);
            ReadNumber(LeverageUpDown, 10366);
            ReadNumber(Leg3SizeUpDown, 10374);
            ReadNumber(Leg4SizeUpDown, 10392);
            ReadNumber(Leg5SizeUpDown, 10410);
            ReadNumber(Leg6SizeUpDown, 10428);
            ReadNumber(Leg7SizeUpDown, 10446);
            ReadNumber(Leg8SizeUpDown, 10464);
            ReadNumber(ChartPointsUpDown, 10482);
            ReadNumber(DepthLevelsUpDown, 10504);
            ReadNumber(DepthIntervalUpDown, 10524);
            ReadNumber(BandWidthUpDown, 10532);

            // NoteTextBox takes the raw stored string with no check.
            NoteTextBox.Text = ReadSetting(10548);

            // From here the trading groups open and the credential inputs, the hedge box and
            // ConnectButton are disabled, so the settings written at the start can't be changed
            // without a restart.
            SettingsGroup.Enabled = true;
            ChartGroup.Enabled = true;
            OrdersGroup.Enabled = true;
            LogGroup.Enabled = true;
            ConnectButton.Enabled = false;
            BalanceButton.Enabled = true;
            CloseAllButton.Enabled = true;
            ApiSecretTextBox.Enabled = false;
            ApiKeyTextBox.Enabled = false;
            SymbolTextBox.Enabled = false;
            ApiSecretLabel.Enabled = false;
            SymbolLabel.Enabled = false;
            ApiKeyLabel.Enabled = false;
            HedgeCheckBox.Enabled = false;

            if (!HedgeEnabled)
            {
                // Only runs when hedging is off. The result is read from OrderGateway.PositionCount
                // rather than returned.
                await OrderGateway.GetPositionsAsync("");
                // The sign of PositionCount after the positions call picks the outcome. Negative
                // marks the form disconnected, positive locks the trading inputs, and exactly 0
                // leaves everything enabled.
                if (OrderGateway.PositionCount < 0d)
                {
                    Savelog(Str(10564), Color.Red);
                    IsConnected = false;
                }
                else if (OrderGateway.PositionCount > 0d)
                {
                    // A positive count locks leg selection, leg checkboxes, leg sizes and
                    // StartButton. Controls such as CooldownUpDown, ToleranceUpDown and the option
                    // checkboxes stay editable.
                    Savelog(Str(10650), Color.Orange);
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
                }
            }
        }
    }
}
