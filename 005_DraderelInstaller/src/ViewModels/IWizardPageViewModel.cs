namespace Draderel.Installer.ViewModels
{
    /// <summary>
    /// Contract for a single wizard page; the wizard reads these flags to enable navigation.
    /// </summary>
    public interface IWizardPageViewModel
    {
        /// <summary>
        /// Die Seite ist fertig.
        /// </summary>
        bool IsComplete { get; }

        /// <summary>
        /// Kann auf diese Seite zurückgekehrt werden?
        /// </summary>
        bool CanReturn { get; }
    }
}
