/*
 * Draws a box frame with rounded corners and a shaded title bar along its bottom edge, then saves
 * it as an image. Render paints in a fixed order: white fill, title background, title text, then
 * border lines and corner arcs. All geometry comes from Size, BorderWidth, TitleSize and
 * TitleSpace through BoxArea, ContentArea, the title area and CurveRadius, and is recomputed on
 * each access. CurveCorners picks which of the six corners are rounded. Subclasses override
 * Render, call the base, and draw inside ContentArea.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using NerdBank.Tools;

namespace NAssess.Engines.Reporting.Graphs
{
	public class GraphWindow
	{

		/// <summary>
		/// InsideLeft and InsideRight are where the title bar meets the content area; the other
		/// four are the outer corners of the box.
		/// </summary>
		public enum GraphCorner { TopLeft, TopRight, BottomLeft, BottomRight, InsideRight, InsideLeft}

		public string Title;
		public bool MonochromeMode;

		public Size Size = new Size(250, 275);
		/// <summary>The largest width or height, in pixels, that a graph's web request may ask for.</summary>
		public const int MaxSize = 2000;
		/// <summary>
		/// Together with TitleSpace this sets the title bar's height, not the font size, which
		/// drawTitle caps at 15 pixels.
		/// </summary>
		public int TitleSize = 15;
		/// <summary>
		/// Also serves as FeatherWidth, so a thicker border shrinks BoxArea and ContentArea too.
		/// </summary>
		public int BorderWidth = 2;
		
		public bool[] CurveCorners = new bool[6];

		private Rectangle boxArea = new Rectangle(0,0,0,0);

		public Rectangle BoxArea
		{
			get
			{
				if (!this.boxArea.IsEmpty)
					return this.boxArea;
				// An all-zero boxArea means unset, so the box is the whole bitmap inset by
				// FeatherWidth: 250x275 with border 2 gives X=2, Y=2, 246x271 (Right 248, Bottom
				// 273).
				Rectangle r = new Rectangle(0, 0, this.Size.Width, this.Size.Height);
				r.Inflate(-this.FeatherWidth, -this.FeatherWidth);
				return r;
			}
			set
			{
				if (value.Bottom > this.Size.Height || value.Right > this.Size.Width)
					throw new ArgumentOutOfRangeException("BoxArea", Resources.BoxBoundariesOutsideBitmap);
				this.boxArea = value;
			}
		}

		public Rectangle ContentArea
		{
			get
			{
				Rectangle r;
				// Box minus the title bar, then inset by CurveRadius/2 horizontally and
				// FeatherWidth vertically: with defaults LTRB(2,2,248,250) becomes X=21, Y=4,
				// 208x244, Bottom 248.
				r = Rectangle.FromLTRB(this.BoxArea.Left,
					this.BoxArea.Top,
					this.BoxArea.Right,
					this.BoxArea.Bottom - this.titleArea.Height);
				r.Inflate(-this.CurveRadius/2, -this.FeatherWidth);
				return r;
			}
		}

		public float TitleSpace = 1.5f;

		/// <summary>
		/// Construct a new GraphWindow which is capable of rendering its surrounding box.
		/// </summary>
		/// <returns>A new GraphWindow.</returns>
		public GraphWindow()
		{
			for(int index = 0; index < CurveCorners.Length; index++)
			{
				CurveCorners[index] = true;
			}

			// Squares off the left side of the title bar, leaving top-left, top-right,
			// bottom-right and inside-right rounded.
			CurveCorners[(int)GraphCorner.BottomLeft] = false;
			CurveCorners[(int)GraphCorner.InsideLeft] = false;
		}

		/// <summary>Refuses a width or height that a web request asks for above <see cref="MaxSize"/>.</summary>
		internal static void CheckSize(int width, int height)
		{
			// When both values are too large, the width is the one named in the exception.
			if (width > MaxSize || height > MaxSize)
				throw new ArgumentOutOfRangeException(width > MaxSize ? "width" : "height", string.Format(Resources.SizeAboveMaximum, MaxSize));
		}

		/// <summary>Renders the graph window as a JPEG to the specified stream.</summary>
		/// <param name="stream">The stream to write the JPEG to.</param>
		public void Render(Stream stream)
		{
			Render(stream, ImageFormat.Jpeg);
		}
		/// <summary>Renders the graph window as an image in the specified format to the specified stream.</summary>
		/// <param name="stream">The stream to write the image to.</param>
		/// <param name="imageFormat">The format of the resultant image.</param>
		public void Render(Stream stream, ImageFormat imageFormat)
		{
			Bitmap img = Render();
			img.Save(stream, imageFormat);
			img.Dispose();
		}
		public virtual Bitmap Render()
		{
			Bitmap img = new Bitmap(Size.Width, Size.Height);
			Graphics drawTool = Graphics.FromImage(img);
			
			drawTool.CompositingQuality = CompositingQuality.HighQuality;
			drawTool.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			drawTool.SmoothingMode = SmoothingMode.AntiAlias;
			
			// The title background goes before the text so the text sits on it, and the border
			// comes last so it lies on top of the shaded bar.
			drawTool.FillRectangle(Brushes.White, 0, 0, img.Width, img.Height);
			this.drawTitleBackground(drawTool);
			this.drawTitle(drawTool);

			Pen pen = new Pen(Color.Black, BorderWidth);

			// Separator between content and title bar at ContentArea.Bottom + FeatherWidth (248 +
			// 2 = 250 with defaults, the bar's top); each end is pulled in by CurveRadius/2 only
			// where that side's inside corner is rounded, so by default it runs from 2 to 229.
			drawTool.DrawLine(
				pen,
				BoxArea.Left + CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.InsideLeft),
				this.ContentArea.Bottom + this.FeatherWidth,
				BoxArea.Right - CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.InsideRight),
				this.ContentArea.Bottom + this.FeatherWidth);

			// Sides and edges stop CurveRadius/2 short of each rounded corner, where the quarter
			// arc drawn below takes over.
			drawTool.DrawLine(pen,
				BoxArea.Right,
				BoxArea.Top + CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.TopRight),
				BoxArea.Right,
				BoxArea.Bottom - CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.BottomRight));

			drawTool.DrawLine(pen,
				BoxArea.Left,
				BoxArea.Top + CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.TopLeft),
				BoxArea.Left,
				BoxArea.Bottom - CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.BottomLeft));

			drawTool.DrawLine(pen,
				BoxArea.Left + CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.TopLeft),
				BoxArea.Top,
				BoxArea.Right - CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.TopRight),
				BoxArea.Top);

			drawTool.DrawLine(pen,
				BoxArea.Left + CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.BottomLeft),
				BoxArea.Bottom,
				BoxArea.Right - CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.BottomRight),
				BoxArea.Bottom);

			// Each arc sits in a CurveRadius square; GDI+ angles run clockwise from the positive x
			// axis, so 0-90 is the lower-right quarter, 90-180 lower-left, 180-270 upper-left,
			// 270-360 upper-right. This one is shifted down by FeatherWidth so it ends on the
			// separator.
			if(CurveCorners[(int)GraphCorner.InsideRight])
			{
				drawTool.DrawArc(
						pen,
						BoxArea.Right - CurveRadius,
						this.ContentArea.Bottom - CurveRadius + this.FeatherWidth,
						CurveRadius,
						CurveRadius,
						0,
						90
					);
			}

			if(CurveCorners[(int)GraphCorner.TopRight])
			{
				drawTool.DrawArc(
					pen,
					BoxArea.Right - CurveRadius,
					BoxArea.Top,
					CurveRadius,
					CurveRadius,
					270,
					90
					);
			}
		
			if(CurveCorners[(int)GraphCorner.TopLeft])
			{
				drawTool.DrawArc(
					pen,
					BoxArea.Left,
					BoxArea.Top,
					CurveRadius,
					CurveRadius,
					180,
					90
					);
			}

			if(CurveCorners[(int)GraphCorner.InsideLeft])
			{
				drawTool.DrawArc(
					pen,
					BoxArea.Left,
					ContentArea.Bottom - CurveRadius,
					CurveRadius,
					CurveRadius,
					90,
					90
					);
			}
			
			if(CurveCorners[(int)GraphCorner.BottomLeft])
			{
				drawTool.DrawArc(
					pen,
					BoxArea.Left,
					BoxArea.Bottom - CurveRadius,
					CurveRadius,
					CurveRadius,
					90,
					90
					);
			}

			if(CurveCorners[(int)GraphCorner.BottomRight])
			{
				drawTool.DrawArc(
					pen,
					BoxArea.Right - CurveRadius,
					BoxArea.Bottom - CurveRadius,
					CurveRadius,
					CurveRadius,
					0,
					90
					);
			}

			pen.Dispose();

			Pen p = new Pen(Color.Red, 2);
			p.DashStyle = DashStyle.DashDot;

			p.Dispose();

			drawTool.Dispose();
			return img;
		}

		/// <summary>
		/// Multiplying an inset by this 1 or 0 applies the inset only at rounded corners.
		/// </summary>
		protected int CurveCornersBit(GraphCorner corner)
		{
			return (this.CurveCorners[(int)corner] ? 1 : 0);
		}

		/// <summary>The width of the feathering area on the the inside of the graph's boundaries.</summary>
		protected int FeatherWidth
		{
			get
			{
				return this.BorderWidth;
			}
		}
		private Rectangle titleArea
		{
			get
			{
				// Band at the bottom of BoxArea, TitleSize * TitleSpace tall with the top
				// truncated: defaults give (int)(273 - 22.5) = 250, so 23 pixels.
				Rectangle r = this.BoxArea;
				return Rectangle.FromLTRB(
					r.Left,
					(int)(BoxArea.Bottom - TitleSize * TitleSpace),
					BoxArea.Right,
					BoxArea.Bottom);
			}
		}
		// We'll base it off of the graph's size, so that it resizes nicely
		protected int CurveRadius
		{
			get
			{
				// Integer division happens before scaling: 250x275 gives 525 / 2 = 262, times 0.15
				// is 39.3, truncated to 39.
				return (int)(((this.Size.Width + this.Size.Height) / 2) * 0.15);
			}
		}

		private static Color titleBkgrndColor = Color.FromArgb(unchecked((int)0xff767676));
		private static Color titleBkgrndColorBW = Color.FromArgb(unchecked((int)0xff767676));

		protected static Color TitleBackgroundColor(bool monochromeMode)
		{
			if(monochromeMode)
				return titleBkgrndColorBW;
			else
				return titleBkgrndColor;
		}

		private void drawTitleBackground(Graphics drawTool)
		{
			// The shaded bar is pieced together from quarter pies at rounded outer corners, a
			// central rectangle, and side strips that reach above ContentArea.Bottom beside a
			// rounded inside corner.
			SolidBrush titleBackground = new SolidBrush(GraphWindow.TitleBackgroundColor(this.MonochromeMode));
			if(CurveCorners[(int)GraphCorner.BottomLeft])
			{
				drawTool.FillPie(
					titleBackground,
					BoxArea.Left,
					BoxArea.Bottom - CurveRadius,
					CurveRadius,
					CurveRadius,
					90,
					90
					);
			}

			if(CurveCorners[(int)GraphCorner.BottomRight])
			{
				drawTool.FillPie(
					titleBackground,
					BoxArea.Right - CurveRadius,
					BoxArea.Bottom - CurveRadius,
					CurveRadius,
					CurveRadius,
					0,
					90
					);
			}

			// Widened by FeatherWidth + 1 past the corner insets so it overlaps the pies and
			// strips without gaps; defaults give left 18, right 232, top 248, bottom 273.
			drawTool.FillRectangle(
				titleBackground,
				Rectangle.FromLTRB(
					BoxArea.Left + CurveRadius/2 - this.FeatherWidth - 1,
					this.ContentArea.Bottom,
					BoxArea.Right - CurveRadius/2+this.FeatherWidth + 1,
					BoxArea.Bottom)
				);
			
			drawTool.FillRectangle(
				titleBackground,
				Rectangle.FromLTRB(
					BoxArea.Left,
					this.ContentArea.Bottom - (CurveRadius/2 - 1) * this.CurveCornersBit(GraphWindow.GraphCorner.InsideLeft),
					BoxArea.Left + CurveRadius/2 - this.FeatherWidth,
					BoxArea.Bottom - CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.BottomLeft) + 1)
				);

			drawTool.FillRectangle(
				titleBackground,
					Rectangle.FromLTRB(
					BoxArea.Right - CurveRadius/2 + this.FeatherWidth,
					this.ContentArea.Bottom - (CurveRadius/2 - 1) * this.CurveCornersBit(GraphWindow.GraphCorner.InsideRight),
					BoxArea.Right,
					BoxArea.Bottom - CurveRadius/2 * this.CurveCornersBit(GraphWindow.GraphCorner.BottomRight) + 1)
				);

			// Painted last so these white quarter pies cut a curved notch out of the raised side
			// strips, shaping the inside corners.
			if(CurveCorners[(int)GraphCorner.InsideRight])
			{
				drawTool.FillPie(
					Brushes.White,
					BoxArea.Right - CurveRadius - 1,
					this.ContentArea.Bottom - CurveRadius,
					CurveRadius,
					CurveRadius,
					0,
					90
					);
			}

			if(CurveCorners[(int)GraphCorner.InsideLeft])
			{
				drawTool.FillPie(
					Brushes.White,
					BoxArea.Left,
					this.ContentArea.Bottom - CurveRadius,
					CurveRadius,
					CurveRadius,
					90,
					90
					);
			}

			titleBackground.Dispose();
		}

		private void drawTitle(Graphics drawTool)
		{
			// set up drawing area
			RectangleF titleRect;

			// Title band minus FeatherWidth at top and bottom, inset by CurveRadius/4 on each
			// side; defaults give X=11, Y=252, 228x19.
			titleRect = new RectangleF();
			titleRect.X = this.titleArea.X;
			titleRect.Y = this.titleArea.Y + this.FeatherWidth;
			titleRect.Width = this.titleArea.Width;
			titleRect.Height = this.titleArea.Height - 2 * this.FeatherWidth;
			titleRect.Inflate(-this.CurveRadius/4, 0);

			// setup formatting options
			StringFormat titleFormat = new StringFormat();
			titleFormat.Alignment = StringAlignment.Near;
			titleFormat.LineAlignment = StringAlignment.Center;
			
			// figure out how big to make our font
			Font titleFont = new Font(
				"SansSerif",
				Math.Min(15, titleRect.Height - 2),
				FontStyle.Bold,
				GraphicsUnit.Pixel);

			// reduce the font size until it becomes smaller than the drawing area
			// or is just 1 pixel in height (we don't want unlegible fonts)
			while(drawTool.MeasureString(Title, titleFont).Width > titleRect.Width
				&& titleFont.Size > 1)
			{
				titleFont.Dispose();
				titleFont = new Font(
					titleFont.FontFamily,
					titleFont.Size - 1,
					titleFont.Style,
					GraphicsUnit.Pixel);
			}

			// draw
			drawTool.DrawString(Title, titleFont, Brushes.White, titleRect, titleFormat);

			titleFont.Dispose();
		}

		[WebDirect]
		static public Stream Test(out string contentType)
		{
			// Renders a default GraphWindow as JPEG and rewinds the stream so the caller reads
			// from the start.
			MemoryStream stream = new MemoryStream(1024 * 5);
			GraphWindow graph = new GraphWindow();
			graph.Render(stream);
			stream.Position = 0;
			contentType = "image/jpeg";
			return stream;
		}

	}
}
