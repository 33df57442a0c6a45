using System;
using System.IO;
using System.Web;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;

using ZedGraph;

using NerdBank.Tools;

namespace NAssess.Engines.Reporting.Graphs
{
	// BITA-instrument-specific graphing because there's only one type of graph used in all
	// of the BITA instruments.  This hides the ZedGraph complexity from the calling code,
	// while allowing for additional kinds of graphs to be generated for nonBITA instruments.
	[Serializable]
	public class MultiBar : GraphPane
	{
		// constants representing maximum bar chart value and value proximation
		// used to shift the bars to appropriate distance away from the left axis
		private const float Max = 5f;
		/// <summary>
		/// Extra x-axis room past Max: the axis ends at 5.043 rather than 5, and the right-aligned
		/// strength label is anchored at that end.
		/// </summary>
		private const float shift = 0.043f;
		/// <summary>
		/// Factor for the dark end of each bar's gradient: every RGB channel is halved, e.g. 0x3c
		/// (60) becomes 30.
		/// </summary>
		private const float gradRatio = 0.5f;

		// keep track of whether the graph should render in color or in black and white
		// color output requires background colors, black and white output does not
		private bool monochrome;
		/// <summary>
		/// Read when a bar is added and again when the pane is drawn, so it must be set before
		/// AddBar to affect the bar colors.
		/// </summary>
		public bool Monochrome
		{
			get
			{
				return this.monochrome;
			}

			set
			{
				this.monochrome = value;
			}
		}

		// background colors (for color output)
		private static Color[] backgroundColors =
		{
			Color.Salmon,
			Color.White,
			Color.White,
			Color.SeaGreen
		};

		// background positions for colors
		private static float[] backgroundPos =
		{
			0,
			CalcHeight(3, Max) / Max,
			CalcHeight(4, Max) / Max,
			1
		};

		// "read-only" version of the background colors array that
		// external classes can use to determine the proper image map box colors
		public static IList<Color> BackgroundColors
		{
			get
			{
				// A new read-only wrapper on each call; it reads through to the shared array, so
				// callers cannot change the colors but see the same four entries.
				return new ReadOnlyCollection<Color>(backgroundColors);
			}
		}

		// attempt at making the backgroundPos array readonly to the outside world
		// this is based on the BackgroundColors property
		public static IList<float> BackgroundPos
		{
			get
			{
				// Through CalcHeight these are 0, 1/3, 2/3 and 1: the weakness, average and
				// strength zones each take a third of the bar area, matching the gradeline
				// positions.
				return new ReadOnlyCollection<float>(backgroundPos);
			}
		}

		// background fill (for color and black and white output)
		private Fill background = new Fill(MultiBar.backgroundColors, MultiBar.backgroundPos);
		/// <summary>
		/// Uses the same stop positions as the color fill, so only the shades differ.
		/// </summary>
		private static Color[] backgroundColorsBW =
		{
			Color.DarkGray,
			Color.White,
			Color.White,
			Color.LightGray
		};
		private Fill backgroundBW = new Fill(MultiBar.backgroundColorsBW, MultiBar.backgroundPos);
		public Fill Background
		{
			get
			{
				if (this.Monochrome)
				{
					return this.backgroundBW;
				}

				return this.background;
			}
		}

		// vertical y-coordinates for the three gradeline sections and a sentinel
		private double[] grids = new double[] {0, 1, 2, 3, 4, 5};

		// the labels to be printed along the bottom of the graph
		// referred to as "cutoff" labels because printed by SetCutOff() method
		private ReadOnlyCollection<string> cutoffLabels;
		public ReadOnlyCollection<string> CutoffLabels
		{
			get
			{
				return this.cutoffLabels;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("CutoffLabels");
				}

				// DrawPane reads indexes 0 to 2, so fewer than three labels are rejected; extra
				// labels are kept but not drawn.
				if (value.Count < 3)
				{
					throw new ArgumentOutOfRangeException("CutoffLabels", Resources.MoreCutoffsRequired);
				}

				this.cutoffLabels = value;
			}
		}

		// colors for respective players (when in color-mode)
		private Color participantColor = Color.FromArgb(unchecked((int)0xff3c4473));
		public Color ParticipantColor
		{
			get
			{
				if (this.Monochrome)
				{
					return this.participantColorBW;
				}

				return this.participantColor;
			}
		}

		private Color participant2Color = Color.FromArgb(unchecked((int)0xffcb692e));
		public Color Participant2Color
		{
			get
			{
				if (this.Monochrome)
				{
					return this.participant2ColorBW;
				}

				return this.participant2Color;
			}
		}

		// colors for players (in black and white)
		private Color participantColorBW = Color.Black;
		private Color participant2ColorBW = Color.White;

		// private constructor so that no MultiBar instances can be created
		// outside of this class
		private MultiBar()
		{
			// calcualte the proper y-coordinates given from the fraction
			// given by the sentinel and max values
			for (int i = 0; i < this.grids.Length; i++)
			{
				// Turns the raw grades 0..5 into axis positions 0, 0.556, 1.111, 1.667, 3.333 and
				// 5.
				this.grids[i] = MultiBar.CalcHeight(this.grids[i], MultiBar.Max);
			}

			// initialize the labels the express the possibilities that a score could fall in
			this.cutoffLabels = new ReadOnlyCollection<string>(new string[] {Resources.CutoffLabelWeakness, Resources.CutoffLabelAverage, Resources.CutoffLabelStrength});
		}

		//=================================
		// PUBLIC METHODS
		// for actual graph creation and output
		public void Render(Stream stream)
		{
			// generate the output by drawing to a bitmap and rendering that
			Bitmap b = this.DrawPane();

			// write the image to the output stream
			b.Save(stream, ImageFormat.Jpeg);

			// release bitmap resources to prevent locking, etc.
			b.Dispose();
		}

		// supporting method for render to stream
		private Bitmap DrawPane()
		{
			// configure the basic properties of the anonymous GraphPane returned by
			// the base class
			this.PaneBorder.IsVisible = false;
			this.XAxis.IsVisible = false;
			this.XAxis.Max = Max + shift;

			// add the fill color for the actual bar area
			this.AxisFill = this.Background;

			// gradelines
			foreach (double gridPos in this.grids)
			{
				float xpos = (float)gridPos;
				// A near-zero-width box serves as a vertical gradeline over the y range set by
				// SetYAxis (0.5 to YAxis.Max), so SetYAxis must run before Render.
				BoxItem box = new BoxItem(new RectangleF(xpos, 0.5F, 0.0001F, (float)this.YAxis.Max - 0.5F));
				box.Fill = new Fill(Color.Black);
				box.Fill.IsVisible = false;
				box.Location.CoordinateFrame = CoordType.AxisXYScale;
				box.Location.AlignH = AlignH.Center;
				box.Location.AlignV = AlignV.Top;
				box.ZOrder = ZOrder.C_BehindAxisBorder;
				this.GraphItemList.Add(box);
			}

			// labels
			FontSpec cutoffFont = new FontSpec("Comic Sans MS", 15.0F, Color.Empty, true, false, false);
			cutoffFont.Border.IsVisible = false;
			TextItem cutoffLabel;
			cutoffLabel = new TextItem(this.cutoffLabels[0], 0, 0, CoordType.AxisXYScale, AlignH.Left, AlignV.Top);
			cutoffLabel.FontSpec.Size = cutoffFont.Size;
			cutoffLabel.FontSpec.IsItalic = cutoffFont.IsItalic;
			cutoffLabel.FontSpec.Border.IsVisible = cutoffFont.Border.IsVisible;
			this.GraphItemList.Add(cutoffLabel);

			// 3.5 maps to 2.5, the middle of the average zone (1.667 to 3.333), so this label is
			// centered over it.
			cutoffLabel = new TextItem(this.cutoffLabels[1], MultiBar.CalcHeight(3.5, Max), 0, CoordType.AxisXYScale, AlignH.Center, AlignV.Top);
			cutoffLabel.FontSpec.Size = cutoffFont.Size;
			cutoffLabel.FontSpec.IsItalic = cutoffFont.IsItalic;
			cutoffLabel.FontSpec.Border.IsVisible = cutoffFont.Border.IsVisible;
			this.GraphItemList.Add(cutoffLabel);

			// Right-aligned to the end of the x-axis, past the right edge of the strength zone.
			cutoffLabel = new TextItem(this.cutoffLabels[2], (float)this.XAxis.Max, 0, CoordType.AxisXYScale, AlignH.Right, AlignV.Top);
			cutoffLabel.FontSpec.Size = cutoffFont.Size;
			cutoffLabel.FontSpec.IsItalic = cutoffFont.IsItalic;
			cutoffLabel.FontSpec.Border.IsVisible = cutoffFont.Border.IsVisible;
			this.GraphItemList.Add(cutoffLabel);

			// place the legend centered below the graph
			this.Legend.Position = LegendPos.BottomCenter;

			// generate the image representation of the pane and return it
			// to the calling Render() method
			return this.Image;
		}

		// primary web direct method for producing the graph
		[WebDirect]
		public static System.IO.Stream Render(out string contentType, string title, string[] data1, string[] data2, string name1, string name2, string[] scales, string[] labels, string width, string height, bool monochrome)
		{
			// exception handling first
			if (scales == null)
			{
				// scales, title, name1 and labels are required; data2 is read only when name2 is
				// given, and a null data1 fails in AddBar.
				throw new ArgumentNullException("scales", Resources.AtLeastOneScaleRequired);
			}

			if (title == null)
			{
				throw new ArgumentNullException("title");
			}

			if (name1 == null)
			{
				throw new ArgumentNullException("name1");
			}

			if (labels == null)
			{
				throw new ArgumentNullException("labels");
			}

			int myWidth = 450;
			if (width != null)
			{
				// Parsed with the current culture; text that is not an integer throws
				// FormatException. Defaults are 450 by 338.
				myWidth = int.Parse(width);
			}

			int myHeight = 338;
			if (height != null)
			{
				myHeight = int.Parse(height);
			}

			// Zero passes this check; only negative sizes are rejected here.
			if (myWidth < 0)
			{
				throw new ArgumentOutOfRangeException("width", width, Resources.NonNegativeValueRequired);
			}

			if (myHeight < 0)
			{
				throw new ArgumentOutOfRangeException("height", height, Resources.NonNegativeValueRequired);
			}

			GraphWindow.CheckSize(myWidth, myHeight);

			// get an instance of the outputstream
			MemoryStream stream = new MemoryStream(5*1024);

			MultiBar mb = new MultiBar();
			// Must come before AddBar, which picks the bar colors from this mode.
			mb.Monochrome = monochrome;

			// pass in the labels that will be used if any are given
			if (labels.Length >= 3)
			{
				// Set on the field, bypassing the property check; with fewer than three labels the
				// default weakness/average/strength labels stay.
				mb.cutoffLabels = new ReadOnlyCollection<string>(labels);
			}

			// then use the instance methods to modify the instance for the ensuing render()
			mb.GraphTitle = title;

			// bars with same name (animal house version)
			mb.AddBar(name1, data1);
			// Without name2 only one bar series is drawn.
			if (name2 != null)
			{
				mb.AddBar(name2, data2);
			}

			// Must come before Render, because DrawPane sizes the gradelines from the y-axis range
			// set here.
			mb.SetYAxis(scales);

			// modify orientation and placement
			mb.Resize(myWidth, myHeight);

			// write to the stream
			mb.Render(stream);

			// make sure to set the position of the output stream to

			// stream start position
			stream.Position = 0;

			// provide a content type
			contentType = "image/jpeg";

			// and return the data stream
			return stream;
		}

		// method so that the client can set the title
		// but so the base graph title that the user doesn't see doesn't get set
		public string GraphTitle
		{
			get
			{
				return base.Title;
			}

			set
			{
				base.Title = value;
				// The base title is hidden and the text is drawn as an item at the top center of
				// the pane instead; MarginTop 47 keeps it clear of the chart box.
				base.IsShowTitle = false;

				// title
				TextItem title = new TextItem(base.Title, 0.5f, 0.01f, CoordType.PaneFraction, AlignH.Center, AlignV.Top);
				title.FontSpec.Size = 16.0f;
				title.FontSpec.IsBold = true;
				title.FontSpec.Border.IsVisible = false;
				base.GraphItemList.Add(title);

				// compensate for title being placed ontop of graph's box in middle of graph
				base.MarginTop = 47;
			}
		}

		// convenience method to calculate the fraction of the total height the specific data
		// point occupies
		private static float CalcHeight(double preCalcHeight, double height)
		{
			// pixels of height per grade
			float preCalcGrade = (float)height / 9;

			// must scale rest of graph accordingly to make room for average zone
			// because it is larger than the strength and weakness zones
			if (preCalcHeight > 3f)
			{
				// Grades above 3 get three grade units each, grades up to 3 one unit. With height
				// 5 (unit 0.556): 3 -> 1.667, 3.5 -> 2.5, 4 -> 3.333, 5 -> 5.
				return (float)(preCalcGrade * 3 + (preCalcHeight - 3) * (preCalcGrade * 3));
			}

			return (float)(preCalcHeight * preCalcGrade);
		}

		// additional methods exposed to external classes
		public void AddBar(string name, string[] scores)
		{
			if (scores == null)
			{
				throw new ArgumentNullException("scores");
			}

			// magic numbers - modify graph properties to proper scaling
			double[] tempData = new double[scores.Length];
			// Scores parse with the invariant culture, so "." is always the decimal separator;
			// e.g. ".4" becomes 0.4 and is drawn at 0.222. A non-numeric score throws.
			for (int i = 0; i < tempData.Length; i++)
			{
				// height of bar must be scaled to proper area under grade markers
				tempData[i] = MultiBar.CalcHeight(double.Parse(scores[i], CultureInfo.InvariantCulture), Max);
			}

			// set color for player
			Color playerColor;
			// The first bar series gets the participant color and every later one the second
			// color.
			if (base.CurveList.NumBars == 0)
			{
				// when participant
				playerColor = this.ParticipantColor;
			}
			else
			{
				// when partner
				playerColor = this.Participant2Color;
			}

			// scale down the brightness of the player's color to use for the secondary gradient
			Color playerColor2 = Color.FromArgb(playerColor.A, (int)(playerColor.R * gradRatio), (int)(playerColor.G * gradRatio), (int)(playerColor.B * gradRatio));

			// generate the actual bar
			BarItem bar = base.AddBar(name, tempData, null, playerColor);
			// Vertical gradient from the player color to its half-brightness shade; in black and
			// white, black stays black and white fades to gray (127,127,127).
			bar.Bar.Fill = new Fill(playerColor, playerColor2, 90.0f);
		}

		public void SetYAxis(string[] scales)
		{
			if (scales == null)
			{
				throw new ArgumentNullException("scales");
			}

			// Y-axis - will always just display the instrument scales arrayed against the
			// corresponding bars
			this.YAxis.Title = "Scale";
			this.YAxis.TextLabels = scales;
			this.YAxis.Type = AxisType.Text;
			this.YAxis.IsTic = false;
			// Reversed so the first scale is listed at the top.
			this.YAxis.IsReverse = true;
			this.YAxis.Step = 1;
			this.YAxis.IsMinorTic = false;
			this.YAxis.IsMinorOppositeTic = false;
			// Text labels sit at 1..n, so the range 0.5 to n + 0.5 gives each scale a unit-high
			// band; e.g. 7 scales span 0.5 to 7.5.
			this.YAxis.Max = scales.Length + 0.5d;
			this.YAxis.Min = 0.5d;
			// Bars grow out from the y-axis, i.e. horizontally along x.
			this.BarBase = BarBase.Y;
		}

		// method to alter the size of the graph
		public void Resize(float width, float height)
		{
			// The pane starts at the origin, so the image is exactly width by height.
			this.PaneRect = new RectangleF(0f, 0f, width, height);
		}

		// WebDirect method to test code without refreshing the main assessment page setup with the questionnaire
		[WebDirect]
		public static System.IO.Stream Test(out string contentType)
		{
			// create fake data streams so that the client need not enter anything to get a graph
			string title = "Test Graph";
			string[] data1 = new string[] {".4", "1.4", "2.4", "3.4", "4.4", "2.6", "5"};
			string[] data2 = new string[] {"2.4", "3.2", "4.999", "2.456", "3.2", "3.45", "4.56"};
			string name1 = "bob";
			string name2 = "bob's wife";
			string[] scales = new string[] {"Satisfaction", "Self-Regulation", "Communication", "Kindness/Caring", "Conflict", "Sexual Intimacy", "Problem Areas"};
			string[] coordinates = new string[] {"450", "338"};
			string[] labels = new string[] {"label1", "label2", "label3"};

			// get an instance of the outputstream
			MemoryStream stream = new MemoryStream(5*1024);

			MultiBar mb = new MultiBar();

			if (labels.Length >= 3)
			{
				mb.cutoffLabels = new ReadOnlyCollection<string>(labels);
			}

			// then use the instance methods to modify the instance for the ensuing render()
			mb.GraphTitle = title;
			mb.AddBar(name1, data1);
			mb.AddBar(name2, data2);
			mb.SetYAxis(scales);

			// modify orientation and placement - potentially not compatible with all browsers?
			mb.Resize(float.Parse(coordinates[0]), float.Parse(coordinates[1]));

			// write to the stream
			mb.Render(stream);

			// make sure to set the position of the output stream to

			// stream start position
			stream.Position = 0;

			// provide a content type
			contentType = "image/jpeg";

			// and return the data stream
			return stream;
		}
	}
}
