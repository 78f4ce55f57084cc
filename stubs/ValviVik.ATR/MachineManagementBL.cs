// Stand-in for the host program's machine-management SDK (not available here): what the host
// calls on every machine it loads.
using System;
using ValviVik.ATR.MachineManagement.Hardware;

namespace ValviVik.ATR.MachineManagement.MachineSpecificBL
{
    // How the host shows the worker what they are getting.
    public enum IssueMode
    {
        MachineDoor,
        StaticPicture,
    }

    public interface IMachine : IDisposable
    {
        void Initialize();
        IMachineHardwareInterface HardwareInterface { get; }
        int Crib { get; set; }
        IssueMode MachineIssueMode { get; }
        int CribType { get; }
    }
}
