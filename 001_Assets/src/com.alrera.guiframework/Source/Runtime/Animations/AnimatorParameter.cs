/*
 * Describes one animator parameter by name, type and boxed value. The factories build triggers,
 * floats and bools, and ToString produces the text used in AnimatorController's log messages.
 */
using UnityEngine;

namespace GameGUI.Animations
{
	public class AnimatorParameter
	{
		public string name;
		public object value;
		public AnimatorControllerParameterType type;

		public static AnimatorParameter triggerring(string name)
		{
			// Triggers carry no value.
			return new AnimatorParameter {name = name, type = AnimatorControllerParameterType.Trigger};
		}

		public static AnimatorParameter floating(string name, float value)
		{
			return new AnimatorParameter {name = name, type = AnimatorControllerParameterType.Float, value = value};
		}

		public static AnimatorParameter booling(string name, bool value)
		{
			return new AnimatorParameter {name = name, type = AnimatorControllerParameterType.Bool, value = value};
		}

		/// <summary>
		/// Unboxing needs the exact stored type, so reading floated on a boxed int throws
		/// InvalidCastException.
		/// </summary>
		public bool booled { get { return (bool)value; } }
		public float floated { get { return (float)value; } }
		public int inted { get { return (int)value; } }

		public override string ToString()
		{
			// A type outside the four cases leaves the result empty.
			var result = string.Empty;

			switch (type)
			{
			case AnimatorControllerParameterType.Trigger:
				result = string.Format("'{0}' trigger", name);
				break;
			case AnimatorControllerParameterType.Bool:
				result = string.Format("'{0}' bool of '{1}'", name, value);
				break;
			case AnimatorControllerParameterType.Float:
				// Example: floating("Speed", 5) formats as "'Speed' float of '5'".
				result = string.Format("'{0}' float of '{1}'", name, value);
				break;
			case AnimatorControllerParameterType.Int:
				result = string.Format("'{0}' int of '{1}'", name, value);
				break;
			}

			return result;
		}
	}
}
