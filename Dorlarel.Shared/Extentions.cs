/*
 * Reports which tracked properties differ between two objects, as display-ready text.
 * DetailedCompare walks the public properties of the first object's runtime type and keeps those
 * marked TrackChanges. It renders both values as strings, using enum Descriptions through
 * GetEnumDescription and the attribute's Format for bytes and uints, and returns one Variance per
 * property whose texts differ.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Dorlarel.Shared
{
	/// <summary>
	/// Marks a property for DetailedCompare; Format is a numeric format string that is applied only
	/// to byte and uint values.
	/// </summary>
	public class TrackChanges : Attribute
	{
		private string format = "";
		public virtual string Format
		{
			get { return format; }
			set { format = value; }
		}
	}


	public static class Extentions
	{
		public static List<Variance> DetailedCompare<T>(this T originalObject, T newObject)
		{
			var result = new List<Variance>();
			
			// newObject is read with the PropertyInfo taken from originalObject's type, so it must
			// have the same property. When a read throws, the empty catch drops that property and
			// the comparison goes on.
			foreach (var property in originalObject.GetType().GetProperties())
			{

				try
				{
					if (originalObject.GetType().GetProperty(property.Name).IsDefined(typeof(TrackChanges)))
					{
						var attributes = (TrackChanges[])property.GetCustomAttributes(typeof(TrackChanges), false);
						var format = attributes.Count() > 0 ? attributes[0].Format : "";
						// The label is the property's Description attribute text when one is
						// present, and otherwise the property name.
						var description = property.IsDefined(typeof(DescriptionAttribute)) ? (property.GetCustomAttribute(typeof(DescriptionAttribute)) as DescriptionAttribute).Description : property.Name;

						string oldValue, newValue;

						if (property.PropertyType.IsEnum)
						{
							oldValue = GetEnumDescription((Enum)property.GetValue(originalObject));
							newValue = GetEnumDescription((Enum)property.GetValue(newObject));
						}
						else
						{
							var valueOriginal = property.GetValue(originalObject);
							var valueNew = property.GetValue(newObject);
							// With Format "X2", byte 10 renders as "0A". Every other non-enum type
							// uses plain ToString() and ignores Format; null renders as "".
							if (valueOriginal is byte)
							{
								oldValue = ((byte)valueOriginal).ToString(format);
							}
							else if (valueOriginal is uint)
							{
								oldValue = ((uint)valueOriginal).ToString(format);
							}
							else
							{
								oldValue = valueOriginal?.ToString() ?? "";
							}

							if (valueNew is byte)
							{
								newValue = ((byte)valueNew).ToString(format);
							}
							else if (valueNew is uint)
							{
								newValue = ((uint)valueNew).ToString(format);
							}
							else
							{
								newValue = valueNew?.ToString() ?? "";
							}
						}

						var variance = new Variance() { Name = property.Name, Description = description, OldValue = oldValue, NewValue = newValue };

						if (variance.OldValue == null || variance.NewValue == null)
						{
							continue;
						}
						// Values are compared as rendered text, so two values that format alike,
						// such as enum members sharing one Description, are not reported.
						if (!variance.OldValue.Equals(variance.NewValue))
						{
							result.Add(variance);
						}
					}
				}
				catch
				{

				}
			}

			return result;
		}

		/// <summary>
		/// Returns the first Description of the value's enum field, or the member name when it has
		/// none. A value with no matching field, such as an undefined number, gives "Unknown
		/// description".
		/// </summary>
		public static string GetEnumDescription(Enum value)
		{
			var fi = value.GetType().GetField(value.ToString());

			if (null != fi)
			{
				var attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
				if (attributes != null && attributes.Any())
				{
					return attributes.First().Description;
				}

				return value.ToString();
			}
			else
				return "Unknown description";
		}
	}

	public class Variance
	{
		public string Description { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// DetailedCompare always stores strings here.
		/// </summary>
		public object OldValue { get; set; }
		public object NewValue { get; set; }
	}
}
