/*
 * Base for response types: it raises PropertyChanged and holds the flag, error number and error
 * string fields common to every response. IsFirstPacket and IsLastPacket test single bits of Flag.
 */
using System;
using System.ComponentModel;

using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    public class ResponseBase : INotifyPropertyChanged
    {
        #region Private data members

        private Int32 m_flag;
        private Int32 m_errorNumber;
        private String m_errorString;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name; without subscribers, nothing
        /// happens.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region Public data members

        [SDOField((ushort)(SdoField.FieldFlags))]
        public Int32 Flag
        {
            get { return m_flag; }
            set
            {
                m_flag = value; NotifyPropertyChanged("Flag");
            }
        }

        public Boolean IsLastPacket()
        {
            // Bit value 2 marks the last packet; a flag of 3 marks a packet that is both first and
            // last.
            return ((Flag & unchecked((Int32)0x00000002)) > 0) ? true : false;
        }

        public Boolean IsFirstPacket()
        {
            // Bit value 1 marks the first packet.
            return ((Flag & unchecked((Int32)0x00000001)) > 0) ? true : false;
        }

        [SDOField((ushort)(SdoField.FieldErrorNumber))]
        public Int32 ErrorNumber
        {
            get { return m_errorNumber; }
            set
            {
                m_errorNumber = value; NotifyPropertyChanged("ErrorNumber");
            }
        }

        [SDOField((ushort)(SdoField.FieldErrorString))]
        public String ErrorString
        {
            get { return m_errorString; }
            set
            {
                m_errorString = value; NotifyPropertyChanged("ErrorString");
            }
        }

        #endregion
    }
}
