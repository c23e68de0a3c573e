// The half of partial class Resource that Xamarin generates from src/Resources (one constant per resource the code names).
// Ids as aapt assigns them: type 0x7f01 anim, 0x7f07 drawable, 0x7f0b layout; entries numbered from 0 in alphabetical order of the names.
#pragma warning disable 1591

namespace ixnolor
{
	public partial class Resource
	{
		public partial class Animation
		{
			// aapt resource value: 0x7F010000
			public const int abc_slide_in_left = 2130771968;

			// aapt resource value: 0x7F010001
			public const int abc_slide_out_right = 2130771969;

			// aapt resource value: 0x7F010002
			public const int anim_back_from_left = 2130771970;

			// aapt resource value: 0x7F010003
			public const int anim_back_to_right = 2130771971;

			// aapt resource value: 0x7F010004
			public const int fadeIn = 2130771972;

			// aapt resource value: 0x7F010005
			public const int fadein = 2130771973;

			// aapt resource value: 0x7F010006
			public const int hold = 2130771974;

			// aapt resource value: 0x7F010007
			public const int in_left = 2130771975;

			// aapt resource value: 0x7F010008
			public const int out_right = 2130771976;

			// aapt resource value: 0x7F010009
			public const int push_out_left = 2130771977;

			// aapt resource value: 0x7F01000A
			public const int push_right_in = 2130771978;

			// aapt resource value: 0x7F01000B
			public const int push_right_out = 2130771979;

			// aapt resource value: 0x7F01000C
			public const int slide_down_left = 2130771980;

			// aapt resource value: 0x7F01000D
			public const int slide_in_left = 2130771981;

			// aapt resource value: 0x7F01000E
			public const int slide_out_right = 2130771982;

			// aapt resource value: 0x7F01000F
			public const int slideout = 2130771983;

			// aapt resource value: 0x7F010010
			public const int slideout_right = 2130771984;

			// aapt resource value: 0x7F010011
			public const int slideoutright = 2130771985;

			// aapt resource value: 0x7F010012
			public const int stationary = 2130771986;
		}

		public partial class Drawable
		{
			// aapt resource value: 0x7F070000
			public const int arrow_left = 2131165184;

			// aapt resource value: 0x7F070001
			public const int back = 2131165185;

			// aapt resource value: 0x7F070002
			public const int back_button = 2131165186;

			// aapt resource value: 0x7F070003
			public const int close = 2131165187;

			// aapt resource value: 0x7F070004
			public const int ic_action_picture = 2131165188;

			// aapt resource value: 0x7F070005
			public const int Icon = 2131165189;

			// aapt resource value: 0x7F070006
			public const int menu = 2131165190;

			// aapt resource value: 0x7F070007
			public const int pin = 2131165191;

			// aapt resource value: 0x7F070008
			public const int RoundIcon = 2131165192;

			// aapt resource value: 0x7F070009
			public const int ytb = 2131165193;
		}

		public partial class Layout
		{
			// aapt resource value: 0x7F0B0000
			public const int datepicker = 2131427328;
		}
	}
}
#pragma warning restore 1591
