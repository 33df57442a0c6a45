using System;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using NerdBank.Tools;
using NAssess.Engines.Reporting.Graphs;

namespace NAssess.Engines.Reporting.Graphs {
	/// <summary>
	/// This is an graph with windoes and sections to it.
	/// </summary>
	public class BarGraph : GraphWindow {
		
		#region Constants
		
		/// <summary>
		/// The logarithmic style ignores MaxYScale. Its heights reach the full usable height at 5,
		/// matching this default.
		/// </summary>
		public const float StdMaxYScale = 5f;
		
		public const BarGraphStyle StdStyle =
			BarGraphStyle.Logarithmic;
		
		#endregion
		
		#region Internal types

		/// <summary>
		/// The bars in the graph (see Bars).
		/// </summary>
		private class Bar {	
			/// <summary>
			/// Negative values are rejected. NaN is allowed and is handed to drawNoData instead of
			/// drawBar.
			/// </summary>
			public float Value;

			/// <summary>
			/// NaN means no cutoff. Within one graph, either every bar has a given cutoff or none
			/// does.
			/// </summary>
			public float GreenCutoff = float.NaN;
			public float RedCutoff = float.NaN;

			/// <summary>
			/// creats a normal bar
			/// </summary>
			/// <param name="Value"></param>
			public Bar(float value) {
				if (value<0)
					throw new ArgumentOutOfRangeException("value",value,Resources.NonNegativeValueRequired);
				Value=value;
			}

			/// <summary>
			/// creats a bar w/ a cutoff
			/// </summary>
			/// <param name="Value"></param>
			public Bar(float value, float greenCutoff, float redCutoff) : this(value){
				GreenCutoff = greenCutoff;
				RedCutoff = redCutoff;
			}
		}		
		
		/// <summary>
		/// The style of a bar graph
		/// </summary>
		public enum BarGraphStyle {
			Proportional, Logarithmic
		}
		
		#endregion

		#region Private Variables

		private static Color[] barColors = {
			Color.FromArgb(unchecked((int) 0xff3c4473)),unchecked(Color.FromArgb((int) 0xffa0262a)),
			unchecked(Color.FromArgb((int) 0xff74a2c5)), unchecked(Color.FromArgb((int) 0xffcb692e))
		};

		private static Color[] barColorsBW = {
			Color.Black,Color.Gray,
			Color.LightGray,Color.White
		};

		private static Color[] cutoffColors = {
			Color.FromArgb(245,162,162),Color.FromArgb(192,234,192)
		};

		private static Color[] cutoffColorsBW = {
			Color.DarkGray,Color.LightGray
		};

		/// <summary>
		/// Indices into the cutoff colour arrays: 0 is the red band, 1 the green.
		/// </summary>
		private const int cutoffRed = 0;
		private const int cutOffGreen = 1;

		/// <summary>
		/// Whether gradient should applied to bar color.
		/// </summary>
		private bool gradientBars;

		#endregion

		#region Public Variables

		public ArrayList Bars = new ArrayList();
		public float MaxYScale = StdMaxYScale;
		public BarGraphStyle Style = StdStyle;
		public int MaxBarWidth = 30;
		public float EmptySpaceProportion = 0.3f;
		public int HashLength = 4;

		#endregion

		#region Constructors
		/// <summary>
		/// creats a bar graph... no graph w/o data is allowed
		/// </summary>
		public BarGraph() : base() {
			// Only the top-right corner of the graph is curved.
			for (int i = 0; i < CurveCorners.Length; i++) {
				CurveCorners[i] = false;
			}
			CurveCorners[(int) GraphCorner.TopRight] = true;
		}
		
		#endregion

		#region Color Functions

		/// <summary>
		/// Set color schemes
		/// </summary>
		/// <param name="monochromeMode">if color scheme for monochrome mode</param>
		/// <returns>the bar colors of the monochrome mode or colored mode</returns>
		public static Color[] BarColors(bool monochromeMode) {
			return monochromeMode ? barColorsBW : barColors;
		}

		public static Color[] CutoffColors(bool monochromeMode) {
			return monochromeMode ? cutoffColorsBW : cutoffColors;
		}
		
		/// <summary>
		/// Colours cycle through the palette by index. With exactly two bars, the second takes the
		/// fourth colour instead of the second, which gives black and white in monochrome.
		/// </summary>
		public static Color BarColor(int index, int count, bool monochromeMode) {
			if (count == 2 && index == 1) {
				return BarColors(monochromeMode)[3];
			}
			else {
				return BarColors(monochromeMode)[index % BarColors(monochromeMode).Length];
			}
		}

		private Color BarColor(int index) {
			return BarColor(index, Bars.Count, MonochromeMode);
		}

		#endregion

		#region Properties
		
		/// <summary>
		/// gets or sets whether gradient should be applied to bar color
		/// </summary>
		/// <exception cref="InvalidOperationException">TGradientBars and
		/// MonochromeMode cannot be set at the same time.</exception>
		public bool GradientBars {
			get {
				// Monochrome overrides gradient on read. The setter throws only if monochrome is
				// already on, so setting GradientBars before MonochromeMode never throws.
				return MonochromeMode ? false : gradientBars;
			}
			set {
				if (value && MonochromeMode) {
					throw new InvalidOperationException(
						Resources.GradientAndMonochromeNotSupported);
				}
				gradientBars = value;
			}
		}
		
		private int barWidth {
			get {
				// Integer width per bar, times the non-empty share, capped at MaxBarWidth. For
				// example, width 400 with 4 bars gives 100 × 0.7 = 70, capped to 30. Requires at
				// least one bar.
				return (int) Math.Min(
					ContentArea.Width / Bars.Count * (1 - EmptySpaceProportion),
					MaxBarWidth
				);
			}
		}

		private int barSpacing {
			get {
				Rectangle contentArea = ContentArea;
				
				// Half the gap on each side of a bar. It grows to fill the slot when the width is
				// capped. In the same example, max(100 × 0.3 / 2 = 15, (400 − 4 × 30) / 4 / 2 =
				// 35) gives 35, so each slot is 30 + 2 × 35 = 100, the full 400 / 4.
				return (int) Math.Max(
					contentArea.Width / Bars.Count * EmptySpaceProportion / 2,
					(ContentArea.Width - Bars.Count * MaxBarWidth) / Bars.Count / 2
				);
			}
		}
		
		#endregion
		
		#region Render
		
		/// <summary>
		/// calculates the height of a bar in real pizels
		/// </summary>
		/// <param name="preCalcHeight">the data, meaning 1 = 1 yScale</param>
		/// <returns>the height in pixels</returns>
		public int CalcHeight(float preCalcHeight) {
			switch (Style) {
				case BarGraphStyle.Logarithmic:
						float unit;
						Rectangle contentArea = ContentArea;
						// The usable height (ContentArea.Height − 5) is split into 9 units. Values
						// up to 3 take one unit each, and every step above 3 takes three. For
						// height 95 the unit is 10: value 2 gives 20 px, 4 gives 30 + 30 = 60 px,
						// and 5 gives 30 + 60 = 90 px, the full usable height.
						unit = (contentArea.Height - 5) / 9f;

						if (preCalcHeight > 3) {
							return (int)((unit*3) + (preCalcHeight-3)*(unit*3));							
						}
						return (int) (preCalcHeight * unit);
					
				case BarGraphStyle.Proportional:
					// Linear: MaxYScale maps to the full usable height. With height 105 and a
					// maximum of 5, value 2 gives 2 × 100 / 5 = 40 px.
					return (int) (preCalcHeight * (ContentArea.Height - 5) / MaxYScale);
				default:
					throw new NotSupportedException(Resources.StyleNotSupported);
			}
		}
		
		/// <summary>
		/// Draws a graph and returns it
		/// </summary>
		/// <returns>the graph</returns>
		/// <exception cref="ArgumentOutOfRangeException">A bar has a higher value than MaxY</exception>
		public override Bitmap Render() {
			const int transNumber = 255;
			int barIndex;

			Rectangle boxArea = BoxArea;
			// Shifts the box right by HashLength and narrows it, writing it back before
			// base.Render draws it. This leaves room on the left for the reference lines' tick
			// marks.
			boxArea.Offset(HashLength, 0);
			boxArea.Width -= HashLength;
			BoxArea = boxArea;
			
			Bitmap graph = base.Render();
			using (Graphics drawTool = Graphics.FromImage(graph)) {

				//defines rendering preferences
				drawTool.InterpolationMode = InterpolationMode.HighQualityBicubic;
				// SourceCopy replaces pixels, alpha included, instead of blending them with what
				// lies beneath.
				drawTool.CompositingMode = CompositingMode.SourceCopy;
				drawTool.CompositingQuality = CompositingQuality.HighQuality;
				drawTool.SmoothingMode = SmoothingMode.AntiAlias;
		
				//draws cut offs if available
				drawCutOffs(drawTool);

				//draws the numbered light blue reference lines
				drawReferenceLines(drawTool);

				//draws the bar
				barIndex = 0;
				// Bars are drawn after the cutoff bands and reference lines so they sit on top.
				// Each bar starts barSpacing into its slot, and the next slot begins barWidth + 2
				// × barSpacing further right.
				int barLeft = ContentArea.Left + barSpacing;
				foreach(Bar bar in Bars) {
					if (float.IsNaN(bar.Value)) {
						drawNoData(barLeft, BarColor(barIndex), transNumber, Color.Black, drawTool);
					}
					else {
						drawBar(barLeft, CalcHeight(bar.Value), BarColor(barIndex), transNumber, Color.Black, drawTool);
					}
					barLeft += barWidth + barSpacing * 2;
					barIndex ++;
				}
			}
			
			return graph;
		}

		/// <summary>
		/// draws the numbered light blue reference lines
		/// </summary>
		/// <param name="drawTool"></param>
		private void drawReferenceLines(Graphics drawTool) {
			// Draws the reference lines
			for (int refLine = 1; refLine <= MaxYScale; refLine ++) {
				// One line for each whole value from 1 up to MaxYScale. Each line starts
				// HashLength left of the box to form a tick mark.
				drawTool.DrawLine(
					System.Drawing.Pens.Gray,
					BoxArea.Left - HashLength, ContentArea.Bottom - CalcHeight(refLine),
					BoxArea.Right, ContentArea.Bottom - CalcHeight(refLine)
					);
			}
		}

		/// <summary>
		/// draws cutoffs
		/// </summary>
		/// <param name="drawTool"></param>
		private void drawCutOffs(Graphics drawTool) {
			// The first bar decides whether each cutoff is present, and any bar that differs
			// throws. Bars[0] is read here, so at least one bar is required.
			bool lacksGreenCutoff = (float.IsNaN(((Bar)Bars[0]).GreenCutoff));
			bool lacksRedCutoff = (float.IsNaN(((Bar)Bars[0]).RedCutoff));
			foreach (Bar bar in Bars) {
				if (float.IsNaN(bar.GreenCutoff) != lacksGreenCutoff) {
					throw new ArgumentException(Resources.BalancedCutoffsRequired);
				}
				if (float.IsNaN(bar.RedCutoff) != lacksRedCutoff) {
					throw new ArgumentException(Resources.BalancedCutoffsRequired);
				}
			}
			
			Brush redCutOffBrush = new SolidBrush(CutoffColors(MonochromeMode)[cutoffRed]);
			Brush greenCutOffBrush = new SolidBrush(CutoffColors(MonochromeMode)[cutOffGreen]);

			// Draws the green (success) cutoff
			if (!float.IsNaN(((Bar)Bars[0]).GreenCutoff)) {
				// Grey out the leftmost part of the graph
				drawTool.FillRectangle(
					greenCutOffBrush,
					Rectangle.FromLTRB( // Drawn in parts so the top-right and bottom-right corners
						// don't get overwritten
						BoxArea.Left + FeatherWidth - 1,
						ContentArea.Top + (CurveRadius / 2) * CurveCornersBit(GraphCorner.TopLeft) - 1,
						ContentArea.Left + 1,
						ContentArea.Bottom - CalcHeight(((Bar) Bars[0]).GreenCutoff)
					)
				);
				
				if (CurveCorners[(int) GraphCorner.TopLeft]) {
					drawTool.FillPie(
						greenCutOffBrush,
						BoxArea.Left + FeatherWidth - 1,
						BoxArea.Top + FeatherWidth - 1,
						CurveRadius,
						CurveRadius + 2,
						180,
						90
					);
				}
				
				// Draw the cutoff part
				int barLeft = ContentArea.Left;
				// The green band covers each slot from the top of the content down to that bar's
				// green cutoff. The +1 on the width overlaps neighbouring slots so no gap shows.
				for (int barIndex = 0; barIndex < Bars.Count; barIndex ++) {
					drawTool.FillRectangle(
						greenCutOffBrush,
						barLeft,
						ContentArea.Top - 1,
						barWidth + barSpacing * 2 + 1,
						ContentArea.Height + 1 - CalcHeight(((Bar) Bars[barIndex]).GreenCutoff)
					);
					barLeft += barWidth + barSpacing * 2;
				}
				
				// Grey out the rightmost part of the graph
				drawTool.FillRectangle(
					greenCutOffBrush,
					Rectangle.FromLTRB( // Drawn in parts so the top-left and
						// bottom-left corners don't get overwritten
						BoxArea.Right - CurveRadius / 2 - FeatherWidth - 1,
						ContentArea.Top + (CurveRadius / 2) * CurveCornersBit(GraphCorner.TopRight) - 1,
						BoxArea.Right - FeatherWidth + 1,
						ContentArea.Bottom - CalcHeight(((Bar) Bars[Bars.Count - 1]).GreenCutoff)
					)
				);
				if (CurveCorners[(int) GraphCorner.TopRight]) {
					drawTool.FillPie(
						greenCutOffBrush,
						BoxArea.Right - FeatherWidth - CurveRadius - 1,
						BoxArea.Top + FeatherWidth - 1,
						CurveRadius + 2,
						CurveRadius + 2,
						270,
						90
					);
				}
			}
			
			// Draws the red (warning) cutoff
			if (!float.IsNaN(((Bar) Bars[0]).RedCutoff)) {
				// Deal with the left part
				drawTool.FillRectangle(
					redCutOffBrush,
					Rectangle.FromLTRB( // Drawn in parts so the top-right and
						// bottom-right corners don't get overwritten
						BoxArea.Left + FeatherWidth - 1,
						ContentArea.Bottom - CalcHeight(((Bar) Bars[0]).RedCutoff),
						ContentArea.Left + 1,
						ContentArea.Bottom - CurveRadius / 2 * CurveCornersBit(GraphCorner.InsideLeft)
						)
					);
				if (CurveCorners[(int) GraphCorner.InsideLeft]) {
					drawTool.FillPie(
						redCutOffBrush,
						BoxArea.Left + FeatherWidth - 1,
						ContentArea.Bottom - CurveRadius - 1,
						CurveRadius,
						CurveRadius,
						90,
						90
						);
				}
				// Deal with the middle part
				int barLeft = ContentArea.Left;
				// The red band covers each slot from that bar's red cutoff down to the bottom.
				for (int barIndex = 0; barIndex < Bars.Count; barIndex ++) {
					drawTool.FillRectangle(
						redCutOffBrush,
						Rectangle.FromLTRB(
							barLeft,
							ContentArea.Bottom - CalcHeight(((Bar) Bars[barIndex]).RedCutoff),
							barLeft + barWidth + barSpacing * 2 + 1,
							ContentArea.Bottom
							)
						);
					barLeft += barWidth + barSpacing * 2;
				}
				// Deal with the right part
				drawTool.FillRectangle(
					redCutOffBrush,
					Rectangle.FromLTRB( // Drawn in parts so the top-left and
						// bottom-left corners don't get overwritten
						BoxArea.Right - CurveRadius / 2 - FeatherWidth - 1,
						ContentArea.Bottom - CalcHeight(((Bar) Bars[Bars.Count - 1]).RedCutoff),
						BoxArea.Right - FeatherWidth + 1,
						ContentArea.Bottom -
						FeatherWidth -
						CurveRadius / 2 * CurveCornersBit(GraphCorner.InsideRight) + 1
						)
					);
				if (CurveCorners[(int) GraphCorner.InsideRight]) {
					drawTool.FillPie(
						redCutOffBrush,
						BoxArea.Right - FeatherWidth - CurveRadius - 1,
						ContentArea.Bottom - FeatherWidth - CurveRadius,
						CurveRadius + 2,
						CurveRadius + 2,
						0,
						90
						);
				}
			}
			redCutOffBrush.Dispose();
			greenCutOffBrush.Dispose();
		}
		
		
		/// <summary>
		/// Draws a singe bar in our in-house graphing engine.
		/// </summary>
		/// <param name="leftSide">The x-position of the left side of the bar.</param>
		/// <param name="barHeight">The height of the bar, in pixels.</param>
		/// <param name="barColor">The color to fill in the bar with.</param>
		/// <param name="transNumber">The transparency of the bar (255 = opaque,
		/// anything lower makes it the bars lighter shade (with reflections and
		/// gradients off)).</param>
		/// <param name="borderColor">The color of the thin outline around the bar
		/// (isn't apparent except around very small bars).</param>
		/// <param name="drawTool">The Graphics object to draw the bar on.</param>
		private void drawBar(
			int leftSide,
			int barHeight,
			Color barColor,
			int transNumber,
			Color borderColor,
			Graphics drawTool
		) {
			Brush barBrush; // The brush object for drawing the main bar
			if (GradientBars) { // Fill the bar with a gradient
				// The gradient runs from half of each RGB channel, with alpha kept, to the full
				// colour at transNumber alpha. For example, R 200 starts at 100.
				Color gradientEnd = Color.FromArgb(
					barColor.A,
					(int) (barColor.R * 0.5),
					(int) (barColor.G * 0.5),
					(int) (barColor.B * 0.5)
				);
				barBrush = new LinearGradientBrush(
					new PointF(leftSide, ContentArea.Bottom),
					new PointF(leftSide + barWidth, ContentArea.Bottom - barHeight),
					gradientEnd,
					Color.FromArgb(transNumber, barColor)
				);
			} else { // Make the color solid
				barBrush = new SolidBrush(barColor);
			}
			// The bar is a single line whose pen is barWidth wide, centred on the bar's middle.
			Pen barPen = new Pen(barBrush, barWidth);
			// The outline covers the left, top and right sides only.
			Pen borderPen = new Pen(Color.FromArgb(transNumber, borderColor), 1);
			// Paint the bar:
			drawTool.DrawLine(
				barPen,
				new PointF(leftSide + barWidth / 2, ContentArea.Bottom),
				new PointF(leftSide + barWidth / 2, ContentArea.Bottom - barHeight)
			);
			// Paint the border:
			// Left:
			drawTool.DrawLine(
				borderPen,
				leftSide,
				ContentArea.Bottom - barHeight,
				leftSide,
				ContentArea.Bottom
			);
			// Top:
			drawTool.DrawLine(
				borderPen,
				leftSide,
				ContentArea.Bottom - barHeight,
				leftSide + barWidth,
				ContentArea.Bottom - barHeight
			);
			// Right:
			drawTool.DrawLine(
				borderPen,
				leftSide + barWidth,
				ContentArea.Bottom - barHeight,
				leftSide + barWidth,
				ContentArea.Bottom
			);
			barBrush.Dispose();
			barPen.Dispose();
			borderPen.Dispose();
		}

		/// <summary>
		/// Draws a no-data "bar" in our in-house graphing engine if Bar.Value == NaN.
		/// </summary>
		/// <param name="leftSide">The x-position of the left side of the bar.</param>
		/// <param name="barColor">The color to fill in the bar with.</param>
		/// <param name="transNumber">The transparency of the bar (255 = opaque,
		/// anything lower makes it the bars lighter shade (with reflections and
		/// gradients off)).</param>
		/// <param name="borderColor">The color of the thin outline around the bar
		/// (isn't apparent except around very small bars).</param>
		/// <param name="drawTool">The Graphics object to draw the bar on.</param>
		private void drawNoData(
			int leftSide,
			Color barColor,
			int transNumber,
			Color borderColor,
			Graphics drawTool
		) {
		}		
		
		#endregion
		
		#region Static Functions
		
		[WebDirect]
		public static Stream Render(out string contentType,
			string title, BarGraphStyle style, 
			bool gradient, bool monochrome,
			float maxY, int width, int height,
			params string[] scales)
		{
			#region 0 Check the input.
			if (scales == null) {
				throw new ArgumentNullException("scales", Resources.AtLeastOneScaleRequired);
			}
			if (scales.Length == 0) {
				throw new ArgumentException(Resources.AtLeastOneScaleRequired, "scales");
			}
			if (title == null) {
				throw new ArgumentNullException("title");
			}
			// Zero for maxY, width or height means the default is kept.
			if (maxY < 0) {
				throw new ArgumentOutOfRangeException(
					"maxY", maxY,
					Resources.PositiveNumberRequired
				);
			}
			if (width < 0) {
				throw new ArgumentOutOfRangeException(
					"width", width,
					Resources.PositiveNumberRequired
				);
			}
			if (height < 0) {
				throw new ArgumentOutOfRangeException(
					"height", height,
					Resources.PositiveNumberRequired
				);
			}
			CheckSize(width, height);
			#endregion
			
			MemoryStream resultStream = new MemoryStream(5*1024);
			BarGraph graph = new BarGraph();

			graph.Title = title;
			graph.Style = style;
			// GradientBars is set before MonochromeMode, so asking for both does not throw; the
			// gradient is then ignored on read.
			graph.GradientBars = gradient;
			graph.MonochromeMode = monochrome;
			
			if (width > 0) {
				graph.Size.Width = width;
			}
			if (height > 0) {
				graph.Size.Height = height;
			}
			if (maxY > 0) {
				graph.MaxYScale = maxY;
			}

			Group barValue, barCutRed, barCutGreen;
			float tempParsed;
			Bar tempBar;
			// Each scale is a number, optionally followed by r<number> for a red cutoff and
			// g<number> for a green one. For example, 3.5g4r1 means value 3.5, green 4, red 1.
			foreach (string barString in scales) {
				barValue = Regex.Match(barString, @"\A(?<scale>[\.\d]+)").Groups["scale"];
				barCutRed = Regex.Match(barString, @"r(?<red>[\.\d]+)").Groups["red"];
				barCutGreen = Regex.Match(barString, @"g(?<green>[\.\d]+)").Groups["green"];
				// A string with no leading number gives NaN, which passes both the maximum check
				// and the Bar constructor and goes to drawNoData. The check uses maxY when one was
				// given, otherwise StdMaxYScale.
				tempParsed = barValue.Success ? Convert.ToSingle(barValue.Value, CultureInfo.InvariantCulture) : float.NaN;
				if (tempParsed > graph.MaxYScale) {
					throw new ArgumentOutOfRangeException(
						"scales", tempParsed, Resources.ScaleAboveMaximum
					);
				}
				tempBar = new Bar(tempParsed);
				if (barCutGreen.Success) {
					tempBar.GreenCutoff = Convert.ToSingle(barCutGreen.Value, CultureInfo.InvariantCulture);
				}
				if (barCutRed.Success) {
					tempBar.RedCutoff = Convert.ToSingle(barCutRed.Value, CultureInfo.InvariantCulture);
				}
				graph.Bars.Add(tempBar);
			}

			graph.Render(resultStream);
			
			resultStream.Position = 0;
			contentType = "image/jpeg";
			return resultStream;
		}

		[WebDirect]
		public static Stream Test(out string contentType) {
			MemoryStream resultStream = new MemoryStream(5*1024);
			
			BarGraph graph = new BarGraph();
			// A fixed sample of four bars with both cutoffs, drawn in the logarithmic style.
			graph.Bars.Add(new Bar(1, 4, 1));
			graph.Bars.Add(new Bar(2.25f, 3, 2));
			graph.Bars.Add(new Bar(3.5f, 4, 1));
			graph.Bars.Add(new Bar(5, 4.5f, 2));
			graph.Title = "Test scale";
			graph.Style = BarGraphStyle.Logarithmic;

			graph.Render(resultStream);
			resultStream.Position = 0;
			contentType = "image/jpeg";
			return resultStream;
		}
		
		#endregion
	}
}
