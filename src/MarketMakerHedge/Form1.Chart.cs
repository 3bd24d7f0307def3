/*
 * Keeps a two-series price chart on the form. Updates are run on the UI thread, each series holds
 * at most MaxChartPoints points, and the Y axis is rescaled after every add to fit both series
 * with a margin. A mouse click moves both chart cursors. A reset handler logs, sets IsOrderPending
 * and rewrites three STFLAGS entries in StateFile.
 */
using System;
using System.IO.Ports;
using System.Net.Http;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Windows.Forms.DataVisualization.Charting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;


namespace MarketMakerHedge
{ 
	public partial class Form1 : Form
	{
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
public void ChartClear()
		{
			// Called from a worker thread, it re-runs itself on the UI thread, since WinForms
			// controls may only be changed there.
			if (this.InvokeRequired) { this.Invoke(new ChartClearDelegate(ChartClear)); return; }

			this.PriceChart.Series[0].Points.Clear();
			this.PriceChart.Series[1].Points.Clear();
		}
		
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
public void AddPoints(double Pnt1, double Pnt2)
		{
			if (this.InvokeRequired) { this.Invoke(new AddPointsDelegate(AddPoints), new object[] { Pnt1, Pnt2 }); return; }

			// Series 0 stores Pnt1 multiplied by MinSpread, and the axis limits below are worked
			// out from this scaled value.
			this.PriceChart.Series[0].Points.Add(this.MinSpread * Pnt1);
			this.PriceChart.Series[1].Points.Add(Pnt2);

			// Each call adds one point to each series, so the two always have the same length;
			// checking series 0 and dropping the oldest point of both keeps a rolling window.
			if (this.PriceChart.Series[0].Points.Count > MaxChartPoints)
			{
				this.PriceChart.Series[0].Points.RemoveAt(0);
				this.PriceChart.Series[1].Points.RemoveAt(0);
			}

			double MinY0 = this.PriceChart.Series[0].Points.Min((DataPoint p) => p.YValues[0]);
			double MinY1 = this.PriceChart.Series[1].Points.Min((DataPoint p) => p.YValues[0]);
			double MinY;
			if (MinY0 < MinY1) { MinY = MinY0; } else { MinY = MinY1; }

			double MaxY0 = this.PriceChart.Series[0].Points.Max((DataPoint p) => p.YValues[0]);
			double MaxY1 = this.PriceChart.Series[1].Points.Max((DataPoint p) => p.YValues[0]);
			double MaxY;
			if (MaxY0 > MaxY1) { MaxY = MaxY0; } else { MaxY = MaxY1; }

			// Pads the span by 10%: a minimum of 100 and a maximum of 110 give an axis of 99 to
			// 111. When the span is flat, 1% of MinY is used instead: all values at 50 give 49.5
			// to 50.5.
			double RangeY = 0.1d * Math.Abs(MaxY - MinY);
			if (RangeY <= 0d) { RangeY = 0.01d * MinY; }
			this.PriceChart.ChartAreas[0].AxisY.Minimum = MinY - RangeY;
			this.PriceChart.ChartAreas[0].AxisY.Maximum = MaxY + RangeY;
		}
		
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void PriceChart_MouseDown(object sender, MouseEventArgs e)
		{
			var mPos = new System.Drawing.Point(e.X, e.Y);
			// Puts both the X and Y cursors at the clicked pixel, which marks a crosshair there.
			this.PriceChart.ChartAreas[0].CursorX.SetCursorPixelPosition(mPos, true);
			this.PriceChart.ChartAreas[0].CursorY.SetCursorPixelPosition(mPos, true);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void ResetFlags(object sender, EventArgs e)
		{
			Savelog("Reset Flags...", Color.Black);
			this.IsOrderPending = true;
			// Writing an empty string resets each stored counter in the STFLAGS section of the
			// file named by StateFile.
			Form1.Win32.WritePrivateProfileString("STFLAGS", "SET_CNT", "", this.StateFile);
			Form1.Win32.WritePrivateProfileString("STFLAGS", "S_CNT", "", this.StateFile);
			Form1.Win32.WritePrivateProfileString("STFLAGS", "B_CNT", "", this.StateFile);
		}
	}
}
