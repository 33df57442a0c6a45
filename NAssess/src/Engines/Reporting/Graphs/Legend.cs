using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Imaging;
using NerdBank.Tools;
using System.IO;

namespace NAssess.Engines.Reporting.Graphs {
	/// <summary>
	/// A legend for the bars depicted in a bargraph.
	/// See <see cref="BarGraph"/> for related information.
	/// </summary>
	public class Legend : GraphWindow {
		/// <summary>
		/// Labels to be rendered in <see cref="Render()"/>.
		/// </summary>
		public ArrayList Labels = new ArrayList();
		
		/// <summary>
		/// Creates a new instance of the <see cref="Legend"/> class.
		/// </summary>
		public Legend() {
			// These settings give the default 180x60 legend a content area from (10,2) to
			// (170,41). Two labels then get 19-pixel rows.
			TitleSpace = 1.2f;
			BorderWidth = 1;
			TitleSize = 14;
			this.Size = StandardSize;
		}

		/// <summary>
		/// Generates the bitmap of the legend.
		/// </summary>
		/// <returns>A new bitmap.  Use the <see cref="GraphWindow.RenderStream"/> method
		/// to turn thie bitmap into a stream.</returns>
		public override Bitmap Render() {
			if(Labels.Count==0)
				throw new InvalidOperationException(Resources.LabelsRequiredFirst);

			Bitmap bmp = base.Render();
			Graphics drawTool = Graphics.FromImage(bmp);

			int labelCount=0;
			// Labels starting with "-" are dividers. They take no row height and no color index.
			foreach(string label in Labels)
				if(!label.StartsWith("-"))labelCount++;
			
			// Max guards against dividing by zero when every label is a divider.
			int iBoxHeight=ContentArea.Height / Math.Max(labelCount,1);
			int iLegendSq=10;
			int iTop=ContentArea.Top;
			int barIndex=0;

			foreach(string label in Labels) {
				if(label.StartsWith("-")) {//Divider line
					// A divider is drawn at the current row boundary and does not advance iTop, so
					// it lies between the neighboring rows.
					drawTool.DrawLine(Pens.Black,ContentArea.Left,iTop,ContentArea.Right,iTop);
				} else {
					// The color index counts only the non-divider labels, and the total passed in
					// is their count.
					SolidBrush bmpBrush=new SolidBrush(BarGraph.BarColor(barIndex,labelCount,this.MonochromeMode));
					// The 10-pixel swatch is centred vertically in its row, and the text starts 5
					// pixels to its right.
					Rectangle rect=new Rectangle(ContentArea.Left,iTop+iBoxHeight/2-iLegendSq/2,iLegendSq,iLegendSq);
					drawTool.FillRectangle(bmpBrush,rect);
					drawTool.DrawRectangle(Pens.Black,rect);
					DrawLabel(drawTool,RectangleF.FromLTRB(ContentArea.Left+iLegendSq+5,iTop,ContentArea.Right,iTop+iBoxHeight),label);
					bmpBrush.Dispose();
					iTop+=iBoxHeight;
					barIndex++;
				}
			}
			drawTool.Dispose();
			return bmp;
		}

		/// <summary>
		/// Autosizes a label to fit into a drawing space.
		/// </summary>
		private static void DrawLabel(Graphics drawTool,RectangleF rectArea,string Label) {
			//Text will first be drawn at 10, then if needed a point at a time
			//until it fits in the allotted space.
			Font drawFont=new Font("SansSerif",Math.Min(10,rectArea.Height-2),FontStyle.Regular,GraphicsUnit.Pixel);
			while(drawTool.MeasureString(Label,drawFont).Width > rectArea.Width && drawFont.Size > 1) {
				drawFont.Dispose();
				drawFont=new Font(drawFont.FontFamily,drawFont.Size-1,drawFont.Style,GraphicsUnit.Pixel);
			}
			StringFormat fmt=new StringFormat();
			fmt.Alignment=StringAlignment.Near;
			fmt.LineAlignment=StringAlignment.Center;
			drawTool.DrawString(Label,drawFont,Brushes.Black,rectArea,fmt);
			drawFont.Dispose();
			fmt.Dispose();
		}

		/// <summary>
		/// The standard size for most graphs that this class will produce: 180x60.
		/// </summary>
		public static readonly Size StandardSize = new Size(180,60);

		/// <summary>
		/// The double size for most graphs that this class will produce: 180x100.
		/// </summary>
		public static readonly Size DoubleSize = new Size(180,100);

		[WebDirect]
		public static Stream Render(out string contentType, string title, bool monochrome, params string[] labels) {
			if (labels == null) throw new ArgumentNullException("labels");
			Legend legend = new Legend();
			legend.MonochromeMode = monochrome;
			legend.Title = title;
			// Dividers count toward this threshold too, so two labels plus a divider already get
			// the taller size.
			legend.Size = labels.Length > 2 ? DoubleSize : StandardSize;
			foreach (string label in labels) {
				legend.Labels.Add(label);
			}

			MemoryStream outputStream = new MemoryStream(5*1024); // size is just a guess
			legend.Render(outputStream, ImageFormat.Png);
			outputStream.Position = 0;
			contentType = "image/png";
			return outputStream;
		}

		[WebDirect]
		public static Stream Test(out string contentType) {
			Legend legend = new Legend();
			legend.Title = "Graph Legend";
			legend.Size = DoubleSize;
			legend.Labels.Add("Jake describes Jake");
			legend.Labels.Add("Jake describes Rhonda");
			// This entry draws a divider between the two pairs and takes no row.
			legend.Labels.Add("-");
			legend.Labels.Add("Rhonda describes Jake");
			legend.Labels.Add("Rhonda describes Rhonda");

			MemoryStream outputStream = new MemoryStream(5*1024); // size is just a guess
			legend.Render(outputStream, ImageFormat.Png);
			outputStream.Position = 0;
			contentType = "image/png";
			return outputStream;
		}
	}
}
