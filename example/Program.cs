// Does the host's part: sets up the ToolCube plug-in for one crib, then calls it for one command a
// line of standard input. Usage: Example <ComPort or DEBUG> [crib] [station]
using System;
using System.Configuration;
using System.Linq;
using ToolCubeMachine;
using ValviVik.ATR.Data;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.MachineManagement.Hardware;

const string Usage = "usage: station <crib-bin> <binQty> <defaultQty> <capacity> [description] | issue <crib-bin> <quantity> | count <crib-bin> | return <crib-bin> <quantity> | redo <crib-bin> | adjust <crib-bin> <quantity> | choose <crib-bin> | status <crib-bin> | reset | settings | set <name> <value>";

// Crib and station default to 1. These parses sit outside the try below, so a non-numeric argument
// ends the program with a FormatException.
int crib = args.Length > 1 ? int.Parse(args[1]) : 1;
int station = args.Length > 2 ? int.Parse(args[2]) : 1;
// The plug-in asks this delegate for its crib's station number. It ignores the crib and answers
// the command-line station for every crib.
MachineManager.GlobalManager.StationNumberProvider = c => station;
using ToolCube cube = new ToolCube { Crib = crib };
ToolCubeMachine.Properties.Settings settings = (ToolCubeMachine.Properties.Settings)ToolCubeMachine.Properties.Settings.Default.GetCribSettings(crib, typeof(ToolCube));
// ComPort is set on the crib's settings before Initialize, the same order the tests' Rig keeps.
// With DEBUG the tests expect issues to succeed without any packet sent.
settings.ComPort = args.Length > 0 ? args[0] : "DEBUG";
cube.Initialize();

string line;
while ((line = Console.ReadLine()) != null)
{
    // Runs of spaces give no empty fields, and a blank line is skipped.
    string[] f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (f.Length == 0) continue;
    try
    {
        Console.WriteLine(Run(f));
    }
    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is SettingsPropertyNotFoundException)
    {
        // A missing field (IndexOutOfRangeException), a text that int.Parse or Convert.ChangeType
        // cannot read (FormatException) or an unknown setting name prints the usage. Any other
        // exception prints its message, and the loop goes on.
        Console.WriteLine(Usage);
    }
    catch (Exception e)
    {
        Console.WriteLine("failed: {0}", e.Message);
    }
}

object Run(string[] f)
{
    // The bin's stored quantity is passed to Issue as the current quantity; it is 0 when there is
    // no second field, no record or no BinQuantity. Example: after "station 1-5-2-3 20 5 30",
    // "issue 1-5-2-3 2" calls Issue("1-5-2-3", 2, 20).
    int binQuantity = f.Length > 1 ? STATION.Get(f[1])?.BinQuantity ?? 0 : 0;
    switch (f[0])
    {
        case "station":
            // Fields 2 to 4 must be integers, and every field after them is joined with single
            // spaces into the description.
            STATION.Put(f[1], new STATION { BinQuantity = int.Parse(f[2]), EffectiveDefaultQty = int.Parse(f[3]), BinCapacity = int.Parse(f[4]), Description1 = string.Join(" ", f.Skip(5)) });
            return "stored " + f[1];
        case "issue": return cube.Issue(f[1], int.Parse(f[2]), binQuantity);
        // A count is an issue of quantity 0.
        case "count": return cube.Issue(f[1], 0, binQuantity);
        case "return": return cube.Return(f[1], int.Parse(f[2]));
        case "redo": return cube.Redo(f[1]);
        case "adjust": return cube.Adjust(f[1], int.Parse(f[2]));
        case "choose": return cube.UserChoosesIssueQuantity(f[1]);
        case "status": return cube.HardwareInterface.QueryStatus(f[1]);
        case "reset": return ((IResetController)cube.HardwareInterface).ResetControllerBoard();
        case "settings":
            return string.Join(Environment.NewLine, settings.Properties.Cast<SettingsProperty>().OrderBy(p => p.Name).Select(p =>
                string.Format("{0} = {1}{2}{3} category '{4}'", p.Name, settings[p.Name], settings.IsBrowsable(p.Name) ? " browsable" : "",
                    settings.IsReadOnly(p.Name) ? " read-only" : "", settings.GetCategory(p.Name)))
                .Append("ComPort choices: " + string.Join(" ", settings.GetChoices("ComPort").Select(c => c.Value))));
        case "set":
            if (settings.IsReadOnly(f[1])) return f[1] + " is read-only";
            // The text is converted to the type of the setting's current value, so "set SpeedBump
            // 9" stores the int 9.
            settings[f[1]] = Convert.ChangeType(f[2], settings[f[1]].GetType());
            return f[1] + " = " + settings[f[1]];
    }
    return Usage;
}
