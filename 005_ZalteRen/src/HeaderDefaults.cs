namespace ZalteRen
{
  /// <summary>
  /// HeaderDefaults - provides default values for certain 
  /// </summary>
  public class HeaderDefaults
  {
    /// <summary>
    /// Default for the TimeOut header when the client does not set it.
    /// </summary>
    public const int c_nTimeout = 25;
    
    public const bool c_bWaitForResponse = true;

    public const int c_nUpdateRowsMaximum = 10000;
    
    public const int c_nUpdateRowsMaximumHardLimit = 10000;   
  }
}
