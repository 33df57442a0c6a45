/*
 * Base for engines that render to PDF. Subclasses write the PDF into a given stream, and the
 * stream-free overload collects that output in memory and returns it rewound.
 */
namespace NAssess.Engines
{
  using System.IO;


  /// <summary>
  /// Summary description for PdfRenderingEngine.
  /// </summary>
  public abstract class PdfRenderingEngine : RenderingEngine
  {
		#region Base Members

		public override RenderingEngine.Target RenderTarget
		{ get { return Target.Pdf; } }

		#endregion

		#region Members

    public virtual Stream ToPdf( bool monochrome )
    {
			MemoryStream memoryStream = new MemoryStream( 150 * 1024 );
			this.ToPdf( memoryStream, monochrome );
      // Without this rewind the returned stream would sit at its end, and a caller reading it
      // would get no bytes.
      memoryStream.Position = 0;
      return memoryStream;
    }
		

	public abstract void ToPdf( Stream outStream, bool monochrome );

    #endregion  
  }
}
