namespace Dalrania.MediaCenter.UI
{	public class UnframedOverlayContext : OverlayContext
	{	public UnframedOverlayContext(string uiName)
			: base(uiName)
		{	HideOnBack = true;
		}
	}
}
