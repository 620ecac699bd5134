/*
 * Hosts the sign-in view with a new ZalnoroIdSignInViewModel. Before that, it sets two AppContext
 * switches to false so System.Net uses the operating system's default TLS versions and strong
 * cryptography.
 */
using System.Windows.Markup;
using WPF.Common;

namespace WPF.Cmd.ZalnoroId
{
    internal class ZalnoroIdSignInComponent: ZalnoroComponent
    {
        public ZalnoroIdSignInComponent()
        {
            System.AppContext.SetSwitch("Switch.System.Net.DontEnableSystemDefaultTlsVersions", false);
            System.AppContext.SetSwitch("Switch.System.Net.DontEnableSchUseStrongCrypto", false);



            ZalnoroIdSignInView cView = new ZalnoroIdSignInView();
            cView.DataContext = new ZalnoroIdSignInViewModel();
            this.Content = cView;
        }
    }
}
