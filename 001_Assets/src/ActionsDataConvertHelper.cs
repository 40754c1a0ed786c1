/*
 * Maps quest action data objects to and from the loosely typed values stored in quest files, using
 * reflection over each action class's public fields. getActionDataFields builds an ordered field
 * list once per runtime type and caches it. parse and serialize both walk that list by position,
 * so the Nth file value pairs with the Nth field. parseField and serializeField apply per-type
 * conversions, such as bool as 1/0 and Position2D as "x;y". A class with exactly one ordered field
 * is stored as a bare value rather than as a one-element list.
 */
using Common;
using Data.GameObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace Game.Quest
{
	public class ActionsDataConvertHelper
	{
		private const string LogTag = "ActionsDataConvertHelper";
		/// <summary>
		/// Per-instance cache keyed by the action's runtime type; a cached list can contain null
		/// gaps where no field claimed an order id, and the same list object is handed back on
		/// every call.
		/// </summary>
		Dictionary<Type, List<FieldInfo>> fieldsCache = new Dictionary<Type, List<FieldInfo>>();
		private ILog _log;


		public ActionsDataConvertHelper()
		{
			_log = TheGame.ioc.getClass<ILog>();
		}

		/// <summary>
		/// Fills actionData's fields from fileData. With exactly one ordered field, fileData is
		/// that field's whole value, even when it is itself a list.
		/// </summary>
		public void parse(object actionData, object fileData, string questFileName)
		{
			bool fromCache;
			var fields = getActionDataFields(actionData, out fromCache);
			if (fields.Count == 1)
			{
				parseField(actionData, fields[0], fileData);
				return;
			}

			var questDataList = new List<object>();
			// A generic list supplies one value per field; any other value is wrapped so it lines
			// up with field 0.
			if (ReflectionUtility.isGenericList(fileData.GetType()))
			{
				questDataList = (List<object>)fileData;
			}
			else
			{
				questDataList.Add(fileData);
			}

			int number;
			int questDataCount = questDataList.Count;
			int classFieldsCount = fields.Count;
			
			// The mismatch is logged only on the first call for a type, before its fields are
			// cached. Parsing still proceeds, and the i < questDataList.Count check leaves surplus
			// fields at their defaults: 3 fields with 2 values sets fields 0 and 1, and 2 fields
			// with 3 values ignores the third value.
			if (questDataCount != classFieldsCount)
			{
				if (!fromCache)
				{
					_log.LogErrorFormat(LogTag, "number of quest data parameters for '{0}' in file '{1}' and action class mismatch! Need reexport!",
						actionData.GetType().Name, questFileName);
				}

				number = classFieldsCount;
			}
			else
			{
				number = questDataCount;
			}

			for (int i = 0; i < number; i++)
			{
				var field = fields[i];
				// Null entries are gaps in the order-id numbering and are skipped.
				if (field != null && i < questDataList.Count)
				{
					parseField(actionData, field, questDataList[i]);
				}
			}
		}

		/// <summary>
		/// Returns one converted value for a one-field class, otherwise a list of converted values
		/// in field order.
		/// </summary>
		public object serialize(object actionData)
		{
			var fields = getActionDataFields(actionData);
			if (fields.Count == 1)
			{
				return serializeField(fields[0].GetValue(actionData));
			}
			var questDataList = new List<object>();

			for (int i = 0; i < fields.Count; i++)
			{
				var field = fields[i];

				// Unlike parse, which skips gaps, a numbering gap here throws.
				if (field == null)
				{
					throw new NullReferenceException(string.Format("action '{0}' has wrong ActionFieldAttribute numeration. Need fix!",
						actionData.GetType().Name));
				}
				// Fields with an unmet dependency are left out entirely rather than written as
				// placeholders, so every later value moves up one position in the output list.
				if (actionData.fieldUsable(fields, field) == false)
				{
					_log.LogFormat(LogTag, "skipping field '{0}' cause ActionFieldDependencyAttribute not met", field.Name);
					continue;
				}
				questDataList.Add(serializeField(field.GetValue(actionData)));
			}
			return questDataList;
		}

		private List<FieldInfo> getActionDataFields(object actionData)
		{
			bool fromCache;
			return getActionDataFields(actionData, out fromCache);
		}

		/// <summary>
		/// fromCache reports whether the list came from the cache; parse uses it to log a count
		/// mismatch only once per type.
		/// </summary>
		private List<FieldInfo> getActionDataFields(object actionData, out bool fromCache)
		{
			Type type = actionData.GetType();
			fromCache = false;
			if (fieldsCache.ContainsKey(type))
			{
				fromCache = true;
				return fieldsCache[type];
			}
			var fields = type.GetFields();
			var sortedFields = new List<FieldInfo>();

			for (int i = 0; i < fields.Length; i++)
			{
				FieldInfo field = fields[i];

				// A field without ActionFieldAttribute takes the next position at the end of the
				// list as built so far, and an attributed field goes to its fieldOrderId. Fields
				// are visited in GetFields order.
				int index = sortedFields.Count;
				if (field.containsAttribute<ActionFieldAttribute>())
				{
					var attr = (field.GetCustomAttributes(typeof(ActionFieldAttribute), false)[0] as ActionFieldAttribute);
					index = attr.fieldOrderId;
				}

				insertAtIndexReplace(field, index, sortedFields);
			}

			// A remaining null means some position up to the highest one used was never claimed.
			// The gap is logged, but the list is still cached.
			if (sortedFields.has(f => f == null))
			{
				_log.LogErrorFormat(LogTag, "action '{0}' has wrong ActionFieldAttribute numeration. Need fix and reexport!", type.Name);
			}

			fieldsCache.Add(type, sortedFields);

			return sortedFields;
		}

		/// <summary>
		/// Pads the list with nulls until targetIndex exists, then stores target there. With Count
		/// 1 and targetIndex 3, numberToPreAdd is 2, so three nulls are added (Count 4) and slot 3
		/// is set; a targetIndex below Count adds nothing. An occupied slot is logged as a
		/// duplicate and overwritten, so the later field wins.
		/// </summary>
		private void insertAtIndexReplace(FieldInfo target, int targetIndex, List<FieldInfo> fields)
		{
			int numberToPreAdd = targetIndex - fields.Count;
			for (int i = 0; i <= numberToPreAdd; i++)
			{
				fields.Add(null);
			}

			var current = fields[targetIndex];

			if (current != null)
			{
				_log.LogErrorFormat(LogTag, "action field '{0}' and '{1}' have identical fieldOrderId! Need fix!", current.Name, target.Name);
			}

			fields[targetIndex] = target;
		}

		/// <summary>
		/// The first matching branch converts the raw value; any unmatched type is assigned
		/// unchanged.
		/// </summary>
		private void parseField(object currentData, FieldInfo field, object setData)
		{
			if (field.FieldType == typeof(bool)) //for bool fields (from number)
			{
				field.SetValue(currentData, parseAsBool(setData));
			}
			else if (field.FieldType.BaseType == typeof(Enum)) //for enums backward conversions (from string)
			{
				field.SetValue(currentData, parseAsEnum(setData, field.FieldType));
			}
			else if (field.FieldType == typeof(float)) //float parse
			{
				field.SetValue(currentData, parseFloat(setData));
			}
			else if (field.FieldType == typeof(int))
			{
				field.SetValue(currentData, Convert.ToInt32(setData));
			}
			else if (field.FieldType == typeof(List<GraphEditor.Loot>))
			{
				// Loot lists are not read from the file: the field always receives a new empty
				// list, whatever setData holds.
				field.SetValue(currentData, new List<GraphEditor.Loot>());
			}
			else if (field.FieldType == typeof(List<string>))
			{
				field.SetValue(currentData, (setData as List<object>).ConvertAll(obj => obj as string));
			}
			else if (field.FieldType.isGenericList())
			{
				// Other generic lists are converted element by element to the list's element type
				// through the asList extension.
				field.SetValue(currentData, (setData as List<object>).asList(field.FieldType.listUnderlyingType()));
			}
			else if (field.FieldType == typeof(Data.Position2D))
			{
				field.SetValue(currentData, parsePosition2D(setData));
			}
			else
			{
				field.SetValue(currentData, setData);
			}
		}

		private bool parseAsBool(object data)
		{
			// Only the number 1 becomes true; 0, 2 and -1 all become false.
			return Convert.ToInt32(data) == 1 ? true : false;
		}

		private object parseAsEnum(object data, Type enumType)
		{
			return Enum.Parse(enumType, data.ToString());
		}

		private float parseFloat(object data)
		{
			return Convert.ToSingle(data);
		}

		/// <summary>
		/// Reads "x;y", so "1.5;-2" gives x 1.5 and y -2. With fewer than two parts, the fresh
		/// Position2D is returned as constructed. A part that fails to parse sets its coordinate to
		/// 0, which is what float.TryParse does on failure.
		/// </summary>
		private Data.Position2D parsePosition2D(object data)
		{
			var result = new Data.Position2D();
			var list = (data as string).Split(';');
			if (list.Length >= 2)
			{
				float.TryParse(list[0], out result.x);
				float.TryParse(list[1], out result.y);
			}
			return result;
		}

		/// <summary>
		/// Inverse of parseField for bools, loot lists and positions; every other value, enums
		/// included, is returned as is.
		/// </summary>
		private object serializeField(object data)
		{
			if (data is bool)
			{
				return serializeAsBool((bool)data);
			}
			if (data is List<GraphEditor.Loot>)
			{
				return serializeAsLoot(data);
			}
			if (data is Data.Position2D)
			{
				return serializeAsPosition2D(data as Data.Position2D);
			}
			return data;
		}

		private object serializeAsBool(bool data)
		{
			return data ? 1 : 0;
		}

		/// <summary>
		/// Each loot becomes a list of item name, inventory name (only when non-empty), count and
		/// chance (only when below 1). Item "a" with no inventory, count 3 and chance 1 gives ["a",
		/// 3]; with chance 0.5 it gives ["a", 3, 0.5].
		/// </summary>
		private object serializeAsLoot(object data)
		{
			var lootList = data as List<GraphEditor.Loot>;
			var result = new List<List<object>>();
			foreach (GraphEditor.Loot loot in lootList)
			{
				var target = new List<object>();
				target.Add(loot.itemName);
				if (!string.IsNullOrEmpty(loot.inventoryName))
				{
					target.Add(loot.inventoryName);
				}
				target.Add(loot.count);
				if (loot.chance < 1.0f)
				{
					target.Add(loot.chance);
				}
				result.Add(target);
			}
			return result;
		}

		private object serializeAsPosition2D(Data.Position2D data)
		{
			return string.Format("{0};{1}", data.x, data.y);
		}
	}

	public static class NodeActionExtensions
	{
		/// <summary>
		/// True only when every ActionFieldDependencyAttribute on field matches: the named field's
		/// current value must equal allowedValue under object.Equals, so a boxed int 1 does not
		/// match a boxed long 1. A field with no such attribute is always usable.
		/// </summary>
		public static bool fieldUsable(this object action, IEnumerable<FieldInfo> fields, FieldInfo field)
		{
			object[] attributes = field.GetCustomAttributes(typeof(ActionFieldDependencyAttribute), true);

			for (int i = 0; i < attributes.Length; i++)
			{
				ActionFieldDependencyAttribute attr = (ActionFieldDependencyAttribute)attributes[i];

				object targetValue = valueByName(action, fields, attr.fieldName);
				if (!Equals(targetValue, attr.allowedValue))
					return false;
			}
			return true;
		}
		/// <summary>
		/// Returns the value of the first field with this name, or null when none matches.
		/// </summary>
		public static object valueByName(this object action, IEnumerable<FieldInfo> fields, string name)
		{

			foreach (var field in fields)
			{
				if (field.Name == name)
					return field.GetValue(action);
			}
			return null;
		}
	}
}
