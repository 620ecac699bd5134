namespace DfsZalnoro {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The runtime matches this delegate to the terminal's own type by this GUID and name.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("304E17B0-0C86-11D2-A84C-0000F81A19E9", "DfsZalnoro.IZalnoroApplicationEvents_LoggedInEventHandler")]
    public delegate void IZalnoroApplicationEvents_LoggedInEventHandler();
}
