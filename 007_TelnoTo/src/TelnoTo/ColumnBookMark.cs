/*
 * Value key pairing a row bookmark with a column index. Equality and hashing use both parts, so
 * two instances built from the same pair find the same dictionary entry.
 */
namespace TelnoTo
{
    class ColumnBookMark
    {
        public int Column
        {
            get;
            set;
        }

        public string BookMark
        {
            get;
            set;
        }
        public ColumnBookMark(string bookmark, int col)
        {
            Column = col;
            BookMark = bookmark;
        }
        public override int GetHashCode()
        {
            // XOR of both hashes; BookMark must be non-null here.
            return Column.GetHashCode() ^ BookMark.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is ColumnBookMark)
            {
                var other = (ColumnBookMark)obj;
                return (Column == other.Column) && (BookMark == other.BookMark);
            }
            return false;
        }
    }
}
