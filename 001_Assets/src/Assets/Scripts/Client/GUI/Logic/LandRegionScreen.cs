/*
 * Screen with no shared interface elements, since its uiMode is UIMode.None.
 */
using Platform;

namespace GameGUI
{
	public class LandRegionScreen : GUIScreen {

		public override UIMode uiMode
		{
			get
			{
				return UIMode.None;
			}
		}
	}
}
