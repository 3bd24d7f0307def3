using System;

// The two call proxies that the exchange-time read behind the trial check (FetchContentAsync)
// still routes through: each field is a delegate to the framework member it stands for, and each
// dispatcher calls the delegate it is handed.

internal static class Sparrow
{
	public static readonly Func<string, string, string, string> Instance = string.Concat;
	public static string OJOluKQZ5(string a, string b, string c, Func<string, string, string, string> call) { return call(a, b, c); }
}

internal static class Rivet
{
	public static readonly Func<string, string, bool> Default = (a, b) => a == b;
	public static bool OJOluKQZ5(string a, string b, Func<string, string, bool> call) { return call(a, b); }
}
