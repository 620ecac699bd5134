/*
 * Holds the two display strings the template view compares against when filtering and sorting.
 */
namespace WPF.Cmd.WorkspaceTemplate
{
    internal class Constants
    {
        public static readonly string viewAllOption = "View All";
        public static readonly string blankWorkSheet = "Blank Worksheet";
    }
}
