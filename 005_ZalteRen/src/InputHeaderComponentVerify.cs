namespace ZalteRen
{
    /// <summary>
    /// A class to verify behavior specific to HeaderParameter.
    /// All verification checks that originate in HeaderParameter should be placed here, for
    /// maintainability purposes.
    /// </summary>
    internal class InputHeaderComponentVerify : ComponentVerify
    {
        public override bool VerifySet(string strFieldName, object oValue, PopulateErrorComponentDelegate populateErrorComponent)
        {
            // Only UpdateRowsMaximum is checked here; the name match ignores case, and a null or
            // empty value skips the check, so every other field and every empty value lets the Set
            // go ahead.
            if ((string.Compare(strFieldName, HeaderParameter.UpdateRowsMaximum.ToString(), true) == 0)
                && !Util.IsVariantNullOrEmpty(oValue))
            {
                // This unboxing cast throws InvalidCastException unless the boxed value is exactly
                // an int, so a long or short for this field fails here rather than reaching the
                // limit check.
                int nUpdateRowsMaxUserSet = (int)oValue;

                // 10000 itself is accepted; 10001 and above are refused. Negative or zero values
                // pass this check.
                if (nUpdateRowsMaxUserSet > 10000)
                {
                    Util.VerifyThrow(false,
                                    ErrorId.CannotSetUpdateRowsMaximumBeyondHardLimit,
                                    populateErrorComponent,
                                    nUpdateRowsMaxUserSet.ToString(),
                                    10000.ToString());
                    // The false return covers the case where VerifyThrow hands the error to the
                    // delegate and returns instead of throwing, so the caller still cancels the
                    // Set.
                    return false;
                }
            }

            return true;
        }
    }
}
