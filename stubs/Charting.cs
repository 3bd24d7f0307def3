// Stand-in for System.Windows.Forms.DataVisualization.Charting, compiled off Windows in place of the
// framework assembly: Mono's chart throws NotImplementedException as soon as a Series or ChartArea is
// added. Only the members the form uses; each series is painted as a line between the Y axis bounds.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>
	/// A Chart with no ChartArea paints nothing here, and only AxisY of the first area is used, for
	/// every series.
	/// </summary>
	public class Chart : Control
	{
		public Chart()
		{
			Series = new SeriesCollection(this);
			ChartAreas = new Collection<ChartArea>();
			DoubleBuffered = true;
		}

		public SeriesCollection Series { get; private set; }

		public Collection<ChartArea> ChartAreas { get; private set; }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (ChartAreas.Count == 0)
				return;
			Axis axis = ChartAreas[0].AxisY;
			double range = axis.Maximum - axis.Minimum;
			Color[] colors = { Color.RoyalBlue, Color.OrangeRed };
			for (int s = 0; s < Series.Count; s++)
			{
				DataPoint[] points = Series[s].Points.ToArray();
				if (points.Length < 2 || range <= 0d)
					continue;
				PointF[] line = new PointF[points.Length];
				for (int i = 0; i < points.Length; i++)
				{
					line[i] = new PointF(i * (Width - 1f) / (points.Length - 1),
						(float)((axis.Maximum - points[i].YValues[0]) / range * (Height - 1)));
				}
				using (Pen pen = new Pen(colors[s % colors.Length]))
					e.Graphics.DrawLines(pen, line);
			}
		}
	}

	public class SeriesCollection : Collection<Series>
	{
		private readonly Chart chart;

		internal SeriesCollection(Chart chart)
		{
			this.chart = chart;
		}

		protected override void InsertItem(int index, Series item)
		{
			item.Points.Chart = chart;
			base.InsertItem(index, item);
		}
	}

	public class Series
	{
		public Series()
		{
			Points = new DataPointCollection();
		}

		public string Name { get; set; }

		public DataPointCollection Points { get; private set; }
	}

	public class DataPointCollection : Collection<DataPoint>
	{
		internal Chart Chart;

		public void Add(double y)
		{
			Add(new DataPoint { YValues = new double[] { y } });
		}

		protected override void InsertItem(int index, DataPoint item)
		{
			base.InsertItem(index, item);
			Chart?.Invalidate();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			Chart?.Invalidate();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			Chart?.Invalidate();
		}
	}

	public class DataPoint
	{
		public double[] YValues { get; set; }
	}

	public class ChartArea
	{
		public ChartArea()
		{
			AxisY = new Axis();
			CursorX = new Cursor();
			CursorY = new Cursor();
		}

		public string Name { get; set; }

		public Axis AxisY { get; private set; }

		public Cursor CursorX { get; private set; }

		public Cursor CursorY { get; private set; }
	}

	public class Axis
	{
		/// <summary>
		/// Minimum and Maximum start at 0 in this stub, and OnPaint skips drawing while they are
		/// equal. The library's axis starts them at NaN, which means automatic scaling.
		/// </summary>
		public double Minimum { get; set; }

		public double Maximum { get; set; }
	}

	public class Cursor
	{
		public Point Position { get; private set; }

		/// <summary>
		/// This stub only stores the point: roundToBoundary is ignored and nothing is drawn. The
		/// library's call turns the pixel position into a double axis value in Position.
		/// </summary>
		public void SetCursorPixelPosition(Point point, bool roundToBoundary)
		{
			Position = point;
		}
	}
}
