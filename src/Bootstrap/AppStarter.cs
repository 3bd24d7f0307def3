/*
 * Sets up Windows Forms visual styles and text rendering, runs Bootstrapper.Startup.ElxsP1lzuQRFj,
 * then shows Form1 as the main window.
 */
using System;
using System.Windows.Forms;
using MarketMakerHedge;
namespace Bootstrap
{
	internal static class AppStarter
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Bootstrapper.Startup.ElxsP1lzuQRFj();
			Application.Run(new Form1());
		}
	}
}
