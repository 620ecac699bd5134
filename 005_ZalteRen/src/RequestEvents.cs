/*
 * COM event interface with four notifications: data ready, data update, data error and update
 * error.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace ZalteRen
{
    /// <summary>
    /// Because this is a dispatch-only interface, COM clients call each event by its DispId.
    /// </summary>
    [ComVisible(true)]
    [Guid("22F8BCC0-9388-47FC-B521-83036BFC7935")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Description("ZalteRen RequestEvents interface")]
    public interface RequestEvents
    {
        [DispId(1)]
        [Description("DataReady")]
        void DataReady();
        [DispId(2)]
        [Description("DataUpdate")]
        void DataUpdate();
        [DispId(3)]
        [Description("DataError")]
        void DataError();
        [DispId(4)]
        [Description("UpdateError")]
        void UpdateError();
    }
}
