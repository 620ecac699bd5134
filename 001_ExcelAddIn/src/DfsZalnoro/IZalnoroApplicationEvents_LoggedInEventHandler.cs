namespace DfsZalnoro {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The terminal's LoggedIn event handler, declared once in its type library.
    /// </summary>
    public delegate void IZalnoroApplicationEvents_LoggedInEventHandler();
}
