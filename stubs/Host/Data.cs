// Stand-in for the tool-crib host program: its database records, kept in memory.
using System.Collections.Generic;

namespace Csla.WORMapper
{
    /// <summary>
    /// The host's database access for a record type: records kept in memory by crib-bin.
    /// </summary>
    public class WORMapperBusinessBase<T> where T : WORMapperBusinessBase<T>
    {
        private static readonly Dictionary<string, T> _records = new Dictionary<string, T>();

        /// <summary>
        /// Returns the record of the crib-bin, or null when there is none.
        /// </summary>
        public static T Get(string cribBin)
        {
            T record;
            return _records.TryGetValue(cribBin, out record) ? record : null;
        }

        /// <summary>
        /// Puts the record of the crib-bin in the store, as the host's database would hold it.
        /// </summary>
        public static void Put(string cribBin, T record)
        {
            _records[cribBin] = record;
        }
    }
}

namespace ValviVik.ATR.Data
{
    /// <summary>
    /// The host's record of one bin.
    /// </summary>
    public class STATION : Csla.WORMapper.WORMapperBusinessBase<STATION>
    {
        public int EffectiveDefaultQty { get; set; }
        public int? BinCapacity { get; set; }
        public int? BinQuantity { get; set; }
        public string Description1 { get; set; }
    }
}

namespace ValviVik.PrireZa.Data
{
    /// <summary>
    /// The kinds of entries in the host's event log.
    /// </summary>
    public enum EventLogTypes
    {
        Warning
    }
}
