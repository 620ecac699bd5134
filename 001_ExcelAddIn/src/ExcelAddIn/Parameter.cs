/*
 * Groups two strings, a setting and its value, into one value-type pair.
 */
namespace ExcelAddIn
{
    struct Parameter
    {
        public string setting;
        public string value;
    }
}
