/*
 * Field type codes from 0 to 12, one per data type, such as string, numeric, binary, date-time and
 * 64-bit.
 */
namespace ZalteRen
{
    internal enum ZalnoroFieldType
    {
        /// <summary>
        /// Zero is CPTYPE_NOTYPE1, so an uninitialised field of this type maps to it.
        /// </summary>
        CPTYPE_NOTYPE1 = 0,
        CPTYPE_STRING = 1,
        CPTYPE_SHORT = 2,
        CPTYPE_FLOAT = 3,
        CPTYPE_DOUBLE = 4,
        CPTYPE_LONG = 5,
        CPTYPE_BINARY = 6,
        CPTYPE_CHAR = 7,
        CPTYPE_ENCSTRING = 8,
        CPTYPE_STRINGW = 9,
        CPTYPE_SDO = 10,
        CPTYPE_DATETIME = 11,
        CPTYPE_LONGLONG = 12
    }

}
