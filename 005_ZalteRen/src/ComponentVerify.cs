namespace ZalteRen
{
    /// <summary>
    /// A class to verify behavior specific to a component, e.g. Header Parameter.
    /// All verification checks that originate in ZalnoroComponents should be placed here, for
    /// maintainability purposes.
    /// </summary>
    public abstract class ComponentVerify
    {
        /// <summary>
        /// Called when trying to set a field value of a dictionary or parameter.
        /// </summary>
        /// <param name="strFieldName"></param>
        /// <param name="oValue"></param>
        /// <param name="populateErrorComponent"></param>
        /// <returns>Returns true if the Set can go ahead, false if there is an error</returns>
        public abstract bool VerifySet(string strFieldName, object oValue, PopulateErrorComponentDelegate populateErrorComponent);
    }
}
