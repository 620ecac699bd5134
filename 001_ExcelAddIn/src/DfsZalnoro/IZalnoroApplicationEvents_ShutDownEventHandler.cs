namespace DfsZalnoro {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Shutdown handler; the GUID and name must match the terminal's type library.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("304E17B0-0C86-11D2-A84C-0000F81A19E9", "DfsZalnoro.IZalnoroApplicationEvents_ShutDownEventHandler")]
    public delegate void IZalnoroApplicationEvents_ShutDownEventHandler();
}
