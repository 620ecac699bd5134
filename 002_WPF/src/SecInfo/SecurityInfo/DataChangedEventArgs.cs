/*
 * Carries the field that changed and an integer row value for a data-change notification, such as
 * the sale value change MarketFragmentationLogic watches on its slice store.
 */
using System;

using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    public class DataChangedEventArgs : EventArgs
    {
        public DataChangedEventArgs(SdoField f, int r)
        {
            Field = f;
            Row = r;
        }

        public SdoField Field
        {
            get;
            set;
        }

        public int Row
        {
            get;
            set;
        }
    }
}
