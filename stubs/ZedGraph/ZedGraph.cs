// Stand-in for ZedGraph (the charting library; not served by any registry), written from what
// NAssess.Engines.Reporting.Graphs.MultiBar calls: a plain renderer that draws with System.Drawing
// the axis fill, the bars (lengths and fills), the box and text items, the axis labels and titles,
// and the legend of a GraphPane.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace ZedGraph {
	/// <summary>
	/// Each of these enums has only the members the charting code uses, while ZedGraph's own enums
	/// have more.
	/// </summary>
	public enum CoordType { AxisXYScale, PaneFraction }
	public enum AlignH { Left, Center, Right }
	public enum AlignV { Top }
	public enum ZOrder { A_InFront, C_BehindAxisBorder }
	public enum LegendPos { BottomCenter }
	public enum AxisType { Linear, Text }
	/// <summary>The axis the bars stand on: Y gives horizontal bars whose lengths are the x values.</summary>
	public enum BarBase { X, Y }

	public class Border {
		public bool IsVisible = true;
	}

	public class FontSpec {
		private readonly string family;
		private readonly Color color;
		public float Size;
		public bool IsBold, IsItalic;
		public Border Border = new Border();

		/// <summary>
		/// The isUnderline argument is dropped and no field keeps it, so text is never underlined
		/// here, whereas ZedGraph's FontSpec underlines text when it is set.
		/// </summary>
		public FontSpec(string family, float size, Color color, bool isBold, bool isItalic, bool isUnderline) {
			this.family = family;
			this.color = color;
			Size = size;
			IsBold = isBold;
			IsItalic = isItalic;
		}

		internal Font MakeFont(float scale) {
			FontStyle style = (IsBold ? FontStyle.Bold : 0) | (IsItalic ? FontStyle.Italic : 0);
			return new Font(family, Math.Max(1f, Size * scale), style, GraphicsUnit.Pixel);
		}

		internal Brush MakeBrush() {
			return new SolidBrush(color);
		}
	}

	public class Fill {
		private readonly Color[] colors;
		private readonly float[] positions;
		private readonly float angle;
		public bool IsVisible = true;

		public Fill(Color color) : this(new[] { color, color }, null, 0f) {
		}

		/// <summary>A gradient from <paramref name="color1"/> to <paramref name="color2"/> at <paramref name="angle"/> degrees.</summary>
		public Fill(Color color1, Color color2, float angle) : this(new[] { color1, color2 }, null, angle) {
		}

		/// <summary>A left-to-right gradient through <paramref name="colors"/> at <paramref name="positions"/> (0 to 1).</summary>
		public Fill(Color[] colors, float[] positions) : this(colors, positions, 0f) {
		}

		private Fill(Color[] colors, float[] positions, float angle) {
			this.colors = colors;
			this.positions = positions;
			this.angle = angle;
		}

		internal void Draw(Graphics g, RectangleF rect) {
			if (!IsVisible || rect.Width <= 0 || rect.Height <= 0) return;
			using (LinearGradientBrush brush = new LinearGradientBrush(rect, colors[0], colors[colors.Length - 1], angle)) {
				if (positions != null) brush.InterpolationColors = new ColorBlend { Colors = colors, Positions = positions };
				g.FillRectangle(brush, rect);
			}
		}
	}

	/// <summary>Where a graph item sits: its point, in which coordinates, and which of its sides is at that point.</summary>
	public class Location {
		public CoordType CoordinateFrame;
		public AlignH AlignH;
		public AlignV AlignV;
		internal float X, Y, Width, Height;
	}

	public abstract class GraphItem {
		public Location Location = new Location();
		public ZOrder ZOrder;

		internal abstract void Draw(Graphics g, GraphPane pane);
	}

	public class GraphItemList : List<GraphItem> {
	}

	public class BoxItem : GraphItem {
		public Fill Fill = new Fill(Color.White);

		public BoxItem(RectangleF rect) {
			Location.X = rect.X;
			Location.Y = rect.Y;
			Location.Width = rect.Width;
			Location.Height = rect.Height;
		}

		internal override void Draw(Graphics g, GraphPane pane) {
			PointF a = pane.ToPixels(Location.CoordinateFrame, Location.X, Location.Y);
			PointF b = pane.ToPixels(Location.CoordinateFrame, Location.X + Location.Width, Location.Y + Location.Height);
			float w = Math.Abs(b.X - a.X), h = Math.Abs(b.Y - a.Y);
			RectangleF rect = new RectangleF(a.X - (int)Location.AlignH * w / 2, a.Y, w, h);
			Fill.Draw(g, rect);
			g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width, rect.Height);
		}
	}

	public class TextItem : GraphItem {
		private readonly string text;
		public FontSpec FontSpec = new FontSpec("Arial", 12f, Color.Black, false, false, false);

		public TextItem(string text, float x, float y, CoordType coordType, AlignH alignH, AlignV alignV) {
			this.text = text;
			Location.X = x;
			Location.Y = y;
			Location.CoordinateFrame = coordType;
			Location.AlignH = alignH;
			Location.AlignV = alignV;
		}

		internal override void Draw(Graphics g, GraphPane pane) {
			PointF p = pane.ToPixels(Location.CoordinateFrame, Location.X, Location.Y);
			using (Font font = FontSpec.MakeFont(pane.Scale))
			using (Brush brush = FontSpec.MakeBrush()) {
				SizeF size = g.MeasureString(text, font);
				RectangleF rect = new RectangleF(new PointF(p.X - (int)Location.AlignH * size.Width / 2, p.Y), size);
				g.DrawString(text, font, brush, rect.Location);
				if (FontSpec.Border.IsVisible) g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width, rect.Height);
			}
		}
	}

	public class Axis {
		public bool IsVisible = true;
		public double Min = double.NaN, Max = double.NaN, Step = double.NaN;
		public string Title;
		public string[] TextLabels;
		public AxisType Type;
		/// <summary>
		/// IsTic, IsMinorTic and IsMinorOppositeTic are never read, so this stub draws no tic marks
		/// at all, unlike ZedGraph, which draws major and minor tics as these flags say.
		/// </summary>
		public bool IsTic, IsReverse, IsMinorTic, IsMinorOppositeTic;
	}

	public class Legend {
		public LegendPos Position;
	}

	public class Bar {
		public Fill Fill;
	}

	public class BarItem {
		public Bar Bar = new Bar();
		internal readonly string Label;
		internal readonly double[] X, Y;

		internal BarItem(string label, double[] x, double[] y, Color color) {
			Label = label;
			X = x;
			Y = y;
			Bar.Fill = new Fill(color);
		}
	}

	public class CurveList : List<BarItem> {
		public int NumBars {
			get { return Count; }
		}
	}

	public class GraphPane {
		public Border PaneBorder = new Border();
		public Axis XAxis = new Axis(), YAxis = new Axis();
		public Fill AxisFill = new Fill(Color.White);
		public GraphItemList GraphItemList = new GraphItemList();
		public Legend Legend = new Legend();
		public CurveList CurveList = new CurveList();
		public BarBase BarBase;
		public string Title;
		public bool IsShowTitle = true;
		public float MarginTop = 10;
		public RectangleF PaneRect = new RectangleF(0, 0, 640, 480);

		private RectangleF axisRect;
		internal float Scale;

		/// <summary>Adds bars standing at 1, 2, …: with BarBase.Y their lengths are <paramref name="x"/>, with BarBase.X <paramref name="y"/>.</summary>
		public BarItem AddBar(string label, double[] x, double[] y, Color color) {
			BarItem bar = new BarItem(label, x, y, color);
			CurveList.Add(bar);
			return bar;
		}

		/// <summary>Draws the pane onto a new bitmap of the size of PaneRect.</summary>
		public Bitmap Image {
			get {
				Bitmap bitmap = new Bitmap(Math.Max(1, (int)PaneRect.Width), Math.Max(1, (int)PaneRect.Height));
				using (Graphics g = Graphics.FromImage(bitmap)) {
					Draw(g);
				}
				return bitmap;
			}
		}

		private void Draw(Graphics g) {
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = TextRenderingHint.AntiAlias;
			g.Clear(Color.White);
			Scale = (PaneRect.Width + PaneRect.Height) / 2 / 576f;
			using (Font axisFont = new Font("Arial", 14f * Scale, GraphicsUnit.Pixel))
			using (Font titleFont = new Font("Arial", 14f * Scale, FontStyle.Bold, GraphicsUnit.Pixel)) {
				float line = axisFont.GetHeight(g);
				float top = MarginTop, bottom = 10 + (CurveList.Count > 0 ? 2 * line : 0);
				if (IsShowTitle && Title != null) top += titleFont.GetHeight(g);
				if (XAxis.IsVisible) bottom += line + (XAxis.Title != null ? line : 0);
				float left = 10;
				if (YAxis.IsVisible) {
					foreach (KeyValuePair<double, string> label in Labels(YAxis, false)) left = Math.Max(left, g.MeasureString(label.Value, axisFont).Width + 14);
					if (YAxis.Title != null) left += line;
				}
				axisRect = new RectangleF(PaneRect.X + left, PaneRect.Y + top, PaneRect.Width - left - 10, PaneRect.Height - top - bottom);
				if (PaneBorder.IsVisible) g.DrawRectangle(Pens.Black, PaneRect.X, PaneRect.Y, PaneRect.Width - 1, PaneRect.Height - 1);
				if (IsShowTitle && Title != null) DrawCentered(g, Title, titleFont, PaneRect.X + PaneRect.Width / 2, PaneRect.Y + 4);

				AxisFill.Draw(g, axisRect);
				DrawBars(g);
				DrawItems(g, ZOrder.C_BehindAxisBorder);
				g.DrawRectangle(Pens.Black, axisRect.X, axisRect.Y, axisRect.Width, axisRect.Height);
				if (YAxis.IsVisible) {
					foreach (KeyValuePair<double, string> label in Labels(YAxis, false)) {
						SizeF size = g.MeasureString(label.Value, axisFont);
						g.DrawString(label.Value, axisFont, Brushes.Black, axisRect.Left - 6 - size.Width, ToPixels(CoordType.AxisXYScale, 0, label.Key).Y - size.Height / 2);
					}
					if (YAxis.Title != null) {
						g.TranslateTransform(PaneRect.X + 4, axisRect.Top + axisRect.Height / 2);
						g.RotateTransform(-90);
						DrawCentered(g, YAxis.Title, titleFont, 0, 0);
						g.ResetTransform();
					}
				}
				if (XAxis.IsVisible) {
					foreach (KeyValuePair<double, string> label in Labels(XAxis, true)) DrawCentered(g, label.Value, axisFont, ToPixels(CoordType.AxisXYScale, label.Key, 0).X, axisRect.Bottom + 4);
					if (XAxis.Title != null) DrawCentered(g, XAxis.Title, titleFont, axisRect.Left + axisRect.Width / 2, axisRect.Bottom + 4 + line);
				}
				DrawLegend(g, axisFont, PaneRect.Bottom - 6 - 1.5f * line);
				DrawItems(g, ZOrder.A_InFront);
			}
		}

		private static void DrawCentered(Graphics g, string text, Font font, float x, float y) {
			g.DrawString(text, font, Brushes.Black, x - g.MeasureString(text, font).Width / 2, y);
		}

		private void DrawItems(Graphics g, ZOrder order) {
			foreach (GraphItem item in GraphItemList) {
				if (item.ZOrder == order) item.Draw(g, this);
			}
		}

		/// <summary>The bars of each curve, clustered around their ordinal like ZedGraph's (gap 0.2 bar between bars, 1 bar between clusters).</summary>
		private void DrawBars(Graphics g) {
			int n = CurveList.Count;
			bool horizontal = BarBase == BarBase.Y;
			double slot = 1 / (n + (n - 1) * 0.2 + 1.0);
			g.SetClip(axisRect);
			for (int c = 0; c < n; c++) {
				BarItem bar = CurveList[c];
				double[] lengths = horizontal ? bar.X : bar.Y;
				for (int i = 0; i < lengths.Length; i++) {
					double from = i + 0.5 + slot * (0.5 + c * 1.2), to = from + slot;
					PointF a = horizontal ? ToPixels(CoordType.AxisXYScale, 0, from) : ToPixels(CoordType.AxisXYScale, from, 0);
					PointF b = horizontal ? ToPixels(CoordType.AxisXYScale, lengths[i], to) : ToPixels(CoordType.AxisXYScale, to, lengths[i]);
					RectangleF rect = RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
					bar.Bar.Fill.Draw(g, rect);
					g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width, rect.Height);
				}
			}
			g.ResetClip();
		}

		private void DrawLegend(Graphics g, Font font, float y) {
			if (CurveList.Count == 0) return;
			float line = font.GetHeight(g), width = 0;
			foreach (BarItem bar in CurveList) width += 2.5f * line + g.MeasureString(bar.Label, font).Width;
			float x = PaneRect.X + (PaneRect.Width - width) / 2;
			g.DrawRectangle(Pens.Black, x - 4, y - 4, width + 8, line + 8);
			foreach (BarItem bar in CurveList) {
				RectangleF swatch = new RectangleF(x, y + line * 0.2f, 1.5f * line, line * 0.6f);
				bar.Bar.Fill.Draw(g, swatch);
				g.DrawRectangle(Pens.Black, swatch.X, swatch.Y, swatch.Width, swatch.Height);
				g.DrawString(bar.Label, font, Brushes.Black, x + 1.7f * line, y);
				x += 2.5f * line + g.MeasureString(bar.Label, font).Width;
			}
		}

		/// <summary>The axis' labels by position: its text labels at 1, 2, … or its scale values at each step.</summary>
		private IEnumerable<KeyValuePair<double, string>> Labels(Axis axis, bool isX) {
			double min = AxisMin(axis, isX), max = AxisMax(axis, isX);
			if (axis.Type == AxisType.Text) {
				for (int i = 0; axis.TextLabels != null && i < axis.TextLabels.Length; i++) {
					if (i + 1 >= min && i + 1 <= max) yield return new KeyValuePair<double, string>(i + 1, axis.TextLabels[i]);
				}
				yield break;
			}
			// With no Step set, the range is cut into five equal steps, and with no Min or Max it
			// runs from 0 (0.5 on the ordinal axis) to the largest value; ZedGraph's own
			// auto-scaling rounds the range and step to tidy values instead.
			double step = double.IsNaN(axis.Step) ? (max - min) / 5 : axis.Step;
			for (double v = Math.Ceiling(min / step) * step; v <= max + step / 1000; v += step) {
				yield return new KeyValuePair<double, string>(v, v.ToString("0.##"));
			}
		}

		private bool IsOrdinal(Axis axis, bool isX) {
			return axis.Type == AxisType.Text || (BarBase == BarBase.X) == isX;
		}

		private double AxisMin(Axis axis, bool isX) {
			if (!double.IsNaN(axis.Min)) return axis.Min;
			return IsOrdinal(axis, isX) ? 0.5 : 0;
		}

		private double AxisMax(Axis axis, bool isX) {
			if (!double.IsNaN(axis.Max)) return axis.Max;
			bool ordinal = IsOrdinal(axis, isX);
			double max = ordinal ? 0.5 : 1;
			foreach (BarItem bar in CurveList) {
				double[] lengths = BarBase == BarBase.Y ? bar.X : bar.Y;
				for (int i = 0; i < lengths.Length; i++) max = Math.Max(max, ordinal ? i + 1.5 : lengths[i]);
			}
			return max;
		}

		internal PointF ToPixels(CoordType frame, double x, double y) {
			if (frame == CoordType.PaneFraction) {
				return new PointF((float)(PaneRect.X + x * PaneRect.Width), (float)(PaneRect.Y + y * PaneRect.Height));
			}
			double fx = (x - AxisMin(XAxis, true)) / (AxisMax(XAxis, true) - AxisMin(XAxis, true));
			double fy = (y - AxisMin(YAxis, false)) / (AxisMax(YAxis, false) - AxisMin(YAxis, false));
			if (XAxis.IsReverse) fx = 1 - fx;
			if (!YAxis.IsReverse) fy = 1 - fy;
			return new PointF((float)(axisRect.X + fx * axisRect.Width), (float)(axisRect.Y + fy * axisRect.Height));
		}
	}
}
