/*
 * Maps a bit test to visibility: Visible when the bitwise AND of the two ints is positive (6 & 4 =
 * 4 gives Visible), Collapsed otherwise (6 & 1 = 0).
 */
using System.Windows;

namespace WPF.Common
{
	public class MovementConverter
	{
		public static Visibility VisibilityFromProperty(int parameter1, int parameter2)
		{
			if ((parameter1 & parameter2) > 0)
				return Visibility.Visible;
			return Visibility.Collapsed;
		}
	}
}
