/*
 * Keeps a screen-space label pinned over a scene object and tracks whether that object is within
 * the visible area. LateUpdate reads the main camera each frame and skips all work when neither
 * the anchor's viewport position nor the field of view has changed. Otherwise it calls changeZoom
 * on a FOV change, then place and visibleElements; subclasses customise these hooks.
 * visibleElements also stores the position and FOV that the skip test compares against, so
 * overrides must keep calling the base or the label is re-placed every frame.
 */
using System;
using Game.MapObjects.Data;
using GameGUI.Notification;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.MapObjects.Labels
{
    // Надпись объекта карты: каждый кадр встаёт на экране над своим объектом сцены;
    // элементы видны, пока объект в пределах экрана (с запасом visibleOffset); нажатие - onClick
    public class Label : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] protected Image _icon;
        [SerializeField] private Material _labelMaterial;

        public event Action<Label> onClick;
        public event Action onVisibleChange;

        protected Vector3 _targetViewportPos;
        protected float _lastFOV;

        private SceneObject _sceneObject;
        private Material _labelMaterialInstance;
        /// <summary>
        /// Stays false until the first placement after init, so that first LateUpdate always runs
        /// changeZoom and place, even if position and FOV match the stored values.
        /// </summary>
        private bool _placed;

        public bool isInScreenRange { get; private set; }

        public virtual NotificationType? notificationType => null;

        // запас видимости вокруг экрана: (1, 1) - ровно экран
        protected virtual Vector2 visibleOffset { get { return Vector2.one; } }

        // свой экземпляр материала надписи, чтобы цвета одной надписи не меняли другие
        protected Material labelMaterialInstance
        {
            get
            {
                // The copy is made from _labelMaterial on the first read; later reads return the
                // same copy.
                if (_labelMaterialInstance == null)
                    _labelMaterialInstance = new Material(_labelMaterial);
                return _labelMaterialInstance;
            }
        }

        public void init(SceneObject sceneObject)
        {
            _sceneObject = sceneObject;
            // Clearing the flag lets a reused label re-place itself and reapply the zoom on the
            // next frame.
            _placed = false;
        }

        public virtual void update(MapObject dataObj)
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void LateUpdate()
        {
            if (_sceneObject == null)
                return;

            var camera = Camera.main;
            if (camera == null)
                return;

            var viewportPos = camera.WorldToViewportPoint(_sceneObject.labelAnchorPosition);
            var fov = camera.fieldOfView;

            // The comparison is exact, so any movement of the anchor or the camera re-places the
            // label.
            if (_placed && viewportPos == _targetViewportPos && fov == _lastFOV)
                return;

            if (!_placed || fov != _lastFOV)
                changeZoom(fov);
            _placed = true;

            place(viewportPos);

            // Fires only when the visibility flipped, not on every re-placement.
            if (visibleElements(viewportPos, fov) && onVisibleChange != null)
                onVisibleChange();
        }

        // положение надписи на экране по положению объекта во вьюпорте
        protected virtual void place(Vector3 viewportPos)
        {
            // Scales the 0..1 viewport position to pixels; e.g. (0.25, 0.5) on a 1920x1080 screen
            // gives (480, 540).
            transform.position = new Vector3(viewportPos.x * Screen.width, viewportPos.y * Screen.height, 0f);
        }

        protected virtual void changeZoom(float fov)
        {
        }

        // обновляет видимость; true - если она изменилась
        protected virtual bool visibleElements(Vector3 targetViewportPos, float fieldOfView)
        {
            _targetViewportPos = targetViewportPos;
            _lastFOV = fieldOfView;

            var offset = visibleOffset;
            // z > 0 means the point is in front of the camera. With the default offset (1, 1), x
            // and y must lie in 0..1; an offset of (1.2, 1.2) widens that range to -0.2..1.2.
            bool inRange = targetViewportPos.z > 0f
                && targetViewportPos.x >= 1f - offset.x && targetViewportPos.x <= offset.x
                && targetViewportPos.y >= 1f - offset.y && targetViewportPos.y <= offset.y;

            bool changed = inRange != isInScreenRange;
            isInScreenRange = inRange;
            return changed;
        }

        protected static void visible(Component element, bool value, ref bool changed)
        {
            // Null elements are skipped, and changed is set only when the active state really
            // flips. Several calls can therefore share one flag that ends true if any element
            // changed.
            if (element == null || element.gameObject.activeSelf == value)
                return;

            element.gameObject.SetActive(value);
            changed = true;
        }

        protected static void colorizeShield(Image image, Color color)
        {
            image.material.SetColor(ShaderCachedProperties._ShieldColor, color);
        }

        protected static void colorizeLabel(Image image, Color color)
        {
            image.material.SetColor(ShaderCachedProperties._StrokeColor, color);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null)
                onClick(this);
        }
    }
}
