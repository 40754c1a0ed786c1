/*
 * A Stat variant that writes only the first value into its own text field: formatted when it
 * parses as a non-zero integer, shown raw otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

using StringInject;

using Core;

namespace GameGUI.Windows.Profile
{
    public class StatWithSeparateValue : Stat
    {
        [SerializeField] Text _valueText;

        public override void update(params object[] values)
        {
			if (values.Length == 1)
			{
				int value = 0;
				int.TryParse(values[0].ToString(), out value);
				if (value != 0)
				{
					_valueText.text = GUIUtils.formatNumber(value);
					return;
				}
			}
			
            _valueText.text = values[0].ToString();
        }
    }

}
