using System;
using System.Windows.Forms;
using MarketMakerHedge;
namespace Bootstrap
{
	internal static class AppStarter
	{
		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			// Runs the startup calls in this order before the main form is created and shown.
			StateReset.OJOluKQZ5(StateReset.b28pPDufZ0);
			Tundra.OJOluKQZ5(false, Tundra.SecondaryInstance);
			Bootstrapper.Startup.ElxsP1lzuQRFj();
			HNDqJSpAUmibxlIc3k9.OJOluKQZ5(new Form1(), HNDqJSpAUmibxlIc3k9.rQtpN57MKP);
		}
	}
}
