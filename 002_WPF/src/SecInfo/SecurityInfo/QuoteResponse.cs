/*
 * Maps a quote packet onto properties, each tagged with the SDOField id of the field it binds to.
 * Every setter stores the value and raises PropertyChanged through ResponseBase with the
 * property's name, even if the value is unchanged. Several property names differ from the field
 * they bind: CumulativeValue reads turnover, CumulativeVolume reads U32 sale value, Transactions
 * reads aggregated sale trades, and MarketVolume reads U32 market sale value. The flag and error
 * fields come from ResponseBase.
 */
using System;

using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.SecInfo.SecurityInfo
{
    public class QuoteResponse : ResponseBase
    {
        #region Private format variables

        private String m_dataSource;
        private String m_exchange;
        private Double m_closePrice;
        private Double m_cumulativeValue;
        private Double m_cumulativeVolume;
        private Double m_lowPrice;
        private Double m_highPrice;
        private Double m_openPrice;
        private Double m_lastPrice;
        private Int32 m_transactions;
        private Double m_marketVolume;

        #endregion

        #region Public format variables

        /// <summary>
        /// The attribute gives the field id this property binds to; the same pattern holds for each
        /// property below.
        /// </summary>
        [SDOField((ushort)(SdoField.FieldDataSource))]
        public String DataSource
        {
            get { return m_dataSource; }
            set
            {
                m_dataSource = value;
                NotifyPropertyChanged("DataSource");
            }
        }

        [SDOField((ushort)(SdoField.FieldExchange))]
        public String Exchange
        {
            get { return m_exchange; }
            set
            {
                m_exchange = value;
                NotifyPropertyChanged("Exchange");
            }
        }

        [SDOField((ushort)(SdoField.FieldClosePrice))]
        public Double ClosePrice
        {
            get { return m_closePrice; }
            set
            {
                m_closePrice = value;
                NotifyPropertyChanged("ClosePrice");
            }
        }

        /// <summary>
        /// Bound to the turnover field, which MarketFragmentationLogic divides by sale value for
        /// its share rate.
        /// </summary>
        [SDOField((ushort)(SdoField.FieldTurnover))]
        public Double CumulativeValue
        {
            get { return m_cumulativeValue; }
            set
            {
                m_cumulativeValue = value;
                NotifyPropertyChanged("CumulativeValue");
            }
        }

        /// <summary>
        /// Bound to the U32 sale value field, despite the property name.
        /// </summary>
        [SDOField((ushort)(SdoField.FieldU32SaleValue))]
        public Double CumulativeVolume
        {
            get { return m_cumulativeVolume; }
            set
            {
                m_cumulativeVolume = value;
                NotifyPropertyChanged("CumulativeVolume");
            }
        }

        [SDOField((ushort)(SdoField.FieldLowPrice))]
        public Double LowPrice
        {
            get { return m_lowPrice; }
            set
            {
                m_lowPrice = value;
                NotifyPropertyChanged("LowPrice");
            }
        }

        [SDOField((ushort)(SdoField.FieldHighPrice))]
        public Double HighPrice
        {
            get { return m_highPrice; }
            set
            {
                m_highPrice = value;
                NotifyPropertyChanged("HighPrice");
            }
        }

        [SDOField((ushort)(SdoField.FieldOpenPrice))]
        public Double OpenPrice
        {
            get { return m_openPrice; }
            set
            {
                m_openPrice = value;
                NotifyPropertyChanged("OpenPrice");
            }
        }

        [SDOField((ushort)(SdoField.FieldLastPrice))]
        public Double LastPrice
        {
            get { return m_lastPrice; }
            set
            {
                m_lastPrice = value;
                NotifyPropertyChanged("LastPrice");
            }
        }

        /// <summary>
        /// Bound to aggregated sale trades, the quote field that MarketFragmentationLogic.OnData
        /// writes into a time series row's sale volume.
        /// </summary>
        [SDOField((ushort)(SdoField.FieldAggregatedSaleTrades))]
        public Int32 Transactions
        {
            get { return m_transactions; }
            set
            {
                m_transactions = value;
                NotifyPropertyChanged("Transactions");
            }
        }

        /// <summary>
        /// Bound to the U32 market sale value field, despite the property name.
        /// </summary>
        [SDOField((ushort)(SdoField.FieldU32MarketSaleValue))]
        public Double MarketVolume
        {
            get { return m_marketVolume; }
            set
            {
                m_marketVolume = value;
                NotifyPropertyChanged("MarketVolume");
            }
        }

        #endregion
    }
}
