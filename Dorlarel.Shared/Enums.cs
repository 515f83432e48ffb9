/*
 * Two enums whose TypeConverter makes string conversion show the Description text, for example "1
 * - Dynamic (Fast mode) (DIS Default)" for ProfileDIS. ApplicationProfile is stored in a byte, and
 * ArticleState values step by ten from All = 0 to Obsolete = 50.
 */
using NLog;
using System;
using System.ComponentModel;

namespace Dorlarel.Shared
{
	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum ApplicationProfile : byte
	{
		[Description("0 - Static")]
		Static = 0,

		[Description("1 - Dynamic (Fast mode) (DIS Default)")]
		ProfileDIS = 1,

		[Description("2 - Dynamic (Slow mode)")]
		DynamicSlow = 2,

		[Description("3 - Dynamic (Platform leveling)")]

		DynamicPlatform = 3
	}



	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum ArticleState : int
	{
		[Description("All")]
		All = 0,

		[Description("Beta")]
		Beta = 10,

		[Description("Proto")]
		Proto = 20,

		[Description("Draft")]
		Draft = 30,

		[Description("Active")]
		Active = 40,

		[Description("Obsolete")]
		Obsolete = 50
	}
}
