// Stand-in for the MagLock One control board (the device is not available here).
// Usage: dotnet run --project stubs/MagLockController -- STATION LINKPATH
using System;
using System.Threading;

namespace MagLockController
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: MagLockController STATION LINKPATH");
                return 1;
            }
            var board = new Board(int.Parse(args[0]), args[1]);
            Console.WriteLine("Board {0} on {1}, linked at {2}", board.Station, board.TerminalPath, board.LinkPath);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
