/*
 * Plain data record for one entry shown and filtered in the sites window.
 */
namespace GameGUI.Windows.Sites
{
	public class SiteWrapper
	{
		public bool isActive;
		public string id;
		public string inheritedBuildingId;
		public object data;
		public string title;
		public string description;
		public bool userIsOwner;
	}
}
