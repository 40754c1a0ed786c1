/*
 * Shows a single news article with a localized title, an optional bundled image sized to its
 * native height, and body text resolved by getLocalization.
 */
using Data;
using Platform;
using UnityEngine.UI;

namespace GameGUI.Windows.NewsFeed
{
    public class NewsArticleWindow : GUIDialog, INewsArticleView
    {
        [UnityEngine.SerializeField] private Text _title;
        [UnityEngine.SerializeField] private Image _image;
        [UnityEngine.SerializeField] private Text _articleText;

        private readonly LazyInjection<IResourceManager> _resourceManager =
            new LazyInjection<IResourceManager>();
        private readonly LazyInjection<ILocalization> _localization =
            new LazyInjection<ILocalization>();

        public void init(NewsFeedInfoWrapper item)
        {
            _title.text = localization.localized(item.settings.title_l10n);
            UnityEngine.Sprite sprite = null;
            if (!string.IsNullOrEmpty(item.info.img_id))
            {
                sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "NewsFeed",
                    item.info.img_id);
            }

            if (sprite != null)
            {
                _image.sprite = sprite;
                // The layout element is given the sprite's pixel height so the article layout
                // reserves room for the full image.
                _image.GetComponent<LayoutElement>().preferredHeight = sprite.rect.height;
                GUIUtils.setSize(_image.RectTransform(), sprite.rect.size);
                _image.gameObject.SetActive(true);
            }
            else
            {
                _image.gameObject.SetActive(false);
            }

            _articleText.text = getLocalization(item.info.message);
        }

        /// <summary>
        /// A string with no space and no '[' is tried as a plain key first. If that yields nothing,
        /// or the string contains a space or '[', the injected localization tries to extract a
        /// localized string from the message, and the raw text is returned when that fails. Null or
        /// empty input is returned as is.
        /// </summary>
        private string getLocalization(string locString)
        {
            if (string.IsNullOrEmpty(locString))
                return locString;
            if(!locString.Contains(" ") && !locString.Contains("["))
            {
                var localizedString = localization.localized(locString);
                if (!string.IsNullOrEmpty(localizedString))
                    return localizedString;
            }
            string result;
            return _localization.instance.extractLocalizedStringFromMsg(locString, out result) ? result : locString;
        }
    }
}
