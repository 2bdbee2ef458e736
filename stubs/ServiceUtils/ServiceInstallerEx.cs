// Stand-in for Verifide.ServiceUtils (an outside library that is not served): a ServiceInstaller
// that also holds the Windows service recovery options. They are kept as given; there is no
// Windows service manager here to apply them (mono-service hosts the service).
using System.Collections.Generic;
using System.ServiceProcess;

namespace Verifide.ServiceUtils
{
    public enum RecoverAction
    {
        Restart = 1
    }

    public class FailureAction
    {
        private readonly RecoverAction type;
        private readonly int delay;

        public FailureAction(RecoverAction type, int delay)
        {
            this.type = type;
            this.delay = delay;
        }
    }

    public class ServiceInstallerEx : ServiceInstaller
    {
        public uint FailCountResetTime { get; set; }
        public List<FailureAction> FailureActions { get; } = new List<FailureAction>();
        public bool StartOnInstall { get; set; }
    }
}
