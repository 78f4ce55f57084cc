/*
 * Checks what the host sees of the machine with no board attached. It finds the type by its
 * friendly name and checks the fixed crib type and issue mode. It checks that the station is read
 * from the global manager once Crib is set, and that each crib has its own settings with their
 * defaults and editing rules. It also checks that the port value "debug" succeeds without opening
 * any port, and that an issue on a port that can't be opened fails and logs an error. Each test
 * uses its own crib numbers because the manager and the settings are shared.
 */
using System;
using System.Linq;
using System.Reflection;
using MagLockOneInterface.Properties;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.Hardware.MachineSpecificBL;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.Hardware;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;
using Xunit;

namespace MagLockOneInterface.Tests
{
    public class MachineTests
    {
        [Fact]
        public void MachineIsFoundByFriendlyNameAndTakesItsStationFromTheCrib()
        {
            // Single, unlike the example's First, also fails when two types carry the name.
            Type type = typeof(Settings).Assembly.GetTypes().Single(t => typeof(IMachine).IsAssignableFrom(t)
                && t.GetCustomAttribute<FriendlyNameAttribute>()?.Name == "MagLock One");
            MachineManager.GlobalManager.StationNumberProvider = c => c == 7 ? 4 : 0;
            using (var machine = (IMachine)Activator.CreateInstance(type))
            {
                machine.Crib = 7;

                Assert.Equal(18, machine.CribType);
                Assert.Equal(IssueMode.MachineDoor, machine.MachineIssueMode);
                Assert.True(((IAdjust)machine).Adjust("7-1-1-1", 3));
                Assert.True(((IIssue)machine).UserChoosesIssueQuantity("7-1-1-1"));
                // Station 4 comes from the provider for crib 7 after only Crib was set, with no
                // Initialize.
                Assert.Equal(4, ((MagLockOneMachineInterface)machine.HardwareInterface).StationNumber);
            }
        }

        [Fact]
        public void EachCribHasItsOwnSettingsWithTheDefaults()
        {
            var first = (Settings)Settings.Default.GetCribSettings(101, typeof(MagLockOneMachine));
            var second = (Settings)Settings.Default.GetCribSettings(102, typeof(MagLockOneMachine));
            // Changing crib 101 must leave crib 102 at the default of 30.
            first.Timeout = 5;

            Assert.Same(first, Settings.Default.GetCribSettings(101, typeof(MagLockOneMachine)));
            Assert.Equal(30, second.Timeout);
            Assert.Equal("COM1", second.ComPort);
            Assert.Equal(300, second.SleepTry);
            Assert.Equal(27, second.StatusReplyLength);
            // ComPort and StatusReplyLength are read-only while Timeout stays editable; only
            // ComPort offers choices.
            Assert.True(second.IsReadOnly("ComPort"));
            Assert.True(second.IsReadOnly("StatusReplyLength"));
            Assert.False(second.IsReadOnly("Timeout"));
            Assert.NotNull(second.GetChoices("ComPort"));
            Assert.Null(second.GetChoices("Timeout"));
            Assert.Equal(18, second.GetCribType());
        }

        [Fact]
        public void DebugPortInAnyCaseSucceedsWithoutAPort()
        {
            using (var machine = Host.CreateMachine(8, 5, "debug", "8-1-1-1", "8-1-2-1"))
            {
                var hardware = (MagLockOneMachineInterface)machine.HardwareInterface;

                Assert.True(machine.Issue("8-1-1-1", 1, 0));
                Assert.True(machine.Return("8-1-2-1", 1));
                Assert.True(hardware.OpenAll());
                // With the debug port, status is reported as DoorClosed.
                Assert.Equal(HardwareStatus.DoorClosed, hardware.QueryStatus("8-1-1-1"));
            }
        }

        [Fact]
        public void PortThatCannotBeOpenedFailsTheIssueAndIsLogged()
        {
            using (var machine = Host.CreateMachine(9, 5, "/nonexistent/maglock"))
            {
                // Starts as true, so the assertion proves that Issue really returned false.
                bool issued = true;
                string log = Host.Capture(() => issued = machine.Issue("9-3-12-1", 1, 0));

                Assert.False(issued);
                Assert.Contains("Serial Port Error", log);
            }
        }
    }
}
