/*
 * Runs the plug-in's own serial code against a Board on a pseudo-terminal and checks the frames
 * the Board received. xUnit builds a new instance for each test, so each test gets a fresh Board
 * under a unique temporary link, and Dispose stops the Board and removes the link.
 * Host.CreateMachine points ComPort at that link. Each crib bin part after the crib becomes a
 * two-digit field of the open frame, e.g. 1-3-12-1 becomes @05OD031201.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MagLockController;
using MagLockOneInterface.Properties;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.Hardware;
using Xunit;

namespace MagLockOneInterface.Tests
{
    // Each test starts the board stand-in on its own pseudo-terminal, for station 5.
    public class SerialTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each test's link path is its own.
        /// </summary>
        readonly Board _board = new Board(5, Path.Combine(Path.GetTempPath(), "maglock-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            _board.Dispose();
        }

        List<string> OpenFrames()
        {
            // Keeps only drawer-open frames addressed to station 05, so status queries are not
            // counted.
            return _board.Frames.Where(f => f.StartsWith("@05OD")).ToList();
        }

        [Fact]
        public void IssueOpensTheDrawerAndTheDoorIsThenOpen()
        {
            using (var machine = Host.CreateMachine(1, 5, _board.LinkPath))
            {
                Assert.True(machine.Issue("1-3-12-1", 1, 0));
                Assert.Equal(new[] { "@05OD031201" }, OpenFrames());
                // The drawer opened within the timeout, and the Board is now in its two-second
                // WaitingForClose window, which is reported as DoorOpen.
                Assert.Equal(HardwareStatus.DoorOpen, machine.HardwareInterface.QueryStatus("1-3-12-1"));
            }
        }

        [Fact]
        public void ShorterBinsArePaddedPartByPart()
        {
            using (var machine = Host.CreateMachine(1, 5, _board.LinkPath))
            {
                Assert.True(machine.Issue("1-3-12", 1, 0));
                Assert.True(machine.Issue("1-7", 1, 0));
                // Parts are padded one by one and nothing is filled up to three parts: "1-3-12"
                // gives 0312 and "1-7" gives 07.
                Assert.Equal(new[] { "@05OD0312", "@05OD07" }, OpenFrames());
            }
        }

        [Fact]
        public void UnparseableBinIsReportedAndNothingIsSent()
        {
            using (var machine = Host.CreateMachine(1, 5, _board.LinkPath))
            {
                // A good issue comes first, so the later failures can only come from the bin
                // format and not from the port.
                Assert.True(machine.Issue("1-3-12-1", 1, 0));
                bool issued = true, lettersOnlyPart = true;
                string log = Host.Capture(() =>
                {
                    // Four parts after the crib are rejected, and so is a part made only of
                    // letters, both before anything is sent.
                    issued = machine.Issue("1-1-2-3-4", 1, 0);
                    lettersOnlyPart = machine.Issue("1-A-1", 1, 0);
                });

                Assert.False(issued);
                Assert.False(lettersOnlyPart);
                Assert.Contains("Unable to parse bin format", log);
                Assert.DoesNotContain("Sending: @05OD", log);
                Assert.Equal(new[] { "@05OD031201" }, OpenFrames());
            }
        }

        [Fact]
        public void IssueFailsWhenTheBoardDoesNotAnswerOrTheDrawerIsNeverOpened()
        {
            ((Settings)Settings.Default.GetCribSettings(2, typeof(MagLockOneMachine))).Timeout = 1;
            // The board answers station 5 only, so station 6's status query times out.
            using (var machine = Host.CreateMachine(2, 6, _board.LinkPath))
            {
                // The Board ignores frames whose station field is not 05, so the status query gets
                // no answer.
                Assert.False(machine.Issue("2-3-12-1", 1, 0));

                // The port was closed after the timeout, so the board gets this open; the drawer
                // stays in WaitingForOpen past the timeout.
                MachineManager.GlobalManager.StationNumberProvider = c => 5;
                // Crib is set again so that the machine reads its station from the provider, which
                // now gives 5.
                machine.Crib = 2;
                // 10 seconds is far past the timeout of 1, so the drawer stays in WaitingForOpen
                // and the issue fails.
                _board.OpensAfter = TimeSpan.FromSeconds(10);
                Assert.False(machine.Issue("2-3-12-1", 1, 0));
                // Exactly one @05OD frame appears, and it comes from the second attempt.
                Assert.Equal(new[] { "@05OD031201" }, OpenFrames());
            }
        }

        [Fact]
        public void ReturnOpensItsDrawer()
        {
            using (var machine = Host.CreateMachine(1, 5, _board.LinkPath))
            {
                // 1-2-4-3 gives the fields 02 04 03.
                Assert.True(machine.Return("1-2-4-3", 1));
                Assert.Equal(new[] { "@05OD020403" }, OpenFrames());
            }
        }

        [Fact]
        public void StockOpensOnlyTheMachinesCribBins()
        {
            using (var machine = Host.CreateMachine(1, 5, _board.LinkPath))
            {
                var stocked = machine.Stock(new Dictionary<string, int> { { "1-1-1-1", 4 }, { "2-1-2-1", 5 }, { "1-1-3-1", 6 } });

                // The crib 2 entry is dropped, and the quantities of the others are kept
                // unchanged.
                Assert.Equal(new Dictionary<string, int> { { "1-1-1-1", 4 }, { "1-1-3-1", 6 } }, stocked);
                Assert.Equal(new[] { "@05OD010101", "@05OD010301" }, OpenFrames());
            }
        }

        [Fact]
        public void OpenAllOpensEachOfTheCribsBins()
        {
            using (var machine = Host.CreateMachine(1, 5, _board.LinkPath, "1-1-1-1", "1-2-1-1"))
            {
                var hardware = (MagLockOneMachineInterface)machine.HardwareInterface;

                // Counts the two crib bins given by CribBinProvider.
                Assert.Equal(2, hardware.NumberOfOpenables);
                Assert.True(hardware.OpenAll());
                // Drawers are opened in the order in which the provider lists them.
                Assert.Equal(new[] { "@05OD010101", "@05OD020101" }, OpenFrames());
            }
        }
    }
}
