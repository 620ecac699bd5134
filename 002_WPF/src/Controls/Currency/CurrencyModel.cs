/*
 * Holds one currency's code, description and major flag. It carries a companion object whose
 * comparison orders majors first, with the DEFAULT code at the top, then by code. Each data
 * property is tagged with an SdoField member. The properties can only be set inside the class,
 * through the three-argument constructor.
 */
using EClientField = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics.SdoField;
using ZALNORO.Client.Core.Cmd.Managed;
using System;

namespace WPF.Controls.Currency
{
    public class CurrencyModel
    {
        #region Constants

        /// <summary>
        /// A special code that sorts ahead of every other major currency.
        /// </summary>
        public const string DEFAULT_CURRENCY = "DEFAULT";

        #endregion

        #region Constructors

        public CurrencyModel()
        {
            // Created in the parameterless constructor, so both constructors provide a sort key
            // tied to this instance.
            CurrencySort = new CurrencySortProperty(this);
        }

        public CurrencyModel(string code, string description, bool majorCurrency)
            : this()
        {
            Code = code;
            Description = description;
            MajorCurrency = majorCurrency;
        }


        #endregion

        /// <summary>
        /// Implements CurrencyModel as IComparable
        /// </summary>
        public CurrencySortProperty CurrencySort { get; internal set; }

        [SDOField(EClientField.CUR_Code)]
        public string Code { get; private set; }

        [SDOField(EClientField.CUR_Description)]
        public string Description { get; private set; }

        [SDOField(EClientField.CUR_MajorCurrency)]
        public bool MajorCurrency { get; private set; }

        #region Embedded Class

        public class CurrencySortProperty : IComparable
        {
            private CurrencyModel m_currency;

            public CurrencySortProperty(CurrencyModel currency)
            {
                m_currency = currency;
            }

            /// <summary>
            /// Example: majors USD, DEFAULT and EUR with non-major ABC sort as DEFAULT, EUR, USD,
            /// ABC.
            /// </summary>
            public int CompareTo(object obj)
            {
                CurrencyModel thisCurr = m_currency;

                // obj must be a CurrencySortProperty, because the key compares the currencies
                // behind both keys.
                CurrencyModel compareToCurr = (obj as CurrencySortProperty).m_currency;

                if (thisCurr.MajorCurrency && !compareToCurr.MajorCurrency)
                {
                    return -1;
                }
                else if (!thisCurr.MajorCurrency && compareToCurr.MajorCurrency)
                {
                    return 1;
                }
                else if (thisCurr.MajorCurrency)
                {
                    // The DEFAULT check applies only when both currencies are major, so a
                    // non-major DEFAULT still sorts after all majors.
                    if (thisCurr.Code == DEFAULT_CURRENCY) //make sure the "DEFAULT" code is the first item in the collection
                    {
                        return -1;
                    }
                    else if (compareToCurr.Code == DEFAULT_CURRENCY)
                    {
                        return 1;
                    }

                    return String.Compare(thisCurr.Code, compareToCurr.Code);
                }

                // Two non-majors, or two majors without DEFAULT, compare by code using
                // String.Compare's culture-sensitive ordering.
                return String.Compare(thisCurr.Code, compareToCurr.Code);
            }
        }
        #endregion
    }
}
