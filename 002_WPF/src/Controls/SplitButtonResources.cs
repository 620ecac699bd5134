/*
 * Supplies the component resource key used to look up a split button style. Each access creates a
 * new key with the same type and id.
 */
using System.Windows;

namespace WPF.Controls
{
	public class SplitButtonResources
	{

		public static ComponentResourceKey VistaSplitButtonStyleKey
		{
			get { return new ComponentResourceKey(typeof(SplitButtonResources), "vistaSplitButtonStyle"); }
		}

	}
}
