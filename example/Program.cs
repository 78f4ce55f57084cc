// Does the host program's part for the plug-in, so that every job can be run from the command line.
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.Hardware.MachineSpecificBL;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.Hardware;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;

static class Program
{
    /// <summary>
    /// Of these commands, only "settings" may run without a crib bin argument; each of the others
    /// reads the first crib bin.
    /// </summary>
    static readonly string[] Commands = { "issue", "return", "adjust", "stock", "status", "openall", "settings" };

    static int Main(string[] args)
    {
        // Needs PORT CRIB STATION and a known command, plus at least one crib bin unless the
        // command is settings, e.g. "example /dev/ttyUSB0 1 5 issue 1-3-12-1=2".
        if (args.Length < 4 || !Commands.Contains(args[3]) || (args[3] != "settings" && args.Length < 5))
        {
            Console.Error.WriteLine("usage: example PORT CRIB STATION issue|return|adjust|stock|status|openall|settings [CRIBBIN[=QTY] ...]");
            return 1;
        }
        int crib = int.Parse(args[1]), station = int.Parse(args[2]);
        // Each remaining argument is split at '=': "1-3-12-1=2" gives quantity 2 and a bare
        // "1-2-4-3" gives 1; a repeated crib bin makes ToDictionary throw, and a non-number after
        // '=' makes int.Parse throw.
        var bins = args.Skip(4).Select(a => a.Split('=')).ToDictionary(p => p[0], p => p.Length > 1 ? int.Parse(p[1]) : 1);
        // Null when no crib bins were given, which only the settings command allows.
        string bin = bins.Keys.FirstOrDefault();

        // The host finds the machine in the plug-in's assembly by its friendly name.
        Assembly plugin = Assembly.Load("MagLockOneInterface");
        // Types without the attribute give null here and are passed over; First throws if no type
        // matches.
        Type type = plugin.GetTypes().First(t => typeof(IMachine).IsAssignableFrom(t)
            && t.GetCustomAttribute<FriendlyNameAttribute>()?.Name == "MagLock One");
        var machine = (IMachine)Activator.CreateInstance(type);
        Console.WriteLine("{0}: crib type {1}, issue mode {2}", type.GetCustomAttribute<FriendlyNameAttribute>().Name,
            machine.CribType, machine.MachineIssueMode);

        // Both providers are set before Crib is assigned, the same order Host.CreateMachine keeps;
        // any other crib gets station 0 and no bins.
        MachineManager.GlobalManager.StationNumberProvider = c => c == crib ? station : 0;
        // The crib bins named on the command line become the machine's crib bins, so openall works
        // on exactly these.
        MachineManager.GlobalManager.CribBinProvider = c => c == crib ? bins.Keys : Enumerable.Empty<string>();
        machine.Crib = crib;
        Type settingsType = plugin.GetTypes().First(t => typeof(ISettingsHelper).IsAssignableFrom(t));
        // Default is a static property, so it is read with a null target.
        var helper = (ISettingsHelper)settingsType.GetProperty("Default").GetValue(null);
        // The same crib gives back the same settings object (MachineTests checks this), so the
        // port written next is the one the machine uses.
        ApplicationSettingsBase settings = helper.GetCribSettings(crib, type);
        // Written before Initialize; the value "debug" makes the jobs succeed without any serial
        // port.
        settings["ComPort"] = args[0];
        machine.Initialize();

        switch (args[3])
        {
            case "issue":
                // The quantity comes from the argument, and the current bin quantity is passed as
                // 0.
                Console.WriteLine("issue {0}: {1}", bin, ((IIssue)machine).Issue(bin, bins[bin], 0));
                break;
            case "return":
                Console.WriteLine("return {0}: {1}", bin, ((IReturn)machine).Return(bin, bins[bin]));
                break;
            case "adjust":
                Console.WriteLine("adjust {0} to {1}: {2}", bin, bins[bin], ((IAdjust)machine).Adjust(bin, bins[bin]));
                break;
            case "stock":
                // Prints what Stock returns, which for this machine holds only the entries of its
                // own crib.
                foreach (var opened in ((IStockable)machine).Stock(bins))
                {
                    Console.WriteLine("stocked {0}={1}", opened.Key, opened.Value);
                }
                break;
            case "status":
                Console.WriteLine("status {0}: {1}", bin, machine.HardwareInterface.QueryStatus(bin));
                break;
            case "openall":
                var openable = (IOpenable)machine.HardwareInterface;
                Console.WriteLine("openables: {0}", openable.NumberOfOpenables);
                Console.WriteLine("open all: {0}", openable.OpenAll());
                break;
            case "settings":
                foreach (SettingsProperty property in settings.Properties.Cast<SettingsProperty>().OrderBy(p => p.Name))
                {
                    // Hidden and masked settings are never printed.
                    if (!helper.IsBrowsable(property.Name) || helper.IsMasked(property.Name)) continue;
                    Console.WriteLine("{0} = {1}{2}", property.Name, settings[property.Name],
                        helper.IsReadOnly(property.Name) ? " (read-only)" : "");
                    // A null result means the setting takes a free value, as Timeout does, while
                    // ComPort lists the available ports.
                    var choices = ((IProvideSettingsChoices)helper).GetChoices(property.Name);
                    if (choices != null)
                    {
                        Console.WriteLine("  choices: {0}", String.Join(", ", choices.Select(c => c.Value)));
                    }
                }
                break;
        }
        machine.Dispose();
        return 0;
    }
}
