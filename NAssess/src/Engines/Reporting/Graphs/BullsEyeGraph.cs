using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;

using NerdBank.Tools;

namespace NAssess.Engines.Reporting.Graphs
{
	/// <summary>Represents a bullsEye graph, customized with the intention of displaying GPA information.</summary>
	public class BullsEyeGraph : GraphWindow
	{

		protected Rectangle TargetArea;

		/// <summary>The maximum point value for a scale.</summary>
		public const int ScaleMax = 5;
		/// <summary>The minimum point value for a scale.</summary>
		public const int ScaleMin = 1;

		private static Color[] colors = new Color[] {
			Color.FromArgb(144,238,144),
			Color.FromArgb(135,206,250),
			Color.FromArgb(89,155,89),
			Color.FromArgb(173,216,230),
			Color.FromArgb(232,208,252),
			Color.FromArgb(237,219,95),
			Color.FromArgb(112,111,181),
			Color.FromArgb(255,166,85),
			Color.FromArgb(201,152,93),
			Color.FromArgb(255,182,193),
			Color.FromArgb(119,97,64),
			Color.FromArgb(240,128,128),
			Color.FromArgb(119,130,132)};

		protected static IList<Color> Colors = new ReadOnlyCollection<Color>(colors);

		/// <summary>Retrieves the color of the division with the specified index.</summary>
		/// <param name="index">The division to retrieve the color for.</param>
		/// <returns>A <see cref="System.Drawing.Color"/> object representing the color that the graph renders the specified division in.</returns>
		public static Color DivisionColor(int index)
		{
			// There is no wrap-around here, so an index of 13 or more throws, even though
			// HighlightDivisions cycles through the colors.
			return Colors[index];
		}

		private class Division
		{
			private readonly ArrayList chains = new ArrayList(2);

			public Division()
			{}

			public ArrayList Chains
			{
				get
				{
					return chains;
				}
			}
		}

		private class Chain
		{
			private readonly ArrayList points = new ArrayList(2);

			/// <summary>Create a new Chain</summary>
			/// <param name="points">Data points along the chain.</param>
			public Chain(params float[] points)
			{
				foreach(float pointValue in points)
				{
					this.AddPoint(pointValue);
				}
			}

			public ArrayList Points
			{
				get
				{
					return points;
				}
			}
	
			/// <summary>Add a point to the chain.</summary>
			/// <param name="value">The point to add.</param>
			private void AddPoint(float value)
			{
				// The range is inclusive at both ends. NaN passes this check because comparisons
				// with NaN are false, and the plotting code skips NaN points.
				if(value < ScaleMin || value > ScaleMax)
					throw new System.ArgumentOutOfRangeException("value", value.ToString());

				this.Points.Add(value);
			}
		}

		/// <summary>Create a new BullsEyeGraph.</summary>
		public BullsEyeGraph()
		{
			// The target is the largest square that fits in ContentArea, inset by 10 pixels and
			// moved down by 10. With the default size this gives a 188x188 square at (31,24).
			TargetArea = ContentArea;
			TargetArea.Height = TargetArea.Width = Math.Min(TargetArea.Width, TargetArea.Height);
			TargetArea.Inflate(-10, -10);
			TargetArea.Offset(0, 10);

		}

		/// <summary>A collection of the divisions of the graph.</summary>
		public ArrayList Divisions
		{
			get
			{
				return divisions;
			}
		}

		protected float DivisionSize
		{
			get
			{
				return (float)(2 * Math.PI / this.Divisions.Count);
			}
		}

		protected PointF CenterPoint
		{
			get
			{
				return new Point((TargetArea.Right + TargetArea.Left)/2, (TargetArea.Bottom + TargetArea.Top)/2);
			}
		}

		private float maxDistanceFromCenter
		{
			get
			{
				// Integer division: a width of 188 gives 94 - 5 = 89.
				return TargetArea.Width / 2 - 5;
			}
		}

		/// <summary>
		/// Draw order sets the layering: the frame from the base class, then the division fills,
		/// then the rings and plotted points, so the rings and points stay visible above the fills.
		/// </summary>
		public override Bitmap Render()
		{
			Bitmap img = base.Render();
			using(Graphics drawTool = Graphics.FromImage(img))
			{
				drawTool.SmoothingMode = SmoothingMode.AntiAlias;

				drawTool.DrawEllipse(Pens.Black, this.TargetArea);
				this.HighlightDivisions(drawTool);
				this.DrawConcentricCircles(drawTool);
				this.PlotPoints(drawTool);
			}

			return img;
		}

		private void HighlightDivisions(Graphics drawTool)
		{
			int colorOffset = 0;
			
			// FillPie takes degrees while PlotPoints works in radians. Both measure from the
			// x-axis, and because y grows downward they both sweep clockwise, so the fills line up
			// with the plotted chains.
			for(float angle = 0; angle < 2*Math.PI; angle += DivisionSize)
			{
				using(Brush brush = new SolidBrush(Colors[colorOffset++]))
				{
					drawTool.FillPie(brush, this.TargetArea, radiansToDegrees(angle), radiansToDegrees(DivisionSize));
				}
				// The colors repeat after all 13 are used, so any number of divisions can be
				// filled.
				colorOffset %= Colors.Count;
			}
		}

		private void DrawConcentricCircles(Graphics drawTool)
		{
			// The smallest point is 1 so we don't have a circle for that one
			for(int index = 1; index < ScaleMax; index++)
			{
				this.DrawCircle(drawTool, index); 
			}
		}

		private void DrawCircle(Graphics drawTool, float scaleValue)
		{
			// A zero-size rectangle at the centre, inflated by the radius on every side, gives the
			// circle's bounding square.
			RectangleF r = new RectangleF(this.CenterPoint, new SizeF());
			float distance = this.ScaleToDistanceFromCenter(scaleValue);
			r.Inflate(distance, distance);
			drawTool.DrawEllipse(Pens.Brown, r);
		}
			
		private float ScaleToDistanceFromCenter(float scale)
		{
			// Maps a scale value linearly onto a radius, with ScaleMin at the rim and ScaleMax at
			// the centre. With the default 250x275 size, maxDistanceFromCenter is 89, so a scale
			// of 3 lands at 89 - (2/4)*89 = 44.5 pixels from the centre. Scale is a float, so the
			// division is not integer division.
			return this.maxDistanceFromCenter - (scale - ScaleMin) / (ScaleMax - ScaleMin) * this.maxDistanceFromCenter;
		}


		private void PlotPoints(Graphics drawTool)
		{
			// every scale will get divisionSize of the bull's eye, and within the dividison, the number of
			// scales is spaced evenly

			float divisionAngle = startingPoint;
			foreach(Division division in this.Divisions)
			{
				// Each division's angle is split into Count + 1 equal gaps so that the chains sit
				// evenly inside it, with a gap at each edge. With 4 divisions (π/2 each) and 3
				// chains, chainWidth is π/8 and the chains sit at π/8, π/4 and 3π/8 past the
				// division's start.
				float chainAngle = divisionAngle + this.DivisionSize/(division.Chains.Count + 1); // start angle of each chain
				float chainWidth = this.DivisionSize/(division.Chains.Count + 1);
				int chainIdx = 0;
				foreach(Chain chain in division.Chains)
				{
					float previousScale = Single.NaN;

					foreach(float scale in chain.Points)
					{
						// A line is drawn only once a previous point exists. It is drawn before
						// the point, so the point image covers the end of the segment.
						if(!Single.IsNaN(previousScale))
							this.DrawLine(drawTool, previousScale, scale, chainAngle, (chainIdx == 0) ? Pens.Black : Pens.White);
						PointStyle ptStyle;
						// Odd chains use squares and even chains use circles. The first point of a
						// chain is light and later points are dark.
						if(chainIdx%2 != 0)
							ptStyle = Single.IsNaN(previousScale) ? PointStyle.LightSquare : PointStyle.DarkSquare;
						else
							ptStyle = Single.IsNaN(previousScale) ? PointStyle.LightCircle : PointStyle.DarkCircle;
						this.PlotPoint(drawTool, ptStyle, scale, chainAngle, (chainIdx == 0) ? Brushes.Black : Brushes.White);
						previousScale = scale;
					}
					chainAngle += chainWidth;
					chainIdx++;
				}
				divisionAngle += this.DivisionSize;
			}
		}


		private PointF ScaleToXY(float scaleValue, float direction)
		{
			return addPoints(this.CenterPoint,
				polarToRect(direction, ScaleToDistanceFromCenter(scaleValue)));
		}

		internal static Stream getStreamForPoint(PointStyle pointStyle)
		{
			string filename = null;
			switch(pointStyle)
			{
			case PointStyle.LightSquare:
				filename = BullsEyeGraph.lightBlueImage;
				break;
			case PointStyle.LightCircle:
				filename = BullsEyeGraph.lightOrangeImage;
				break;
			case PointStyle.DarkSquare:
				filename = BullsEyeGraph.darkBlueImage;
				break;
			case PointStyle.DarkCircle:
				filename = BullsEyeGraph.darkOrangeImage;
				break;
			default:
				throw new NotSupportedException(string.Format(Resources.PointStyleNotSupported, pointStyle)); 					 
			}

			return EmbeddedResources.GetFileStreamFromAssembly(filename, "NAssess");
		}

		private void PlotPoint(Graphics drawTool, PointStyle pointStyle, float scaleValue, float direction, Brush brush)
		{
			if(Single.IsNaN(scaleValue))
				return;

			PointF loc = ScaleToXY(scaleValue, direction);

			using(Stream imageStream = getStreamForPoint(pointStyle))
			using(Image img = Image.FromStream(imageStream))
			{
				// Shifts the image so that its centre, not its corner, sits on the point.
				loc.X -= img.Width/2;
			loc.Y -= img.Height/2;
			drawTool.DrawImage(img, loc); 
			}
		}

		private void DrawLine(Graphics drawTool, float from, float to, float direction, Pen pen)
		{
			if(Single.IsNaN(from) || Single.IsNaN(to))
				return;
			PointF dot1 = ScaleToXY(from, direction);
			PointF dot2 = ScaleToXY(to, direction);

			drawTool.DrawLine(pen, dot1.X, dot1.Y, dot2.X, dot2.Y);
		}

		private readonly  ArrayList divisions = new ArrayList();

		private const float startingPoint = 0;

		/// <summary>Render a bullseye graph as a PNG image.</summary>
		/// <param name="contentType">Receives the MIME type of the image.</param>
		/// <param name="title">The title of the graph.</param>
		/// <param name="monochrome">Whether to render in monochrome mode.</param>
		/// <param name="width">The width of the image, or 0 for the default.</param>
		/// <param name="height">The height of the image, or 0 for the default.</param>
		/// <param name="scales">One string per division describing its chains and points.</param>
		/// <returns>A stream containing the finished image.</returns>
		[WebDirect]
		static public Stream Render(out string contentType, string title, bool monochrome, int width, int height, params string[] scales)
		{
			// All arguments are checked before anything is allocated. CheckSize only enforces the
			// upper bound, which is why negative sizes are rejected here first.
			if(scales == null)
				throw new ArgumentNullException("scales", Resources.AtLeastOneScaleRequired);
			if(title == null)
				throw new ArgumentNullException("title");
			if(width < 0)
				throw new ArgumentOutOfRangeException("width", width, Resources.NonNegativeValueRequired);
			if(height < 0)
				throw new ArgumentOutOfRangeException("height", height, Resources.NonNegativeValueRequired);
			CheckSize(width, height);

			MemoryStream stream = new MemoryStream(1024 * 5);
			BullsEyeGraph graph = new BullsEyeGraph();
			graph.Title = title;
			graph.MonochromeMode = monochrome;
			// A value of 0 keeps the default size.
			if(width > 0)
				graph.Size.Width = width;
			if(height > 0)
				graph.Size.Height = height;
			
			// Compile scales string into divisions, chains, and points
			// Each string is one division; chains are separated by 'c' and
			// the points of a chain by '-', e.g. "3.0-4.2c3.0-5.0c5.0-4.2-5.0"
			// is a division with 3 chains.
			foreach(string scaleStr in scales)
			{
				Division d = new Division();
				graph.Divisions.Add(d);
				foreach(string chainStr in scaleStr.Split(ChainInDivisionSeparator))
				{
					string[] pointStrs = chainStr.Split(PointInChainIterationSeparator);
					float[] points = new float[pointStrs.Length];
					for(int i = 0; i < points.Length; i++)
					{
						// Parsing uses the invariant culture, so '.' is always the decimal mark.
						// An empty chain or stray separator throws FormatException, and a value
						// outside ScaleMin..ScaleMax throws ArgumentOutOfRangeException.
						points[i] = Convert.ToSingle(pointStrs[i], CultureInfo.InvariantCulture);
					}
					Chain c = new Chain(points);
					d.Chains.Add(c);
				}
			}

			graph.Render(stream, ImageFormat.Png);
			// Rewinds the stream so that the caller reads the image from the start.
			stream.Position = 0;
			contentType = "image/png";
			return stream;
		}
		private const char PointInChainIterationSeparator = '-';
		private const char ChainInDivisionSeparator = 'c';

		private const string lightBlueImage = "/Engines/Reporting/graphs/Light-Blue.png";
		private const string lightOrangeImage = "/Engines/Reporting/graphs/Light-Orange.png";
		private const string darkBlueImage = "/Engines/Reporting/graphs/Dark-Blue.png";
		private const string darkOrangeImage = "/Engines/Reporting/graphs/Dark-Orange.png";

		private static PointF polarToRect(float direction, float distance)
		{
			return new PointF((float)Math.Cos(direction) * distance,
				(float)Math.Sin(direction) * distance);
		}

		private static float radiansToDegrees(float radians)
		{
			return (float)(radians * 360/(2*Math.PI));
		}

		private static PointF addPoints(PointF pt1, PointF pt2)
		{
			return new PointF(pt1.X + pt2.X, pt1.Y + pt2.Y);
		}
	}

}
