// Stand-in for DevExpress (not served by any registry): the WindowsUI navigation contract a wizard page implements.
namespace DevExpress.XtraBars.Docking2010.Views.WindowsUI
{
    public interface INavigationArgs
    {
        object Parameter { get; }
    }

    public interface ISupportNavigation
    {
        void OnNavigatedTo(INavigationArgs args);
        void OnNavigatedFrom(INavigationArgs args);
    }
}
