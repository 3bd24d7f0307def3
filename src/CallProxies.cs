using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Trading;

// The call proxies the decompiled code routes framework calls through: each field is a delegate to
// the framework member it stands for, and each dispatcher calls the delegate it is handed.

internal static class StateReset
{
	public static readonly Action b28pPDufZ0 = Application.EnableVisualStyles;
	public static void OJOluKQZ5(Action call) { call(); }
}

internal static class Tundra
{
	public static readonly Action<bool> SecondaryInstance = Application.SetCompatibleTextRenderingDefault;
	public static void OJOluKQZ5(bool value, Action<bool> call) { call(value); }
}

internal static class HNDqJSpAUmibxlIc3k9
{
	public static readonly Action<Form> rQtpN57MKP = Application.Run;
	public static void OJOluKQZ5(Form form, Action<Form> call) { call(form); }
}

internal static class Sparrow
{
	public static readonly Func<string, string, string, string> Instance = string.Concat;
	public static string OJOluKQZ5(string a, string b, string c, Func<string, string, string, string> call) { return call(a, b, c); }
	public static string Invoke(string a, string b, string c, Func<string, string, string, string> call) { return call(a, b, c); }
}

internal static class Willow
{
	public static readonly Func<string, string, string> Instance = string.Concat;
	public static string OJOluKQZ5(string a, string b, Func<string, string, string> call) { return call(a, b); }
}

internal static class StringJoiner
{
	public static readonly Func<string[], string> JXHzBfUT1 = string.Concat;
	public static string OJOluKQZ5(string[] parts, Func<string[], string> call) { return call(parts); }
}

internal static class fQQVveU5Q6CyZD4sthD
{
	public static readonly Func<object, object, object, string> slXU31MtLh = string.Concat;
	public static string OJOluKQZ5(object a, object b, object c, Func<object, object, object, string> call) { return call(a, b, c); }
}

internal static class Rivet
{
	public static readonly Func<string, string, bool> Default = (a, b) => a == b;
	public static readonly Func<string, string, bool> Fallback = (a, b) => a != b;
	public static bool OJOluKQZ5(string a, string b, Func<string, string, bool> call) { return call(a, b); }
}

internal static class FileCheck
{
	public static readonly Func<string, string, bool> iOVSQ5r7O = (text, part) => text.Contains(part);
	public static bool OJOluKQZ5(string text, string part, Func<string, string, bool> call) { return call(text, part); }
}

internal static class StringMeasure
{
	public static readonly Func<string, int> ofp9dbWgul = text => text.Length;
	public static int OJOluKQZ5(string text, Func<string, int> call) { return call(text); }
}

internal static class TextSlicer
{
	public static readonly Func<string, int, int, string> nYo9vSXBPA = (text, start, length) => text.Substring(start, length);
	public static string OJOluKQZ5(string text, int start, int length, Func<string, int, int, string> call) { return call(text, start, length); }
}

internal static class CharacterSplitter
{
	public static readonly Func<string, char, char, string> yEhApKQKV = (text, from, to) => text.Replace(from, to);
	public static string OJOluKQZ5(string text, char from, char to, Func<string, char, char, string> call) { return call(text, from, to); }
}

internal static class ExceptionReader
{
	public static readonly Func<object, string> hNnZDV8bu = value => value.ToString();
	public static readonly Func<object, string> drSZHiq8K0 = value => ((string)value).ToLower();
	public static readonly Func<object, string> Message = value => ((Exception)value).Message;
	public static readonly Func<object, string> Origin = value => ((Exception)value).Source;
	public static string OJOluKQZ5(object value, Func<object, string> call) { return call(value); }
	public static string Invoke(object value, Func<object, string> call) { return call(value); }
}

internal static class InputValidator
{
	public static readonly Func<string, bool> IsEmpty = string.IsNullOrEmpty;
	public static bool Invoke(string text, Func<string, bool> call) { return call(text); }
}

internal static class NumberFormatter
{
	public delegate string Formatter(ref double value);
	public static readonly Formatter tXqZ3EWZbd = (ref double value) => value.ToString();
	public static string OJOluKQZ5(ref double value, Formatter call) { return call(ref value); }
}

internal static class iZebVMUPN2mMJTcjtoj
{
	public delegate string Formatter(ref double value, string format);
	public static readonly Formatter NTBUBA2CfN = (ref double value, string format) => value.ToString(format);
	public static string OJOluKQZ5(ref double value, string format, Formatter call) { return call(ref value, format); }
}

internal static class LongConverter
{
	public delegate string Formatter(ref long value);
	public static readonly Formatter kMNIcWbWv = (ref long value) => value.ToString();
	public static string OJOluKQZ5(ref long value, Formatter call) { return call(ref value); }
}

internal static class DecimalRounder
{
	public static readonly Func<double, int, double> Y2ZZy5ORxW = Math.Round;
	public static double OJOluKQZ5(double value, int digits, Func<double, int, double> call) { return call(value, digits); }
}

internal static class MathHelper
{
	public static readonly Func<double, double> uJ5Zjj9LTX = Math.Round;
	public static double OJOluKQZ5(double value, Func<double, double> call) { return call(value); }
}

internal static class ClockSource
{
	public static readonly Func<DateTime> Ge6nQcEVe = () => DateTime.Now;
	public static DateTime OJOluKQZ5(Func<DateTime> call) { return call(); }
}

internal static class TimeConverter
{
	public delegate long Reader(ref DateTime value);
	public static readonly Reader n2emLOKGx = (ref DateTime value) => value.Ticks;
	public static long OJOluKQZ5(ref DateTime value, Reader call) { return call(ref value); }
}

internal static class DelayInvoker
{
	public static readonly Action<int> y6hrfL7Xx = Thread.Sleep;
	public static void OJOluKQZ5(int milliseconds, Action<int> call) { call(milliseconds); }
}

internal static class Mosaic
{
	public static readonly Func<Encoding> RedInstance = () => Encoding.UTF8;
	public static readonly Func<Encoding> GreenInstance = () => Encoding.ASCII;
	public static Encoding OJOluKQZ5(Func<Encoding> call) { return call(); }
	public static Encoding Invoke(Func<Encoding> call) { return call(); }
}

internal static class HashProvider
{
	public static readonly Func<Encoding, string, byte[]> ioIMpRjZe = (encoding, text) => encoding.GetBytes(text);
	public static readonly Func<Encoding, string, byte[]> GetBytes = ioIMpRjZe;
	public static byte[] OJOluKQZ5(Encoding encoding, string text, Func<Encoding, string, byte[]> call) { return call(encoding, text); }
	public static byte[] Invoke(Encoding encoding, string text, Func<Encoding, string, byte[]> call) { return call(encoding, text); }
}

internal static class ByteDecoder
{
	public static readonly Func<Encoding, byte[], int, int, string> pADEsLJWuq = (encoding, bytes, index, count) => encoding.GetString(bytes, index, count);
	public static readonly Func<Encoding, byte[], int, int, string> GetString = pADEsLJWuq;
	public static string OJOluKQZ5(Encoding encoding, byte[] bytes, int index, int count, Func<Encoding, byte[], int, int, string> call) { return call(encoding, bytes, index, count); }
	public static string Invoke(Encoding encoding, byte[] bytes, int index, int count, Func<Encoding, byte[], int, int, string> call) { return call(encoding, bytes, index, count); }
}

internal static class Base64Decoder
{
	public static readonly Func<string, byte[]> FromBase64 = Convert.FromBase64String;
	public static byte[] Invoke(string text, Func<string, byte[]> call) { return call(text); }
}

internal static class KeyDerivationHelper
{
	public static readonly Func<DeriveBytes, int, byte[]> GetBytes = (derive, count) => derive.GetBytes(count);
	public static byte[] Invoke(DeriveBytes derive, int count, Func<DeriveBytes, int, byte[]> call) { return call(derive, count); }
}

internal static class CipherModeSetter
{
	public static readonly Action<SymmetricAlgorithm, CipherMode> SetMode = (algorithm, mode) => algorithm.Mode = mode;
	public static void Invoke(SymmetricAlgorithm algorithm, CipherMode mode, Action<SymmetricAlgorithm, CipherMode> call) { call(algorithm, mode); }
}

internal static class CryptoTransformFactory
{
	public static readonly Func<SymmetricAlgorithm, byte[], byte[], ICryptoTransform> CreateDecryptor = (algorithm, key, iv) => algorithm.CreateDecryptor(key, iv);
	public static ICryptoTransform Invoke(SymmetricAlgorithm algorithm, byte[] key, byte[] iv, Func<SymmetricAlgorithm, byte[], byte[], ICryptoTransform> call) { return call(algorithm, key, iv); }
}

internal static class StreamReaderHelper
{
	public static readonly Func<Stream, byte[], int, int, int> Read = (stream, buffer, offset, count) => stream.Read(buffer, offset, count);
	public static int Invoke(Stream stream, byte[] buffer, int offset, int count, Func<Stream, byte[], int, int, int> call) { return call(stream, buffer, offset, count); }
}

internal static class Keystone
{
	public static readonly Func<HashAlgorithm, byte[], byte[]> Instance = (algorithm, data) => algorithm.ComputeHash(data);
	public static byte[] OJOluKQZ5(HashAlgorithm algorithm, byte[] data, Func<HashAlgorithm, byte[], byte[]> call) { return call(algorithm, data); }
}

internal static class LogWriter
{
	public static readonly Func<StringBuilder, string, object, StringBuilder> E1kEEJtr0 = (builder, format, value) => builder.AppendFormat(format, value);
	public static StringBuilder OJOluKQZ5(StringBuilder builder, string format, object value, Func<StringBuilder, string, object, StringBuilder> call) { return call(builder, format, value); }
}

internal static class DisposableHelper
{
	public static readonly Action<object> fbfftVNgA = value => ((IDisposable)value).Dispose();
	public static readonly Action<object> Dispose = fbfftVNgA;
	public static readonly Action<object> Close = value => ((Stream)value).Close();
	public static readonly Action<object> Clear = value => ((SymmetricAlgorithm)value).Clear();
	public static readonly Action<object> Play = value => ((SoundPlayer)value).Play();
	public static void OJOluKQZ5(object value, Action<object> call) { call(value); }
	public static void Invoke(object value, Action<object> call) { call(value); }
}

internal static class Quarry
{
	public static readonly Func<string, string, DialogResult> Instance = MessageBox.Show;
	public static DialogResult Invoke(string text, string caption, Func<string, string, DialogResult> call) { return call(text, caption); }
}

internal static class LogCategory
{
	public static readonly Func<Color> d3PWSlr3J = () => Color.Red;
	public static readonly Func<Color> Error = d3PWSlr3J;
	public static readonly Func<Color> Alert = d3PWSlr3J;
	public static readonly Func<Color> MTJLyrWSv = () => Color.Blue;
	public static readonly Func<Color> S3uUmqYZOi = () => Color.Green;
	public static readonly Func<Color> wFiUSyPsJF = () => Color.Black;
	public static readonly Func<Color> Ptg9CaaAgt = () => Color.Gray;
	public static readonly Func<Color> Notice = MTJLyrWSv;
	public static readonly Func<Color> Order = S3uUmqYZOi;
	public static readonly Func<Color> Detail = wFiUSyPsJF;
	public static Color OJOluKQZ5(Func<Color> call) { return call(); }
	public static Color Get(Func<Color> call) { return call(); }
	public static Color Invoke(Func<Color> call) { return call(); }
}

internal static class AsyncBuilderHelper
{
	public static readonly Func<AsyncVoidMethodBuilder> Create = AsyncVoidMethodBuilder.Create;
	public static AsyncVoidMethodBuilder Invoke(Func<AsyncVoidMethodBuilder> call) { return call(); }
}

internal static class ExceptionLogger
{
	public delegate void Setter(ref AsyncVoidMethodBuilder builder, Exception exception);
	public static readonly Setter UdMUbQmHu6 = (ref AsyncVoidMethodBuilder builder, Exception exception) => builder.SetException(exception);
	public static void OJOluKQZ5(ref AsyncVoidMethodBuilder builder, Exception exception, Setter call) { call(ref builder, exception); }
}

internal static class MachineDisposer
{
	public delegate void Finisher(ref AsyncVoidMethodBuilder builder);
	public static readonly Finisher sjBUgUftvo = (ref AsyncVoidMethodBuilder builder) => builder.SetResult();
	public static void OJOluKQZ5(ref AsyncVoidMethodBuilder builder, Finisher call) { call(ref builder); }
}

internal static class SecurityProtocolConfigurator
{
	public static readonly Action<SecurityProtocolType> eXUZeBVdGl = protocol => ServicePointManager.SecurityProtocol = protocol;
	public static void OJOluKQZ5(SecurityProtocolType protocol, Action<SecurityProtocolType> call) { call(protocol); }
}

internal static class Pebble
{
	public static readonly Func<HttpContent, HttpContentHeaders> Instance = content => content.Headers;
	public static HttpContentHeaders OJOluKQZ5(HttpContent content, Func<HttpContent, HttpContentHeaders> call) { return call(content); }
}

internal static class ContentTypeSetter
{
	public static readonly Action<HttpContentHeaders, MediaTypeHeaderValue> xgZZJePPi1 = (headers, type) => headers.ContentType = type;
	public static void OJOluKQZ5(HttpContentHeaders headers, MediaTypeHeaderValue type, Action<HttpContentHeaders, MediaTypeHeaderValue> call) { call(headers, type); }
}

internal static class HeaderWriter
{
	public static readonly Action<HttpHeaders, string, string> FHbZcMcTsP = (headers, name, value) => headers.Add(name, value);
	public static void OJOluKQZ5(HttpHeaders headers, string name, string value, Action<HttpHeaders, string, string> call) { call(headers, name, value); }
}

internal static class HeadersAccessor
{
	public static readonly Func<HttpClient, HttpRequestHeaders> YGcZqDYWK7 = client => client.DefaultRequestHeaders;
	public static HttpRequestHeaders OJOluKQZ5(HttpClient client, Func<HttpClient, HttpRequestHeaders> call) { return call(client); }
}

internal static class HttpGetter
{
	public static readonly Func<HttpClient, Uri, Task<HttpResponseMessage>> wTDZI8CC4M = (client, uri) => client.DeleteAsync(uri);
	public static Task<HttpResponseMessage> OJOluKQZ5(HttpClient client, Uri uri, Func<HttpClient, Uri, Task<HttpResponseMessage>> call) { return call(client, uri); }
}

internal static class HttpResponseReader
{
	public static readonly Func<HttpResponseMessage, HttpContent> VLWZdplDiB = response => response.Content;
	public static HttpContent OJOluKQZ5(HttpResponseMessage response, Func<HttpResponseMessage, HttpContent> call) { return call(response); }
}

internal static class Compass
{
	public static readonly Func<HttpContent, Task<byte[]>> Instance = content => content.ReadAsByteArrayAsync();
	public static Task<byte[]> OJOluKQZ5(HttpContent content, Func<HttpContent, Task<byte[]>> call) { return call(content); }
}

/// <summary>
/// Outlined getters, not a proxy.
/// </summary>
internal static class AccessorCache
{
	public static double ReadPrice(OrderGateway.OrderItem item) { return item.CurrentQty; }
	public static string ReadTag(OrderGateway.OrderItem item) { return item.Symbol; }
	public static string ReadPayload(OrderGateway.OrderResult result) { return result.OrderId; }
	public static int CountOrders(List<OrderGateway.OrderResult> orders) { return orders.Count; }
}
