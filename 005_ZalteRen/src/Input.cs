/*
 * Groups three separate writable data sets, for header, bookmark and parameters, behind one
 * COM-visible class. Each set is created once with the object, and its property always returns
 * that same instance. None of them is initialised here, so Init must be called on each one
 * elsewhere before use.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteRen
{
    [Guid("DCA3D145-4816-40A1-83A9-220A3E39155C")]
    [System.ComponentModel.Description("ZalteRen Input class")]
    [ComVisible(true),
    ClassInterface(ClassInterfaceType.None)]
    public class Input : IInput
    {
        WritableDataSet m_header = new WritableDataSet();
        WritableDataSet m_bookmark = new WritableDataSet();
        WritableDataSet m_parameters = new WritableDataSet();

        [ComVisible(true)]
        [System.ComponentModel.Description("Header property")]
        public WritableDataSet Header { get { return m_header; } }

        [ComVisible(true)]
        [System.ComponentModel.Description("Bookmark property")]
        public WritableDataSet Bookmark { get { return m_bookmark; } }

        [ComVisible(true)]
        [System.ComponentModel.Description("Parameters property")]
        public WritableDataSet Parameters { get { return m_parameters; } }
    }
}
