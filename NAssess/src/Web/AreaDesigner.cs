namespace NAssess.Web
{
  using System.Web.UI.Design;

  /// <summary>
  /// Summary description for AreaDesigner.
  /// </summary>
  public class AreaDesigner : ControlDesigner
  {
    public AreaDesigner()
    {
    }

		public override string GetDesignTimeHtml()
		{
			// Shows a generic placeholder at design time instead of rendering the control.
			return CreatePlaceHolderDesignTimeHtml();
		}
 }
}
