/*
 * Starts the process as a Windows service, which blocks inside ServiceBase.Run until it stops.
 */
using System.ServiceProcess;

namespace Dalrania.MediaCenter.Service {
    static class Program {
        static void Main() {
            ServiceBase.Run(new MediaCenterSupportService());
        }
    }
}
