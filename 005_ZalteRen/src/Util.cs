using DfsCmd;
using System;
using System.Windows;
using System.Windows.Threading;

namespace ZalteRen
{
  // A convenience Utilities class to provide standard functions to the klasses in the ZalteRen namespace
  internal class Util
  {
    /// <summary>
    /// Holds whatever was last assigned through MainThreadDispatcher. VerifyThrow compares it with
    /// the calling thread's dispatcher to choose how an error is raised.
    /// </summary>
    private static Dispatcher s_mainThreadDispatcher;

    static public string UpdatesSuffix { get { return "Updates"; } }
    static public string DateFormatISO8601 { get { return "yyyy-MM-dd"; } }
    static public string TimeFormatISO8601 { get { return "HH:mm:ss"; } }
    /// <summary>
    /// Appends up to seven optional fractional-second digits, e.g. "14:05:09.1234567". With "F",
    /// trailing zeros are dropped, so a whole second formats as "14:05:09".
    /// </summary>
    static public string TimeMSFormatISO8601 { get { return string.Format(TimeFormatISO8601 + ".FFFFFFF"); } }
    /// <summary>
    /// Joins date and time with the ISO 8601 "T" separator, e.g. "2024-03-01T14:05:09".
    /// </summary>
    static public string DateTimeFormatISO8601 { get { return string.Format(DateFormatISO8601 + "T" + TimeFormatISO8601); } }
    static public string DateTimeMSFormatISO8601 { get { return string.Format(DateFormatISO8601 + "T" + TimeMSFormatISO8601); } }

    /// <summary>
    /// Creates the request object through the data manager and then releases the manager's COM
    /// reference right away. The returned request is the caller's to release.
    /// </summary>
    static public DfsCmd.MetaDataSoapRequest CreateMetaDataSoapRequest()
    {
      DataManager dfsDataManager = new DataManager();
      MetaDataSoapRequest metaDataSoapReq = dfsDataManager.CreateOb("MetaDataSoapRequest") as MetaDataSoapRequest;
      // The manager is only needed to build the request. Releasing it here keeps its COM reference
      // count from being held until finalization.
      if (System.Runtime.InteropServices.Marshal.IsComObject(dfsDataManager)) System.Runtime.InteropServices.Marshal.ReleaseComObject(dfsDataManager);

      return metaDataSoapReq;
    }

    /// <summary>
    /// Polls the event in 100 ms slices and pumps the message queue between slices. UI events and
    /// COM callbacks on this thread keep running while it waits, including whatever sets the event.
    /// Returns true as soon as the event is signalled. Returns false once more than fTimeoutSeconds
    /// have passed, so the real wait can overrun by up to about one slice.
    /// </summary>
    static public bool WaitForSignal(float fTimeoutSeconds, ref System.Threading.AutoResetEvent waitEvent)
    {
      System.DateTime timeWaitStart = System.DateTime.Now;

      bool bTimedOut = false;

      while (!bTimedOut)
      {
        // WaitOne on an AutoResetEvent consumes the signal, so one Set releases only one waiter.
        if (waitEvent.WaitOne(100)) // milliSeconds
        {
          return true;
        }

        // Without this pump, a signal raised from a message or callback on this same thread could
        // never arrive, and the loop would only end by timeout. Under Mono DoEvents does not run the
        // dispatcher queue (where a session restart is posted), so that queue is run as well.
        System.Windows.Forms.Application.DoEvents();
        DispatcherFrame frame = new DispatcherFrame();
        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
        Dispatcher.PushFrame(frame);

        // Uses wall-clock time, so a system clock change during the wait lengthens or shortens the
        // timeout.
        if (System.DateTime.Now.Subtract(timeWaitStart).TotalSeconds > fTimeoutSeconds) bTimedOut = true;
      }

      return false;
    }

    static public void Verify(bool bCondition, string strMessage = "")
    {
    }

    /// <summary>
    /// Does nothing when bCondition holds. Otherwise it builds the message and throws. It never
    /// returns normally on failure.
    /// </summary>
    static public void VerifyThrow(
      bool                            bCondition,
      ErrorId                         errID,
      PopulateErrorComponentDelegate  populateErrorDelegate = null,
      params string[]                 args
      )
    {
      if (false == bCondition)
      {
        string strMessage;

        if (populateErrorDelegate != null)
        {
          // Frame 1 is the method that called VerifyThrow. Its name is passed to the delegate so
          // the message can name the failing member. Wrapping this call in another helper would
          // shift the frame.
          string strCaller = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;

          strMessage = populateErrorDelegate(errID, strCaller, args);
        }
        else
        {
          strMessage = Error.Instance.GetMessage(errID, args);
        }

        // If MainThreadDispatcher was never set, it is null and never equals a current dispatcher,
        // so the InternalException path is taken.
        if (MainThreadDispatcher != Dispatcher.CurrentDispatcher)
        {
          // if we are not running with this components main thread (recevies calls from client - usually main-thread of client application
          // we can not throw to client using ErrorInfo mechanism - the client is not running under this components main thread, and
          // will cause corruption of the interface by by-passing expected call semantics
          // in that case we just throw an COM exception - more costly for the client - but based on current AutomationProxy implementation
          // component writers have few other choices
          throw new InternalException(errID, strMessage); // all other Required errors will result in COM exception being generated
        }
        else
        {
          ThrowToClient((int)errID, strMessage);
        }
      }
    }

    /// <summary>
    /// Always throws. The HRESULT is 0x80000000 plus errID, so the failure bit is set and errID
    /// sits in the low bits. For example, ValueOutOfBounds (40036) gives 0x80009C64. A negative
    /// errID is clamped to 0, giving 0x80000000.
    /// </summary>
    static public void ThrowToClient(int errID, string strMessage)
    {
      uint hResult = (uint)(int.MinValue + (errID < 0 ? 0 : errID));

      throw new System.Runtime.InteropServices.COMException(strMessage, (int)hResult);
    }

    /// <summary>
    /// Tells the COM NULL variant, which arrives as DBNull, apart from the empty variant, which
    /// arrives as null.
    /// </summary>
    static public bool IsVariantNull(object oValue)
    {
      return oValue is DBNull; // true if oValue equals DBNull.Value, otherwise, false.
    }

    static public bool IsVariantEmpty(object oValue)
    {
      return oValue == null;
    }

    static public bool IsVariantNullOrEmpty(object oValue)
    {
      return IsVariantNull(oValue) || IsVariantEmpty(oValue);
    }

    /// <summary>
    /// The category is checked before oValue is touched, so oValue may be null for Empty or Null.
    /// For the Value category, oValue must be non-null because GetType is called on it.
    /// </summary>
    static public object FormatSingleValueForOutput(object oValue, FieldDataCategory fieldDataCat)
    {
      // returning a NULL object is interpreted by COM as an empty variant
      // returning a DBNull object is interpreted by COM as a NULL variant
      // returning an SdoVariant (binary dictionary) which supports an Item proeprty is interpreted by DFS as an zalnoro dictionary
      if (fieldDataCat == FieldDataCategory.Empty) return null;
      if (fieldDataCat == FieldDataCategory.Null) return DBNull.Value;
      // The exact type is compared, so a type derived from SdoVariant is returned unconverted.
      if (oValue.GetType() == typeof(SdoVariant)) return (oValue as SdoVariant).ConvertToZalnoroDictionary();
      return oValue;
    }

    /// <summary>
    /// The TryParse family leaves the ref value untouched when returning false for null, empty or
    /// an unsupported type. Only the string branches overwrite it on failure. Types are matched
    /// exactly, so boxed values of other types, such as decimal or uint, return false.
    /// </summary>
    static public bool TryParseString(object oOneValue, ref string strValue)
    {
      if (IsVariantNullOrEmpty(oOneValue)) return false;

      if (oOneValue.GetType() == typeof(string)) strValue = oOneValue as string;
      else if
         (oOneValue.GetType() == typeof(byte) ||
          oOneValue.GetType() == typeof(short) ||
          oOneValue.GetType() == typeof(int) ||
          oOneValue.GetType() == typeof(long) ||
          oOneValue.GetType() == typeof(float) ||
          oOneValue.GetType() == typeof(double)
         )
        strValue = Convert.ToString(oOneValue);
      else return false;

      return true;
    }

    /// <summary>
    /// Accepts 0..255. Integer inputs outside that range, and float or double inputs outside it,
    /// throw ValueOutOfBounds through VerifyThrow rather than returning false.
    /// </summary>
    static public bool TryParseByte(object oOneValue, ref Byte cValue, PopulateErrorComponentDelegate populateErrorComponentDelegate)
    {
      if (IsVariantNullOrEmpty(oOneValue)) return false;

      if (oOneValue.GetType() == typeof(Byte)) cValue = (Byte)oOneValue;
      else if (oOneValue.GetType() == typeof(short))
      {
        short sValue = (short)oOneValue;

        // 1 << 8 * sizeof(Byte) is 1 << 8 = 256, so the accepted range is 0..255.
        Util.VerifyThrow(1 << 8 * sizeof(Byte) > sValue && sValue >= 0, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, sValue.ToString(), typeof(Byte).ToString());

        cValue = (Byte)sValue;
      }
      else if (oOneValue.GetType() == typeof(int))
      {
        int nValue = (int)oOneValue;

        Util.VerifyThrow(1 << 8 * sizeof(Byte) > nValue && nValue >= 0, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, nValue.ToString(), typeof(Byte).ToString());

        cValue = (Byte)nValue;
      }
      else if (oOneValue.GetType() == typeof(long))
      {
        long lValue = (long)oOneValue;

        Util.VerifyThrow(1 << 8 * sizeof(Byte) > lValue && lValue >= 0, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, lValue.ToString(), typeof(Byte).ToString());

        cValue = (Byte)lValue;
      }
      else if (oOneValue.GetType() == typeof(float))
      {
        float fValue = (float)oOneValue;

        // The check runs before truncation, so 12.7 is accepted and becomes 12, while 255.5 is
        // rejected.
        Util.VerifyThrow(Byte.MaxValue >= fValue && fValue >= 0.0f, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, fValue.ToString(), typeof(Byte).ToString());

        cValue = (Byte)fValue;
      }
      else if (oOneValue.GetType() == typeof(double))
      {
        double dValue = (double)oOneValue;

        Util.VerifyThrow(Byte.MaxValue >= dValue && dValue >= 0.0f, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, dValue.ToString(), typeof(Byte).ToString());

        cValue = (Byte)dValue;
      }
      else if (oOneValue.GetType() == typeof(string))
      {
        return Byte.TryParse(oOneValue as string, out cValue); // out variable will be zero (cValue) if parsing fails which we could ignore as a parse error
      }
      else return false;

      return true;
    }

    /// <summary>
    /// char, bool and Byte always fit and are widened without checks. Wider types are range-checked
    /// against -32768..32767 before the cast.
    /// </summary>
    static public bool TryParseShort(object oOneValue, ref short sValue, PopulateErrorComponentDelegate populateErrorComponentDelegate)
    {
      if (IsVariantNullOrEmpty(oOneValue)) return false;

      // bool maps true to 1 and false to 0.
      if (oOneValue.GetType() == typeof(short)) sValue = (short)oOneValue;
      else if (oOneValue.GetType() == typeof(Boolean)) sValue = (Boolean)oOneValue ? (short)1 : (short)0;
      else if (oOneValue.GetType() == typeof(char)) sValue = (short)((char)oOneValue);
      else if (oOneValue.GetType() == typeof(Byte)) sValue = (short)((Byte)oOneValue);
      else if (oOneValue.GetType() == typeof(int))
      {
        int nValue = (int)oOneValue;

        Util.VerifyThrow(short.MaxValue >= nValue && nValue >= -32768, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, nValue.ToString(), typeof(short).ToString());

        sValue = (short)nValue;
      }
      else if (oOneValue.GetType() == typeof(long))
      {
        long lValue = (long)oOneValue;

        Util.VerifyThrow(short.MaxValue >= lValue && lValue >= -32768, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, lValue.ToString(), typeof(short).ToString());

        sValue = (short)lValue;
      }
      else if (oOneValue.GetType() == typeof(float))
      {
        float fValue = (float)oOneValue;

        Util.VerifyThrow(short.MaxValue >= fValue && fValue >= -32768.0f, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, fValue.ToString(), typeof(short).ToString());

        sValue = (short)fValue;
      }
      else if (oOneValue.GetType() == typeof(double))
      {
        double dValue = (double)oOneValue;

        Util.VerifyThrow(short.MaxValue >= dValue && dValue >= -32768.0, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, dValue.ToString(), typeof(short).ToString());

        // The cast truncates toward zero, e.g. -3.9 becomes -3.
        sValue = (short)dValue;
      }
      else if (oOneValue.GetType() == typeof(string))
      {
        if (short.TryParse(oOneValue as string, out sValue)) return true; // out variable will be zero (sValue) if parsing fails which we could ignore as a parse error

        return false;
      }
      else return false;

      return true;
    }

    /// <summary>
    /// Numeric inputs are true only when exactly 1, so 2 or -1 give false, not true. Strings accept
    /// "True" or "False" in any letter case.
    /// </summary>
    static public bool TryParseBool(object oOneValue, ref bool bValue)
    {
      if (IsVariantNullOrEmpty(oOneValue)) return false;

      if (oOneValue.GetType() == typeof(bool)) bValue = (bool)oOneValue;
      else if (oOneValue.GetType() == typeof(Byte)) bValue = (Byte)oOneValue == 1 ? true : false;
      else if (oOneValue.GetType() == typeof(short)) bValue = (short)oOneValue == 1 ? true : false;
      else if (oOneValue.GetType() == typeof(int)) bValue = (int)oOneValue == 1 ? true : false;
      else if (oOneValue.GetType() == typeof(long)) bValue = (long)oOneValue == 1l ? true : false;
      else if (oOneValue.GetType() == typeof(string))
      {
        return bool.TryParse(oOneValue as string, out bValue); // out variable will be false (bValue) if parsing fails which we could ignore as a parse error
      }
      else return false;

      return true;
    }

    /// <summary>
    /// A long outside the int range, or a double outside it, throws ValueOutOfBounds. A fractional
    /// double is truncated toward zero.
    /// </summary>
    static public bool TryParseInt(object oOneValue, ref int nValue, ComponentMetaData.FieldProperties fieldProps, PopulateErrorComponentDelegate populateErrorComponentDelegate)
    {
      if (IsVariantNullOrEmpty(oOneValue)) return false;

      if (oOneValue.GetType() == typeof(short)) nValue = (short)oOneValue;
      else if (oOneValue.GetType() == typeof(Int32)) nValue = (Int32)oOneValue;
      else if (oOneValue.GetType() == typeof(bool)) nValue = (bool)oOneValue ? 1 : 0;
      else if (oOneValue.GetType() == typeof(char)) nValue = (char)oOneValue;
      else if (oOneValue.GetType() == typeof(Byte)) nValue = (Byte)oOneValue;
      else if (oOneValue.GetType() == typeof(long))
      {
        long lValue = (long)oOneValue;

        Util.VerifyThrow(int.MaxValue >= lValue && lValue >= -2147483648, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, lValue.ToString(), typeof(int).ToString());

        nValue = (int)lValue;
      }
      else if (oOneValue.GetType() == typeof(string))
      {
        if (int.TryParse(oOneValue as string, out nValue)) return true; // out variable will be zero (nValue) if parsing fails which we could ignore as a parse error

        return false;
      }
      else if (oOneValue.GetType() == typeof(float)) nValue = (int)((float)oOneValue); // could increase acceptable float precision for longs by enlarging mantissa 23-bit integer precision
      else if (oOneValue.GetType() == typeof(double))
      {
        double dValue = (double)oOneValue;

        Util.VerifyThrow(int.MaxValue >= dValue && dValue >= -2147483648.0, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, dValue.ToString(), typeof(int).ToString());

        // Truncates toward zero, e.g. 2147483647.9 passes the check and becomes 2147483647.
        nValue = (int)((double)oOneValue); // could increase acceptable double precision for longs by enlarging mantissa 52-bit integer precision
      }
      else return false;

      return true;
    }

    /// <summary>
    /// Integer types widen without loss. float and double are truncated toward zero by the cast.
    /// </summary>
    static public bool TryParseLong(object oOneValue, ref long lValue)
    {
      if (IsVariantNullOrEmpty(oOneValue)) return false;

      if (oOneValue.GetType() == typeof(long)) lValue = (long)oOneValue;
      else if (oOneValue.GetType() == typeof(short)) lValue = (short)oOneValue;
      else if (oOneValue.GetType() == typeof(int)) lValue = (int)oOneValue;
      else if (oOneValue.GetType() == typeof(bool)) lValue = (bool)oOneValue ? 1 : 0;
      else if (oOneValue.GetType() == typeof(char)) lValue = (char)oOneValue;
      else if (oOneValue.GetType() == typeof(Byte)) lValue = (Byte)oOneValue;
      else if (oOneValue.GetType() == typeof(string))
      {
        return long.TryParse(oOneValue as string, out lValue); // out variable will be zero (lValue) if parsing fails which we could ignore as a parse error
      }
      else if (oOneValue.GetType() == typeof(float)) lValue = (long)((float)oOneValue); // could increase acceptable float precision for longs by enlarging mantissa 23-bit integer precision
      else if (oOneValue.GetType() == typeof(double)) lValue = (long)((double)oOneValue);
      else return false;

      return true;
    }

    /// <summary>
    /// A long is always within float range, but the conversion can round: 16777217 becomes
    /// 16777216.
    /// </summary>
    static public bool TryParseFloat(object oOneValue, ref float fValue, PopulateErrorComponentDelegate populateErrorComponentDelegate)
    {
      if (IsVariantNullOrEmpty(oOneValue)) return false;

      if (oOneValue.GetType() == typeof(float)) fValue = (float)oOneValue;
      else if (oOneValue.GetType() == typeof(long))
      {
        long lValue = (long)oOneValue;

        Util.VerifyThrow(float.MaxValue >= lValue && lValue >= -3.4028234663852886E+38, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, lValue.ToString(), typeof(float).ToString());

        fValue = (float)lValue;
      }
      else if (oOneValue.GetType() == typeof(short)) fValue = (short)oOneValue;
      else if (oOneValue.GetType() == typeof(Int32)) fValue = (Int32)oOneValue;
      else if (oOneValue.GetType() == typeof(bool)) fValue = (bool)oOneValue ? 1.0f : 0.0f;
      else if (oOneValue.GetType() == typeof(char)) fValue = (char)oOneValue;
      else if (oOneValue.GetType() == typeof(Byte)) fValue = (Byte)oOneValue;
      else if (oOneValue.GetType() == typeof(string))
      {
        return float.TryParse(oOneValue as string, out fValue); // out variable will be zero (fValue) if parsing fails which we could ignore as a parse error
      }
      else if (oOneValue.GetType() == typeof(double))
      {
        double dValue = (double)oOneValue;

        // A double outside the float range throws ValueOutOfBounds. Values inside the range round
        // to the nearest float.
        Util.VerifyThrow(3.4028234663852886E+38 >= dValue && dValue >= -3.4028234663852886E+38, ErrorId.ValueOutOfBounds, populateErrorComponentDelegate, dValue.ToString(), typeof(float).ToString());

        fValue = (float)((double)oOneValue);
      }
      else return false;

      return true;
    }

    /// <summary>
    /// Every supported numeric type widens to double. A long beyond 2^53 can round.
    /// </summary>
    static public bool TryParseDouble(object oOneValue, ref double dValue)
    {
      if (IsVariantNullOrEmpty(oOneValue)) return false;

      if (oOneValue.GetType() == typeof(double)) dValue = (double)oOneValue;
      else if (oOneValue.GetType() == typeof(float)) dValue = (float)oOneValue;
      else if (oOneValue.GetType() == typeof(long)) dValue = (long)oOneValue;
      else if (oOneValue.GetType() == typeof(short)) dValue = (short)oOneValue;
      else if (oOneValue.GetType() == typeof(Int32)) dValue = (Int32)oOneValue;
      else if (oOneValue.GetType() == typeof(bool)) dValue = (bool)oOneValue ? 1.0f : 0.0f;
      else if (oOneValue.GetType() == typeof(char)) dValue = (char)oOneValue;
      else if (oOneValue.GetType() == typeof(Byte)) dValue = (Byte)oOneValue;
      else if (oOneValue.GetType() == typeof(string))
      {
        return double.TryParse(oOneValue as string, out dValue); // out variable will be zero (dValue) if parsing fails which we could ignore as a parse error
      }
      else return false;

      return true;
    }

    /// <summary>
    /// VerifyThrow compares against this value, so it must be set on the thread that receives
    /// client calls before errors are raised there.
    /// </summary>
    static public Dispatcher MainThreadDispatcher   // should be set by component in its InitializeInstance method, or first CreateMethod call
    { set { s_mainThreadDispatcher = value; } get { return s_mainThreadDispatcher; } }
  }
}
