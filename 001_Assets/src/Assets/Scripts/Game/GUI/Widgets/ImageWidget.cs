/*
 * Base for views that show one sprite, loaded from a bundle folder the subclass names. The Image
 * is resolved once and cached: the assigned imageObject if there is one, otherwise a child found
 * recursively by imageGOName.
 */
using Platform;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    public abstract class ImageWidget : GUIView
    {
        public Image imageObject;

        protected ImageWidget()
        {
        }

        protected abstract string spritesFolder { get; }
        protected abstract string imageGOName { get; }

        public virtual string imageName
        {
            get { return image.sprite == null ? null : image.sprite.name; }
            // Names that yield no sprite are ignored, and the current sprite stays.
            set
            {
                var sprite = getSprite(value);
                if (sprite != null)
                    image.sprite = sprite;
            }
        }

        public bool isAvailable
        {
            // Reads true only for exact white, so any tint other than white reads as unavailable.
            get { return image.color == Color.white; }
            set { image.color = value ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.5f); }
        }

        private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
        private Image _image;

        protected virtual Image image
        {
            get
            {
                if (_image == null)
                {
                    if (imageObject != null)
                        _image = imageObject;
                    else
                        _image = SceneUtils.findChildRecursive<Image>(gameObject, imageGOName);
                }
                return _image;
            }
        }

        protected Sprite getSprite(string spriteName)
        {
            return GUIUtils.getBundledSprite(_resourceManager.instance, spritesFolder, spriteName);
        }
    }
}
