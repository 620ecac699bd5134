/*
 * Eight enums, one for each integral backing type from sbyte to UInt64. Each has only two members,
 * pinned to that type's minimum and maximum, which gives enum values at the very edges of every
 * backing width.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace ZALNORO.Client.Core.Cmd.Managed
{
    enum MockSByteEnum : sbyte
    {
        /// <summary>
        /// For sbyte these are -128 and 127, so Min is the one negative member among the 8-bit
        /// cases.
        /// </summary>
        Min = sbyte.MinValue,
        Max = sbyte.MaxValue,
    }

    enum MockByteEnum : byte
    {
        Min = byte.MinValue,
        Max = byte.MaxValue,
    }

    enum MockInt16Enum : Int16
    {
        Min = Int16.MinValue,
        Max = Int16.MaxValue,
    }

    enum MockUInt16Enum : UInt16
    {
        Min = UInt16.MinValue,
        Max = UInt16.MaxValue,
    }

    enum MockInt32Enum : Int32
    {
        Min = Int32.MinValue,
        Max = Int32.MaxValue,
    }

    enum MockUInt32Enum : UInt32
    {
        Min = UInt32.MinValue,
        Max = UInt32.MaxValue,
    }

    enum MockInt64Enum : Int64
    {
        Min = Int64.MinValue,
        Max = Int64.MaxValue,
    }

    enum MockUInt64Enum : UInt64
    {
        /// <summary>
        /// For UInt64, Min is 0 and Max is 18446744073709551615, a value no signed 64-bit type can
        /// hold.
        /// </summary>
        Min = UInt64.MinValue,
        Max = UInt64.MaxValue,
    }
}
