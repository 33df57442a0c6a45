/*
 * Declares a renderer that takes an FO input stream through Render and exposes a settable
 * PdfStream.
 */
using System.IO;

namespace NAssess.Engines
{
	public interface IFOtoPdfEngine
	{
		Stream PdfStream { get; set; }
		void Render(Stream foStream);
	}
}
