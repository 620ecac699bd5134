/*
 * Holds one ribbon button's cached state, read back by the ribbon callbacks; a new button starts
 * enabled, visible and with an empty supertip.
 */
namespace ExcelAddIn
{
    class ZalnoroRibbonButton
    {
        internal ZalnoroRibbonButton(string id)
        {
            Id = id;
        }

        public bool       Enabled { get; set; } = true;
        public string     Id { get; private set; }
        public string     MacroName { get; set; }
        public string     SuperTip { get; set; } = "";
        public bool       Visible { get; set; } = true;
    }
}
