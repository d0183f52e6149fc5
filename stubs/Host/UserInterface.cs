// Stand-in for the tool-crib host program: its number prompt and its event log.
using System;
using ValviVik.PrireZa.Data;

namespace ValviVik.ATR.Controls
{
    public static class UiUtilities
    {
        /// <summary>
        /// Asks the user for a number. An empty or non-numeric answer is a cancel.
        /// </summary>
        public static bool GetQuantity(int initial, out int value, string prompt)
        {
            Console.WriteLine("{0} [{1}]:", prompt, initial);
            return int.TryParse(Console.ReadLine(), out value);
        }
    }
}

namespace ValviVik.ATR.BOL
{
    public class ATRLiteManager
    {
        private static readonly ATRLiteManager _global = new ATRLiteManager();

        public static ATRLiteManager Global
        {
            get { return _global; }
        }

        /// <summary>
        /// The employee signed in at the host.
        /// </summary>
        public string CurrentEmployee { get; set; }
    }

    public static class EventLogger
    {
        public static void Log(string message, EventLogTypes type, string source, string employee)
        {
            Console.WriteLine("Event log {0} [{1}] {2}: {3}", type, source, employee, message);
        }
    }
}

namespace ValviVik.PrireZa.BOL.Properties
{
    public static class Resources
    {
        /// <summary>
        /// Takes the crib {0}, the crib-bin {1} and the bin's description {2}.
        /// </summary>
        public const string IDS_SAFETYERRORTRANSACTIONRECORDEDTHEPRODUCTWASNOTRECEIVED = "Safety error in crib {0}, bin {1} ({2}): the transaction was recorded but the product was not received.";
    }
}
