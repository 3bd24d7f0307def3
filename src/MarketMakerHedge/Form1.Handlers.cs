using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Media;
using System.Net.Http;
using System.Security.Cryptography;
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
                bool flag = InputValidator.Invoke(ciphText, InputValidator.IsEmpty);
                if (flag)
                {
                    text = "";
                }
                else
                {
                    byte[] rgbIV = HashProvider.Invoke(Mosaic.Invoke(Mosaic.GreenInstance), initVec, HashProvider.GetBytes);
                    byte[] sol2 = HashProvider.Invoke(Mosaic.Invoke(Mosaic.GreenInstance), sol, HashProvider.GetBytes);
                    byte[] array = Base64Decoder.Invoke(ciphText, Base64Decoder.FromBase64);
                    PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(password, sol2, cryptographicAlgorithm, passIter);
                    byte[] rgbKey = KeyDerivationHelper.Invoke(passwordDeriveBytes, keySize / 8, KeyDerivationHelper.GetBytes);
                    RijndaelManaged rijndaelManaged = new RijndaelManaged();
                    CipherModeSetter.Invoke(rijndaelManaged, CipherMode.CBC, CipherModeSetter.SetMode);
                    bytes = new byte[array.Length];
                    int count = 0;
                    ICryptoTransform transform = CryptoTransformFactory.Invoke(rijndaelManaged, rgbKey, rgbIV, CryptoTransformFactory.CreateDecryptor);
                    try
                    {
                        MemoryStream memoryStream = new MemoryStream(array);
                        try
                        {
                            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
                            try
                            {
                                count = StreamReaderHelper.Invoke(cryptoStream, bytes, 0, bytes.Length, StreamReaderHelper.Read);
                                DisposableHelper.Invoke(memoryStream, DisposableHelper.Close);
                                DisposableHelper.Invoke(cryptoStream, DisposableHelper.Close);
                            }
                            finally
                            {
                                if (cryptoStream != null)
                                {
                                    DisposableHelper.Invoke(cryptoStream, DisposableHelper.Dispose);
                                }
                            }
                        }
                        finally
                        {
                            if (memoryStream != null)
                            {
                                DisposableHelper.Invoke(memoryStream, DisposableHelper.Dispose);
                            }
                        }
                    }
                    finally
                    {
                        if (transform != null)
                        {
                            DisposableHelper.Invoke(transform, DisposableHelper.Dispose);
                        }
                    }
                    DisposableHelper.Invoke(rijndaelManaged, DisposableHelper.Clear);
                    text = ByteDecoder.Invoke(Mosaic.Invoke(Mosaic.RedInstance), bytes, 0, count, ByteDecoder.GetString);
                }
            }
            catch (Exception e)
            {
                Quarry.Invoke(Sparrow.Invoke(ExceptionReader.Invoke(e, ExceptionReader.Origin), (string)BoxInt(532), ExceptionReader.Invoke(e, ExceptionReader.Message), Sparrow.Instance), (string)BoxInt(2352), Quarry.Instance);
                text = "";
            }
            return text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTpRequested(object sender, EventArgs e)
        {
            AsyncSaveHandler stateMachine = new AsyncSaveHandler();
            stateMachine.owner = this;
            stateMachine.sender = sender;
            stateMachine.Args = e;
            stateMachine.builder = AsyncBuilderHelper.Invoke(AsyncBuilderHelper.Create);
            stateMachine.state = -1;
            AsyncVoidMethodBuilder builder = stateMachine.builder;
            builder.Start(ref stateMachine);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSlRequested(object sender, EventArgs e)
        {
            DictionaryWalker stateMachine = new DictionaryWalker();
            stateMachine.owner = this;
            stateMachine.sender = sender;
            stateMachine.Args = e;
            stateMachine.builder = AsyncBuilderHelper.Invoke(AsyncBuilderHelper.Create);
            stateMachine.state = -1;
            AsyncVoidMethodBuilder builder = stateMachine.builder;
            builder.Start(ref stateMachine);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDataRequested(object sender, EventArgs e)
        {
            ClickHandlerStateMachine stateMachine = new ClickHandlerStateMachine();
            stateMachine.Owner = this;
            stateMachine.sender = sender;
            stateMachine.Args = e;
            stateMachine.Builder = AsyncBuilderHelper.Invoke(AsyncBuilderHelper.Create);
            stateMachine.State = -1;
            AsyncVoidMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayTP()
        {
            try
            {
                SoundPlayer soundPlayer = new SoundPlayer(ClientOrderId);
                DisposableHelper.Invoke(soundPlayer, DisposableHelper.Play);
            }
            catch (Exception ex)
            {
                Savelog(Sparrow.Invoke((string)BoxInt(2390), ExceptionReader.Invoke(ex, ExceptionReader.Message), (string)BoxInt(532), Sparrow.Instance), LogCategory.Invoke(LogCategory.Error));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlaySL()
        {
            try
            {
                SoundPlayer soundPlayer = new SoundPlayer(LastAskText);
                DisposableHelper.Invoke(soundPlayer, DisposableHelper.Play);
            }
            catch (Exception ex)
            {
                Savelog(Sparrow.Invoke((string)BoxInt(2456), ExceptionReader.Invoke(ex, ExceptionReader.Message), (string)BoxInt(532), Sparrow.Instance), LogCategory.Invoke(LogCategory.Error));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            bool num = disposing;
            if (num)
            {
                bool num2 = components != null;
                if (num2)
                {
                    DisposableHelper.Invoke(components, DisposableHelper.Dispose);
                }
            }
            base.Dispose(disposing);
        }
    }
}
