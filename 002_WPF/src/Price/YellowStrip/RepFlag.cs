using System;

namespace WPF.Price.YellowStrip
{
    /// <summary>
    /// The bits of a quote's report flag (YellowStripData.RepFlag).
    /// </summary>
    [Flags]
    public enum RepFlag : long
    {
        None = 0,
        ASKISBETTERTHANBID = 1
    }
}
