/*
 * Numeric identifiers for error columns; the output-column enum reuses each value.
 */
namespace ZalteRen
{
    internal enum MetaDataErrorColumn
    {
        Message = 720,
        Number = 66,
        Context = 3867,
        Service = 2169,
        Server = 940,
        Method = 4889
    }
}
