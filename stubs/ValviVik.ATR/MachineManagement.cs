// Stand-in for the host program's machine-management SDK (not available here): the host's
// manager, which the host sets up, and its utilities.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using ValviVik.ATR.Hardware;

namespace ValviVik.ATR.MachineManagement
{
    public class MachineManager
    {
        public static MachineManager GlobalManager { get; } = new MachineManager();

        // Set by the host: crib -> station number.
        public Func<int, int> StationNumberProvider { get; set; }

        // Set by the host: crib -> its crib bins.
        public Func<int, IEnumerable<string>> CribBinProvider { get; set; }

        public Dictionary<string, int> StandardStock(Dictionary<string, int> binQuantities, int crib)
        {
            return binQuantities.Where(b => b.Key.Split('-')[0] == crib.ToString())
                .ToDictionary(b => b.Key, b => b.Value);
        }

        public static void OnLogEvent(object sender, string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public void OnMachineError(string message, Exception exception)
        {
            Console.Error.WriteLine("{0}: {1}", message, exception);
        }
    }

    public static class Utilities
    {
        // "1-3-12-1" (crib 1) gives "3-12-1".
        public static string BinOf(string cribBin)
        {
            return cribBin.Substring(cribBin.IndexOf('-') + 1);
        }

        public static IEnumerable<SettingChoice> GetAvailableComPorts()
        {
            return SerialPort.GetPortNames().Select(p => new SettingChoice(p)).ToList();
        }
    }
}
