namespace WPF.Controls
{
    /// <summary>
    /// Called with the item that a searchable combo's view model selects from code.
    /// </summary>
    public delegate void OnSelectItemHandler(object selectedItem);

    /// <summary>
    /// A searchable combo's view model that can select an item from code; the combo then shows it.
    /// </summary>
    public interface ISelectSearchableCombo
    {
        event OnSelectItemHandler SelectItem;
    }
}
