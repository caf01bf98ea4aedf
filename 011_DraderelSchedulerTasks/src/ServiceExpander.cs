/*
 * Extends ServiceBase with two public fields; TaskCheckLicence reads and sets LicenceActive.
 */
using System.ServiceProcess;

namespace Draderel.Scheduler.Tasks
{
    public class ServiceExpander : ServiceBase
    {
        public bool LicenceActive;
        public string LicenceMail;
    }
}
