/*
 * Type converter that shows enum values as their Description attribute text, attached to
 * ApplicationProfile and ArticleState through TypeConverterAttribute. Only conversion to string
 * changes; every other conversion falls through to EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Dorlarel.Shared
{
	public class EnumDescriptionTypeConverter : EnumConverter
	{
		public EnumDescriptionTypeConverter(Type type)
			: base(type)
		{
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				if (value != null)
				{
					// The value's name picks the field. A number with no defined member, such as
					// (ApplicationProfile)7 whose name is "7", finds no field and yields an empty
					// string.
					FieldInfo fi = value.GetType().GetField(value.ToString());
					if (fi != null)
					{
						var attributes = ((DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false));
						
						// A member with no Description, or an empty one, shows its plain name.
						if (attributes.Length == 0 || String.IsNullOrEmpty(attributes[0].Description))
						{
							return value.ToString();
						}
						else
						{
							return attributes[0].Description;
						}
					}
				}

				return string.Empty;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
