/*
 * Decides whether a security-type-specific section should be shown: either an SDO holds rows for
 * its field, or the user's selected security types fall in a fixed range tied to that field.
 * SecTypes holds one SecType per field and is visible if any of them is. Each SecType pairs its
 * field with a SecTypeSelection, which pulls the current selection through a delegate on every
 * check instead of caching it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using WPF.Cmd.SecuritySearch.SectypeFilter;
using ResearchFieldsEnum = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;

namespace WPF.Cmd.SecuritySearch.SecondaryFilterModel.SecFilterVisibility
{
    class SecTypeSelection
    {
        private SdoField _sdoField;
        Func<object> _getSelectedTypes;

        /// <summary>
        /// True when the value range lies entirely inside [lStart, lEnd]. For example, 500–510
        /// inside 500–599 is true, while 450–510 is false.
        /// </summary>
        private bool IsInRange(long lStart, long lEnd, long lValueStart, long lValueEnd)
        {
            return lValueStart >= lStart && lValueEnd <= lEnd;
        }

        public SecTypeSelection(SdoField sdoField, Func<object> selectionHandler)
        {
            _sdoField = sdoField;
            _getSelectedTypes = selectionHandler;
        }

        public bool IsSelected()
        {
            bool bSelected = false;

            // Without a selection delegate, no type counts as selected.
            if(_getSelectedTypes == null)
            {
                return bSelected;
            }    

            var currentTypes = _getSelectedTypes() as ObservableCollection<SectypeModel>;

            foreach (var type in currentTypes)
            {
                // Each field is tested against its own fixed range or ranges; a field not listed
                // here leaves bSelected false.
                switch ((UInt16)_sdoField)
                {
                    case (UInt16)ResearchFieldsEnum.SECVISIBILITY_OPTIONS_SDONUL_OPTCALLPUT:
                        bSelected = IsInRange(107, 108, type.LowSecType, type.HighSecType);
                        break;
                    case (UInt16)ResearchFieldsEnum.SECVISIBILITY_WARRENT_SDONUL_WARTYPE:
                        bSelected = IsInRange(500, 599, type.LowSecType, type.HighSecType);
                        break;
                    case (UInt16)ResearchFieldsEnum.SECVISIBILITY_DERIVATIVE_EVENTS_SDONUL_OUTSTANDINGEXPIRY:
                        bSelected = IsInRange(600, 699, type.LowSecType, type.HighSecType);
                        break;
                    case (UInt16)ResearchFieldsEnum.SECVISIBILITY_NOTES_SDONUL_WARTYPE:
                        bSelected = IsInRange(400, 499, type.LowSecType, type.HighSecType);
                        break;
                    case (UInt16)ResearchFieldsEnum.SECVISIBILITY_FUTURES_FUTURE_SDONUL_FUTUREADVICE:
                        bSelected = IsInRange(100, 106, type.LowSecType, type.HighSecType);
                        // This field also accepts a type range of exactly 112–112, in addition to
                        // 100–106.
                        bSelected |= IsInRange(112, 112, type.LowSecType, type.HighSecType);
                        break;
                }

                // The loop stops at the first selected type that matches, so one match is enough.
                if (bSelected)
                {
                    break;
                }
            }

            return bSelected;
        }
    }

    class SecType
    {
        private SecTypeSelection _secTypeSel;
        private SdoField _sdoField;

        public SecType(SdoField sdoField, Func<object> selectionHandler)
        {
            _sdoField = sdoField;
            _secTypeSel = new SecTypeSelection(sdoField, selectionHandler);
        }

        public bool CheckVisibility(SDO sdo)
        {
            // When the SDO already has rows for the field, the selection delegate is never called.
            return ((sdo != null && sdo.GetRowCount(_sdoField) > 0) || (_secTypeSel.IsSelected()));
        }
    }

    class SecTypes
    {
        private List<SecType> _secTypes;

        public SecTypes(List<SdoField> secTypes, Func<object> selectionHandler)
        {
            _secTypes = new List<SecType>();

            foreach (var type in secTypes)
            {
                _secTypes.Add(new SecType(type, selectionHandler));
            }
        }

        public bool GetVisibility(SDO sdo)
        {
            // True if any field makes the section visible; an empty field list gives false.
            return _secTypes.Any(c => c.CheckVisibility(sdo));
        }
    }

}
