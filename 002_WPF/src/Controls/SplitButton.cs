using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WPF.Controls
{
	/// <summary>
	/// A button with a drop-down menu: a click raises Click and opens its ContextMenu, when it has
	/// one, below the button.
	/// </summary>
	public class SplitButton : Button
	{
		protected override void OnClick()
		{
			if (ContextMenu != null)
			{
				ContextMenu.PlacementTarget = this;
				ContextMenu.Placement = PlacementMode.Bottom;
				ContextMenu.IsOpen = true;
			}
			base.OnClick();
		}
	}
}
