// Stand-in for Verifide.ServiceUtils (an outside library that is not served): a ServiceInstaller
// that also holds the Windows service recovery options. They are kept as given; there is no
// Windows service manager here to apply them (mono-service hosts the service).
using System.Collections.Generic;
using System.ServiceProcess;

namespace Verifide.ServiceUtils
{
    public enum RecoverAction
    {
        None = 0,
        Restart = 1,
        Reboot = 2,
        RunCommand = 3
    }

    public class FailureAction
    {
        public FailureAction(RecoverAction type, int delay)
        {
            Type = type;
            Delay = delay;
        }

        public RecoverAction Type { get; set; }
        public int Delay { get; set; }
    }

    public class ServiceInstallerEx : ServiceInstaller
    {
        public uint FailCountResetTime { get; set; }
        public List<FailureAction> FailureActions { get; } = new List<FailureAction>();
        public bool StartOnInstall { get; set; }
    }
}
