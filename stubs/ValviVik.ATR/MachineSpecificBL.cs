// Stand-in for the host program's machine-management SDK (not available here): the job
// interfaces that a machine implements, with the members the host calls.
using System.Collections.Generic;

namespace ValviVik.ATR.Hardware.MachineSpecificBL
{
    public interface IIssue
    {
        bool Issue(string cribBin, int quantity, int currentBinQty);
        bool UserChoosesIssueQuantity(string cribBin);
    }

    public interface IReturn
    {
        bool Return(string bin, int returnQuantity);
    }

    public interface IAdjust
    {
        bool Adjust(string cribBin, int newQuantity);
    }

    public interface IStockable
    {
        Dictionary<string, int> Stock(Dictionary<string, int> binQuantities);
    }

    // Marks a machine whose counts the host keeps.
    public interface ICount
    {
    }
}
