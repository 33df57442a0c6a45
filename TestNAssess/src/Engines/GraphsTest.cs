/*
 * Tests the graph renderers through their static Render methods and through WebDirectHandler,
 * which runs a Render method named in a query string. Each Render returns an image stream and
 * reports its content type through an out parameter. AssertImage decodes the stream and checks
 * that the reported type, the size and the actual encoding agree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;

using Microsoft.VisualStudio.TestTools.UnitTesting;

using NAssess.Engines.Reporting.Graphs;
using NerdBank.Tools;

namespace TestNAssess.Engines {
	[TestClass]
	public class GraphsTest {
		/// <summary>
		/// Decodes the image so its real format can be compared with the reported type; any format
		/// other than PNG or JPEG maps to "?", which matches no expected type.
		/// </summary>
		private static void AssertImage(Stream stream, string contentType, string expectedType, int width, int height) {
			Assert.AreEqual(expectedType, contentType);
			using (Image image = Image.FromStream(stream)) {
				Assert.AreEqual(new Size(width, height), image.Size);
				Assert.AreEqual(expectedType, image.RawFormat.Equals(ImageFormat.Png) ? "image/png" : image.RawFormat.Equals(ImageFormat.Jpeg) ? "image/jpeg" : "?");
			}
		}

		[TestMethod]
		public void RenderTest() {
			string type;
			// Bar graphs and the multi-bar graph come back as JPEG, and the legend and bull's-eye
			// graph as PNG. The legend takes no size and is expected at 180 by 100.
			AssertImage(BarGraph.Render(out type, "Bars", BarGraph.BarGraphStyle.Logarithmic, true, false, 0, 300, 200, "1g4r1", "4.5g3r2"), type, "image/jpeg", 300, 200);
			AssertImage(BarGraph.Render(out type, "Five bars", BarGraph.BarGraphStyle.Logarithmic, false, false, 0, 300, 200, "1", "2", "3", "4", "5"), type, "image/jpeg", 300, 200);
			AssertImage(Legend.Render(out type, "Legend", false, "Jake", "-", "Rhonda"), type, "image/png", 180, 100);
			AssertImage(BullsEyeGraph.Render(out type, "Bulls eye", false, 240, 260, "1-3-5c2-4", "5"), type, "image/png", 240, 260);
			AssertImage(MultiBar.Render(out type, "Multi", new[] { "1", "5" }, new[] { "2", "3" }, "Jake", "Rhonda", new[] { "A", "B" }, new[] { "weak", "average", "strong" }, "400", "300", false), type, "image/jpeg", 400, 300);
		}

		[TestMethod]
		public void DecimalCommaCultureTest() {
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE uses a comma as its decimal separator, so values written with a point, such as
			// "4.5", must still render. The finally block restores the thread's culture for the
			// tests that follow.
			Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
			try {
				string type;
				AssertImage(BarGraph.Render(out type, "Bars", BarGraph.BarGraphStyle.Logarithmic, false, false, 0, 300, 200, "4.5g3.5r1.5"), type, "image/jpeg", 300, 200);
				AssertImage(BullsEyeGraph.Render(out type, "Bulls eye", false, 240, 260, "2.5-4.5"), type, "image/png", 240, 260);
			} finally {
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[TestMethod]
		public void SizeAboveMaximumTest() {
			string type;
			// MultiBar takes its size as a string, so the too-large width is passed as text as
			// well.
			string big = (GraphWindow.MaxSize + 1).ToString();
			AssertRefused(() => BarGraph.Render(out type, "Bars", BarGraph.BarGraphStyle.Logarithmic, false, false, 0, GraphWindow.MaxSize + 1, 200, "1"));
			AssertRefused(() => BullsEyeGraph.Render(out type, "Bulls eye", false, 240, GraphWindow.MaxSize + 1, "1-3"));
			AssertRefused(() => MultiBar.Render(out type, "Multi", new[] { "1" }, null, "Jake", null, new[] { "A" }, new string[0], big, "300", false));
		}

		/// <summary>
		/// Only ArgumentOutOfRangeException passes. The exception thrown by Assert.Fail is not
		/// caught, so a graph that gets drawn, or any other exception, fails the test.
		/// </summary>
		private static void AssertRefused(Action render) {
			try {
				render();
				Assert.Fail("A graph above the maximum size was drawn.");
			} catch (ArgumentOutOfRangeException) {
			}
		}

		[TestMethod]
		public void MultiBarBackgroundPosTest() {
			IList<float> positions = MultiBar.BackgroundPos;
			Assert.AreEqual(MultiBar.BackgroundColors.Count, positions.Count);
			Assert.AreEqual(0f, positions[0]);
			Assert.AreEqual(1f, positions[positions.Count - 1]);
		}

		[TestMethod, ExpectedException(typeof(ArgumentOutOfRangeException))]
		public void BarGraphScaleAboveMaximumTest() {
			string type;
			// With the proportional style, the scale 5.5 lies above the 5 given as its maximum and
			// must be refused.
			BarGraph.Render(out type, "Bars", BarGraph.BarGraphStyle.Proportional, false, false, 5, 0, 0, "5.5");
		}

		[TestMethod]
		public void HandlerInvokesWebDirectMethodTest() {
			string type;
			// After the "?", the query names the assembly, type and method. The other pairs bind
			// to parameters by name: the repeated scales give two values, and "+" decodes to a
			// space in the title.
			AssertImage(WebDirectHandler.Invoke("?NAssess/NAssess.Engines.Reporting.Graphs.BarGraph/Render&title=Two+bars&style=Proportional&monochrome=true&maxY=6.5&width=120&height=90&scales=1&scales=6.5", out type), type, "image/jpeg", 120, 90);
		}

		[TestMethod]
		public void HandlerRefusesOtherMethodTest() {
			string type;
			try {
				// BarColors is on the same type but has no [WebDirect], so the handler must answer
				// 403 Forbidden instead of running it.
				WebDirectHandler.Invoke("?NAssess/NAssess.Engines.Reporting.Graphs.BarGraph/BarColors&monochromeMode=true", out type);
				Assert.Fail("A method without [WebDirect] was served.");
			} catch (HttpException ex) {
				Assert.AreEqual(403, ex.GetHttpCode());
			}
		}
	}
}
