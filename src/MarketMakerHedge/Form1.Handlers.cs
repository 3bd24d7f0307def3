/*
 * Holds helper and event-handler methods for the main form: text decryption, three click or save
 * handlers, two alert sounds and disposal. The decryptor turns a Base64 string back into text, and
 * any failure surfaces as a message box plus an empty result instead of an exception. The three
 * handlers each hand the form, the sender and the event arguments to a separate async state
 * machine and start it, so the UI thread regains control at the first pending await. The sound
 * methods log playback errors to the form log in red rather than letting them escape.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.IO;
using System.Media;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using WebSocketSharp;
using System.Runtime.CompilerServices;
using System.Windows.Forms.DataVisualization.Charting;

namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DeShifrovka(string ciphText, string sol = "SALT_PLACEHOLDER", string cryptographicAlgorithm = "SHA1", int passIter = 2, string initVec = "IV_PLACEHOLDER16", int keySize = 256)
        {
            byte[] bytes;
            string text = "";
            try
            {
                string password = (string)BoxInt(2328);
                if (string.IsNullOrEmpty(ciphText))
                {
                    text = "";
                }
                else
                {
                    byte[] rgbIV = Encoding.ASCII.GetBytes(initVec);
                    byte[] sol2 = Encoding.ASCII.GetBytes(sol);
                    byte[] array = Convert.FromBase64String(ciphText);
                    PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(password, sol2, cryptographicAlgorithm, passIter);
                    // The key size is given in bits, so 256 requests 32 key bytes from the
                    // derivation.
                    byte[] rgbKey = passwordDeriveBytes.GetBytes(keySize / 8);
                    RijndaelManaged rijndaelManaged = new RijndaelManaged();
                    rijndaelManaged.Mode = CipherMode.CBC;
                    // Sized to the ciphertext because padded CBC plaintext is never longer than
                    // its ciphertext, so 48 input bytes need at most 48 output bytes.
                    bytes = new byte[array.Length];
                    int count = 0;
                    ICryptoTransform transform = rijndaelManaged.CreateDecryptor(rgbKey, rgbIV);
                    try
                    {
                        MemoryStream memoryStream = new MemoryStream(array);
                        try
                        {
                            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
                            try
                            {
                                // count is the number of plaintext bytes actually produced, and
                                // only that many are decoded into the returned string.
                                count = cryptoStream.Read(bytes, 0, bytes.Length);
                                memoryStream.Close();
                                cryptoStream.Close();
                            }
                            finally
                            {
                                if (cryptoStream != null)
                                {
                                    cryptoStream.Dispose();
                                }
                            }
                        }
                        finally
                        {
                            if (memoryStream != null)
                            {
                                memoryStream.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        if (transform != null)
                        {
                            transform.Dispose();
                        }
                    }
                    // Clear releases the cipher object's key material and resources once the
                    // transform has been disposed.
                    rijndaelManaged.Clear();
                    text = Encoding.UTF8.GetString(bytes, 0, count);
                }
            }
            catch (Exception e)
            {
                // Any failure, including bad Base64, a wrong key or bad padding, shows the
                // exception source and message and yields an empty string.
                MessageBox.Show(string.Concat(e.Source, (string)BoxInt(532), e.Message), (string)BoxInt(2352));
                text = "";
            }
            return text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveLegSizes(object sender, EventArgs e)
        {
            // Fills a fresh state machine with the form, the sender and the args; state -1 marks
            // it as not yet started.
            AsyncSaveHandler stateMachine = new AsyncSaveHandler();
            stateMachine.owner = this;
            stateMachine.sender = sender;
            stateMachine.Args = e;
            stateMachine.builder = AsyncVoidMethodBuilder.Create();
            stateMachine.state = -1;
            AsyncVoidMethodBuilder builder = stateMachine.builder;
            // Start runs the state machine on the calling thread until its first incomplete await,
            // then returns without waiting for the save to finish.
            builder.Start(ref stateMachine);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveOpenHedge(object sender, EventArgs e)
        {
            // Same start pattern as SaveLegSizes, but with its own state machine type for this
            // save.
            DictionaryWalker stateMachine = new DictionaryWalker();
            stateMachine.owner = this;
            stateMachine.sender = sender;
            stateMachine.Args = e;
            stateMachine.builder = AsyncVoidMethodBuilder.Create();
            stateMachine.state = -1;
            AsyncVoidMethodBuilder builder = stateMachine.builder;
            builder.Start(ref stateMachine);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenHedgeButton_Click(object sender, EventArgs e)
        {
            // Same start pattern; exceptions from an async void body are not returned to this
            // caller.
            ClickHandlerStateMachine stateMachine = new ClickHandlerStateMachine();
            stateMachine.Owner = this;
            stateMachine.sender = sender;
            stateMachine.Args = e;
            stateMachine.Builder = AsyncVoidMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncVoidMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayTP()
        {
            try
            {
                // Play loads the file named by TakeProfitSound and plays it on another thread, so
                // the handler is not blocked; a missing or invalid file throws here and is logged.
                SoundPlayer soundPlayer = new SoundPlayer(TakeProfitSound);
                soundPlayer.Play();
            }
            catch (Exception ex)
            {
                Savelog(string.Concat((string)BoxInt(2390), ex.Message, (string)BoxInt(532)), Color.Red);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlaySL()
        {
            try
            {
                // Same as PlayTP but plays the file named by StopLossSound.
                SoundPlayer soundPlayer = new SoundPlayer(StopLossSound);
                soundPlayer.Play();
            }
            catch (Exception ex)
            {
                Savelog(string.Concat((string)BoxInt(2456), ex.Message, (string)BoxInt(532)), Color.Red);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // Designer components are only disposed on explicit disposal, not on the finalizer
            // path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
