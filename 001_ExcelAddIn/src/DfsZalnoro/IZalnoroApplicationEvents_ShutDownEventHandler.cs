namespace DfsZalnoro {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Shutdown handler of the terminal's type library.
    /// </summary>
    public delegate void IZalnoroApplicationEvents_ShutDownEventHandler();
}
