/*
 * Holds a bindable currency list and the selected currency, and fills and persists them through
 * methods marked with ZalnoroComponent attributes. OnData takes an SDO and reads its type field.
 * When that type is "CurrencyGet", either directly or through the SDO's metadata, SetCurrencies
 * rebuilds the list. OnSaveFormat writes the selected code to field 569. OnLoadFormat reads that
 * field back into DefaultCurrency. Both the data path and the load path call
 * SelectDefaultCurrency, so the stored code is applied whichever of them runs last, provided the
 * list contains it.
 */
using ZALNORO.Client.Core.Cmd.Managed;
using ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using WPF.Common;

namespace WPF.Controls.Currency
{
	public class CurrencyComboViewModel : INotifyPropertyChanged
	{
		private const string DefaultCurrencyCode = "DEFAULT";
		private const string ReportedCurrency = "Reported Currency";

		public event PropertyChangedEventHandler PropertyChanged;

		public ObservableCollection<CurrencyModel> Currencies { get; set; } = new ObservableCollection<CurrencyModel>();
		/// <summary>
		/// Starts on the reported-currency entry, so a selection exists before any data arrives.
		/// </summary>
		private CurrencyModel selectedCurrency = new CurrencyModel(DefaultCurrencyCode, ReportedCurrency, true);
		private string defaultCurrency = DefaultCurrencyCode;

		public CurrencyModel SelectedCurrency
		{
			get => selectedCurrency;
			set
			{
				selectedCurrency = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCurrency)));
			}
		}

		public string DefaultCurrency
		{
			get => defaultCurrency;
			set => defaultCurrency = value;
		}

		public void SelectDefaultCurrency()
		{
			// When no currency has the stored code, the current selection is kept.
			var item = Currencies.Where(c => c.Code == defaultCurrency).FirstOrDefault();

			if (item != null)
			{
				SelectedCurrency = item;
			}
		}

		[ZalnoroComponent(ZalnoroComponentMethod.OnData)]
		public bool OnData(SDO sdo, int? nRequestID)
		{
			if (sdo == null)
			{
				return false;
			}

			sdo.GetAt((SdoField)4969, 0, out string itemType);
			// When the SDO is not itself a CurrencyGet, the type is read from its metadata, and
			// the payload becomes the nested SDO in field 57047.
			if (itemType != "CurrencyGet")
			{
				var metaData = SdoHelper.GetMetaData(sdo);
				if (metaData != null)
				{
					metaData.GetAt((SdoField)4969, 0, out itemType);
					sdo.GetAt((SdoField)57047, 0, out sdo); 
				}
			} 
			
			if(itemType == "CurrencyGet")
			{
				SetCurrencies(sdo);
			}

			// Returns false only for a null SDO. Other item types are ignored but still return
			// true.
			return true;
		}


		[ZalnoroComponent(ZalnoroComponentMethod.OnSaveFormat)]
		public bool OnSaveFormat(SDO sdo)
		{
			var metaData = SelectedCurrency;
			if (metaData != null)
			{
				sdo.SetAtGrow((SdoField)569, 0, metaData.Code);
			}

			return true;
		}

		[ZalnoroComponent(ZalnoroComponentMethod.OnLoadFormat)]
		public bool OnLoadFormat(SDO sdo)
		{
			var currency = DefaultCurrency;
			sdo.GetAt((SdoField)569, 0, out currency);
			DefaultCurrency = currency;

			SelectDefaultCurrency();

			return true;
		}


		private void SetCurrencies(SDO data)
		{
			Currencies.Clear();
			// The reported-currency entry is added back first, before the entries from field 507
			// are reflected into the collection.
			Currencies.Insert(0, new CurrencyModel(DefaultCurrencyCode, ReportedCurrency, true));
			SdoHelper.ReflectObservableCollectionFromSdoField(Currencies, data, (SdoField)507);

			SelectDefaultCurrency();
		} 
	}
}
