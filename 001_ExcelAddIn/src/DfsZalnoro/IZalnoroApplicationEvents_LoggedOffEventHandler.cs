namespace DfsZalnoro {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Handler for the terminal's logoff event.
    /// </summary>
    public delegate void IZalnoroApplicationEvents_LoggedOffEventHandler();
}
