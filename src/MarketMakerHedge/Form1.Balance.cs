/*
 * Fetches a server info string from the order gateway when the balance button is clicked and shows
 * its first two '#'-separated fields in the status grid. Any exception raised along the way is
 * logged in red with the gateway's base URL.
 */
using System;
using System.Drawing;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Windows.Forms;
using WebSocketSharp;
using WebSocketSharp.Net;
using System.Web.Script.Serialization;
using Newtonsoft.Json.Linq;
using System.Web;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.WebSockets;
using System.Windows.Forms.DataVisualization.Charting;
using static MarketMakerHedge.Form1;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using System.IO.Pipes;
using System.Timers;
using App.Trading;



namespace MarketMakerHedge
{
    public partial class Form1 : Form
    {

        private async void BalanceButton_Click(object sender, EventArgs e)
        {
            try
            {
                string serverInfo = await OrderGateway.GetServerInfoAsync();
                // Replies without a '#' or longer than 30 characters are dropped silently, which
                // leaves the grid unchanged.
                if (!serverInfo.Contains("#")) return;
                if (serverInfo.Length > 30) return;

                // Only the first two fields are shown, so "a#b#c" puts "a" in row 8 and "b" in row
                // 9.
                string[] parts = serverInfo.Split(new char[] { '#' });
                StatusGrid.Rows[8].Cells[1].Value = parts[0];
                StatusGrid.Rows[9].Cells[1].Value = parts[1];
            }
            catch
            {
                Savelog("" + OrderGateway.BaseUrl + "", Color.Red);
            }
        }
    }
}
