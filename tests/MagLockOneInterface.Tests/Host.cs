using System;
using System.IO;
using MagLockOneInterface;
using MagLockOneInterface.Properties;
using ValviVik.ATR.MachineManagement;
using Xunit;

// The tests share MachineManager.GlobalManager and the per-crib settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MagLockOneInterface.Tests
{
    // Joins the machine as the host does: create it, set the station provider, set Crib, set the
    // crib's settings, Initialize.
    static class Host
    {
        public static MagLockOneMachine CreateMachine(int crib, int station, string comPort, params string[] cribBins)
        {
            MachineManager.GlobalManager.StationNumberProvider = c => c == crib ? station : 0;
            MachineManager.GlobalManager.CribBinProvider = c => c == crib ? cribBins : new string[0];
            var machine = new MagLockOneMachine();
            machine.Crib = crib;
            var settings = (Settings)Settings.Default.GetCribSettings(crib, typeof(MagLockOneMachine));
            settings.ComPort = comPort;
            settings.SleepTry = 50;
            machine.Initialize();
            return machine;
        }

        // Runs the action and returns what it wrote to standard output and standard error.
        public static string Capture(Action action)
        {
            var captured = new StringWriter();
            TextWriter output = Console.Out, error = Console.Error;
            Console.SetOut(captured);
            Console.SetError(captured);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(output);
                Console.SetError(error);
            }
            return captured.ToString();
        }
    }
}
