namespace Draderel.Installer.ViewModels
{
    /// <summary>
    /// State of the database page: complete once the databases are created and filled. The
    /// databases cannot be created twice, so the page is not returned to.
    /// </summary>
    public class DatabaseInitPageViewModel : IWizardPageViewModel
    {
        public bool Finished { get; set; }

        public bool IsComplete
        {
            get { return Finished; }
        }

        public bool CanReturn
        {
            get { return false; }
        }
    }
}
