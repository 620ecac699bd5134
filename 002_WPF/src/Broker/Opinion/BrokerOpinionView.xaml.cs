using System.Windows.Controls;

namespace WPF.Broker.Opinion
{
    /// <summary>
    /// Interaction logic for BrokerOpinionView.xaml
    /// </summary>
    public partial class BrokerOpinionView : UserControl
    {
        public BrokerOpinionView()
        {
            InitializeComponent();
        }
    }
}
