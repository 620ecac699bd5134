namespace DfsZalnoro {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Handler for the terminal's logoff event; keep the GUID and name as they are.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("304E17B0-0C86-11D2-A84C-0000F81A19E9", "DfsZalnoro.IZalnoroApplicationEvents_LoggedOffEventHandler")]
    public delegate void IZalnoroApplicationEvents_LoggedOffEventHandler();
}
