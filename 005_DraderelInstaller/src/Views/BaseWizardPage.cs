using DevExpress.XtraBars.Docking2010.Views.WindowsUI;
using DevExpress.XtraEditors;
using Draderel.Installer.ViewModels;

namespace Draderel.Installer.Views
{
    /// <summary>
    /// A wizard page that receives its wizard as the navigation parameter.
    /// </summary>
    public class BaseWizardPage : XtraUserControl, ISupportNavigation
    {
        protected IWizardViewModel WizardViewModel { get; private set; }

        void ISupportNavigation.OnNavigatedTo(INavigationArgs args)
        {
            WizardViewModel = args.Parameter as IWizardViewModel;
        }

        void ISupportNavigation.OnNavigatedFrom(INavigationArgs args)
        {
        }
    }
}
