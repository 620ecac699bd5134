namespace WPF.Price.Depth
{
    /// <summary>
    /// The grid, left or right, that a market maker row is shown in.
    /// </summary>
    public enum Group
    {
        Left,
        Right
    }
}
