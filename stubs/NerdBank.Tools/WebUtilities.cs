// Stand-in for NerdBank.Tools (not served by any registry): sends a stream as the whole HTTP response.
using System.IO;
using System.Web;

namespace NerdBank.Tools {
	public static class WebUtilities {
		public static void StreamToBrowser(Stream stream, string contentType, string fileName) {
			HttpResponse response = HttpContext.Current.Response;
			response.Clear();
			response.ContentType = contentType;
			if (fileName != null) response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
			stream.CopyTo(response.OutputStream);
			response.End();
		}
	}
}
