// Stand-in for the host program's machine-management SDK (not available here): the hardware
// side of a machine.
using System;

namespace ValviVik.ATR.MachineManagement.Hardware
{
    public enum HardwareStatus
    {
        Ready,
        Busy,
        DoorOpen,
        DoorClosed,
        UnableToQuery,
    }

    public delegate void HardwareEventHandler(object sender, HardwareStatus status);

    public interface IMachineHardwareInterface : IDisposable
    {
        void Initialize();
        HardwareStatus QueryStatus(string cribBin);
        int Crib { get; set; }
        event HardwareEventHandler ReportStatus;
    }

    public interface IOpenable
    {
        bool Open(string cribBin);
        bool OpenAll();
        int NumberOfOpenables { get; }
    }

    // Marks hardware that shows the worker the items being checked out.
    public interface IShowCheckoutItems
    {
    }
}
