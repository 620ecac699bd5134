/*
 * SecurityGuess maps three SDO fields onto code, exchange and description, and shows itself as
 * code, dot, exchange: code ABC on exchange X reads "ABC.X". SecurityGuesses refills itself from
 * an SDO in Load, holding back change notices during the refill so bound lists see one Reset
 * instead of one event per item.
 */
namespace WPF.Cmd.SecuritySearch
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using ZALNORO.Client.Core.Cmd.Managed;
    using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
    using WPF.Common;

    public class SecurityGuess
    {
        /// <summary>
        /// Internal because Load passes this field id to SdoHelper along with the collection.
        /// </summary>
        internal const ushort CodeField = 4;
        const ushort ExchangeField = 5;
        const ushort DescriptionField = 58;

        [SDOField(CodeField)]
        public String Code { get; set; }

        [SDOField(ExchangeField)]
        public String Exchange { get; set; }

        [SDOField(DescriptionField)]
        public String Description { get; set; }

        public String DisplayText
        {
            get { return Code + "." + Exchange; }
        }

        public override String ToString()
        {
            return DisplayText;
        }
    }

    public class SecurityGuesses : ObservableCollection<SecurityGuess>
    {
        Boolean _suppressNotification = false;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }

        public void Load(SDO sdo)
        {
            _suppressNotification = true;
            this.Clear();
            SdoHelper.ReflectObservableCollectionFromSdoField(this, sdo, (SdoField)SecurityGuess.CodeField);
            // The flag must be cleared before raising Reset, since OnCollectionChanged drops every
            // event while it is set.
            _suppressNotification = false;
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
