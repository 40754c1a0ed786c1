/*
 * Base for one row of the settings window. init keeps the row's Parameters, renames the GameObject
 * to the name key and fills the name and description labels with text looked up under LocPathBase.
 * Subclasses call it from their own init before they wire up their controls.
 */
using Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows
{
    /// <summary>
    /// Строка окна настроек: название и описание (ключи локализации в dialog/settings).
    /// </summary>
    public abstract class SettingsItem : MonoBehaviour
    {
        public const string LocPathBase = "dialog/settings";

        /// <summary>
        /// Data for a row: name and description are localization keys under LocPathBase, not
        /// display text.
        /// </summary>
        public class Parameters
        {
            public readonly string name;
            public readonly string description;
            public readonly string groupKey;

            public Parameters(string name, string description, string groupKey = null)
            {
                this.name = name;
                this.description = description;
                this.groupKey = groupKey;
            }
        }

        [SerializeField] protected Text _name;
        [SerializeField] protected Text _description;

        protected readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

        public Parameters parameters { get; private set; }

        protected void init(Parameters parameters)
        {
            this.parameters = parameters;
            // This sets the GameObject's name (inherited from Unity's Object), not a field of
            // Parameters.
            name = parameters.name;

            _name.text = localized(parameters.name);
            // A null description hides its label instead of leaving it empty, and only a non-null
            // key is looked up.
            _description.gameObject.SetActive(parameters.description != null);
            if (parameters.description != null)
            {
                _description.text = localized(parameters.description);
            }
        }

        protected string localized(string key)
        {
            return _localization.instance.localizedOrKey(LocPathBase, key);
        }
    }
}
