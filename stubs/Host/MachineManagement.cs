// Stand-in for the tool-crib host program: its machine manager and the machine interfaces.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.Hardware.MachineSpecificBL;

namespace ValviVik.ATR.MachineManagement
{
    /// <summary>
    /// The host's calls to a machine class.
    /// </summary>
    public interface IMachine
    {
        IMachineHardwareInterface HardwareInterface { get; set; }
        int Crib { get; set; }
        IssueMode MachineIssueMode { get; }
        int CribType { get; }
        void Initialize();
    }

    public static class Utilities
    {
        /// <summary>
        /// The bin part of a crib-bin: the text after the first '-'.
        /// </summary>
        public static string BinOf(string cribBin)
        {
            return cribBin.Substring(cribBin.IndexOf('-') + 1);
        }

        /// <summary>
        /// The serial ports of this computer, as choices for a port setting.
        /// </summary>
        public static IEnumerable<SettingChoice> GetAvailableComPorts()
        {
            return SerialPort.GetPortNames().Select(name => new SettingChoice(name)).ToList();
        }
    }
}

namespace ValviVik.ATR.MachineManagement.MachineSpecificBL
{
    public interface IAdjust
    {
        bool Adjust(string cribBin, int newQuantity);
    }

    public interface IIssue
    {
        bool Issue(string cribBin, int quantity, int currentBinQty);
        bool UserChoosesIssueQuantity(string cribBin);
    }

    /// <summary>
    /// Counting goes through IIssue.Issue with quantity 0.
    /// </summary>
    public interface ICount
    {
    }

    public interface IReturn
    {
        bool Return(string bin, int returnQuantity);
    }

    public interface IRedo
    {
        bool Redo(string cribBin);
    }
}

namespace ValviVik.ATR.MachineManagement.Hardware
{
    /// <summary>
    /// The host's manager of its machines: logging, errors shown to the user, and the board's
    /// station number of each crib.
    /// </summary>
    public class MachineManager
    {
        private static readonly MachineManager _globalManager = new MachineManager();

        public static MachineManager GlobalManager
        {
            get { return _globalManager; }
        }

        /// <summary>
        /// The board's station number for a crib, set by the host.
        /// </summary>
        public Func<int, int> StationNumberProvider { get; set; }

        public static void OnLogEvent(object sender, string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args), sender.GetType().Name);
        }

        public void OnMachineError(string message, Exception e)
        {
            Console.WriteLine("Machine error: {0} ({1})", message, e.Message);
        }

        public void OnMachineError(string message, string details, Exception e)
        {
            Console.WriteLine("Machine error: {0}: {1} ({2})", message, details, e.Message);
        }
    }
}
