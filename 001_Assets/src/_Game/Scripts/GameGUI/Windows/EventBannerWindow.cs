/*
 * A banner dialog that, on Start, loads the sprite at "Events/<currentEventId>/banner" through a
 * lazily injected resource manager, so currentEventId has to be set before Start runs.
 */
using Platform;
using UnityEngine.UI;

namespace GameGUI
{
    public class EventBannerWindow : GUIDialog
    {
        public string currentEventId;
        public Image bannerImage;

        private LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
        private const string BannerPath = "Events/{0}/banner";

        protected override void Start()
        {
            base.Start();
            bannerImage.sprite = _resourceManager.instance.getResource<UnityEngine.Sprite>(string.Format(BannerPath, currentEventId));
        }


    }
}
