namespace WPF.SecInfo.ConsensusEstimates
{
    /// <summary>
    /// The side on which the latest period's column is shown.
    /// </summary>
    public enum ColumnOrder
    {
        Left,
        Right
    }
}
