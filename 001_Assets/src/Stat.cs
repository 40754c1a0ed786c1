/*
 * One profile statistic row: init clones an icon into the icon container and keeps the localized
 * text as a format string. update fills it by injecting values[0] as "count", and a single
 * non-zero integer is formatted with GUIUtils.formatNumber.
 */
using UnityEngine;
using UnityEngine.UI;

using StringInject;

using Core;

namespace GameGUI.Windows.Profile
{
    public class Stat : MonoBehaviour
    {
        [SerializeField] Transform _statIconContainer;
        [SerializeField] Text _statText;

        protected string _formatString;


        public virtual void init(string type, Image statImage)
        {
            var image = GUIUtils.dupe(statImage);
            image.transform.SetParent(_statIconContainer);
            image.transform.localPosition = Vector3.zero;

            _formatString = GetComponent<GUILocalized>().translate(_statText, type).text;
        }

        /// <summary>
        /// A single value that fails to parse, or parses to 0, is passed raw to string.Format.
        /// </summary>
        public virtual void update(params object[] values)
        {
            string str = _formatString.InjectSingleValue("count", values[0]);

			if (values.Length == 1)
			{
				int value = 0;
				int.TryParse(values[0].ToString(), out value);
				if (value != 0)
				{
					_statText.text = string.Format(str, GUIUtils.formatNumber(value));
					return;
				}
			}
			
            _statText.text = string.Format(str, values);
        }
    }
}
