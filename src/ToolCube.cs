namespace ToolCubeMachine {
    using CommonResources;
    using System;
    using System.Linq;
    using ValviVik.ATR.Hardware;
    using ValviVik.ATR.Hardware.MachineSpecificBL;
    using ValviVik.ATR.MachineManagement.MachineSpecificBL;
    using ValviVik.ATR.MachineManagement.Hardware;
    using ValviVik.ATR.Data;
    using ValviVik.ATR.Controls;
    using Csla.WORMapper;
    
    #region Machine Code   

    /// <summary>
    /// Contains the main implementation of how a ToolCube is to behave when an
    /// issue is asked of the machine by the client.
    /// </summary>
    public class ToolCube : ValviVik.ATR.MachineManagement.IMachine, IDisposable, IAdjust, ICount, IIssue, IReturn, IRedo {

        #region Variables

        /// <summary>
        /// The local reference to the settings object for displaying
        /// and using the settings of the class given the Crib number
        /// </summary>
        private ToolCubeMachine.Properties.Settings _mySettings;
        
        /// <summary>
        /// The hardware interface specific for the tool crib
        /// </summary>
        private ToolCubeInterface _machineInterface;

        /// <summary>
        /// Whether the issue is a redo or not
        /// </summary>
        private bool _redo;

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor for the ToolCube tool crib class
        /// </summary>
        public ToolCube() {
            _machineInterface = new ToolCubeInterface();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Initializes the machine class, at startup of TCA
        /// </summary>
        public void Initialize() {
            try {
                // Settings are per crib, so Crib has to be set on the interface before Initialize
                // is called.
                _mySettings = Properties.Settings.Default.GetCribSettings(this.Crib, this.GetType()) as Properties.Settings;

                _machineInterface.Initialize();
            } catch(Exception ex) {
                // Bubble it out
                throw new Exception("This happened in ToolCube Initialization", ex);
            }
        }
        #endregion

        #region IMachine Members

        /// <summary>
        /// The hardware-specific interface to use for this machine class type
        /// </summary>
        public IMachineHardwareInterface HardwareInterface {
            get {
                return _machineInterface;
            }
            set {
                // The cast yields null for any other interface type, and later calls on
                // _machineInterface would then throw.
                _machineInterface = value as ToolCubeInterface;
            }
        }

        /// <summary>
        /// The crib number associated with this machine instance
        /// </summary>
        public int Crib {
            get {
                // The crib number is kept on the hardware interface, so it follows whichever
                // interface is assigned.
                return _machineInterface.Crib;
            }
            set {
                _machineInterface.Crib = value;
            }
        }

        /// <summary>
        /// This value defines whether countIssuing/ToolChange is being used during quantity/tool adjustment
        /// </summary>
		/// <value> IssueMode.CountIssue   - ToolChange is being used, or </value>
		/// <value> IssueMode.Issue        - Adjust tool quantity is being used </value>
        public IssueMode MachineIssueMode { get; private set; }

        /// <summary>
        /// Each tool crib type has it's own number
        /// </summary>
        public int CribType {
            get { return 20; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the instance of the machine class
        /// </summary>
        public void Dispose() {
            _machineInterface.Dispose();
        }

        #endregion

        #region IAdjust Members

        /// <summary>
        /// Adjusts the tool quantity; the machine does not track quantities so the adjustment always succeeds
        /// </summary>
        /// <param name="cribBin">Full CribBin # for the tool to be issued</param>
        /// <param name="newQuantity">The new qty to adjust the computer tool qty to</param>
        /// <returns>Whether the adjustment succeded or not</returns>
        public bool Adjust(string cribBin, int newQuantity) {
            // This machine doesn't know how many is in the drawer
            // so we can just assume that it has the number sent in
            return true;
        }

        #endregion

        #region IIssue Members

        /// <summary>
        /// Issues the specified crib bin.
        /// </summary>
        /// <param name="cribBin">The crib bin.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="currentBinQty">The current bin quantity.</param>
        /// <returns></returns>
        public bool Issue(string cribBin, int quantity, int currentBinQty) {
            MachineManager.OnLogEvent(this, "Prevending from ToolCube");
            // PreVend has to succeed before any packet is built; on failure the error is raised
            // and nothing opens.
            if(!_machineInterface.PreVend(cribBin)) {
                //We can't vend, just return false
                MachineManager.GlobalManager.OnMachineError(ATRMessage.Unable_to_vend_from_ToolCube, ATRMessage.Unable_to_vend_from_ToolCube_Either_a_drawer_is_open_andor_there_is_a_hardware_issue, new Exception("Unable to vend from toolcube"));
                return false;
            }

            // The cast assumes GetHardwareAddressFromCribBin returns a PacketBuilder; any other
            // type gives null and the next line throws.
            ToolCubeInterface.PacketBuilder packet = _machineInterface.GetHardwareAddressFromCribBin(cribBin) as ToolCubeInterface.PacketBuilder;
            // Redo has to be on the packet before the quantity step, because
            // CMCubeRealDrawerRealQuantity reads packet.Redo.
            packet.Redo = _redo;

            STATION station = WORMapperBusinessBase<STATION>.Get(cribBin);
            // Without a station there is no default quantity or capacity, so nothing is vended.
            if(station == null) return false;

            // Quantity available for the tool
            if(_mySettings.ExtendedCube) {
                // Extended mode passes the raw bin quantity through; the user chooses the quantity
                // later.
                packet.RealQuantity = currentBinQty;
            } else {
                // This may change packet.Drawer, so it has to run before ComputeRowColumn.
                CMCubeRealDrawerRealQuantity(packet, currentBinQty, station.EffectiveDefaultQty);
            }

            // Fill the row and column values
            packet.ComputeRowColumn();

            // A quantity of zero or less means a count or receive, not an issue.
            if(quantity > 0) {
                // Build the packet
                packet.ComputePosition(_mySettings, false, station.BinCapacity ?? 0, station.EffectiveDefaultQty, quantity);
            } else {
                packet.VendForCountOrReceive = true;
                // We are probably counting or receiving, find out what drawer to open
                if(packet.Groups > 1) {
                    // If the prompt is cancelled, the packet keeps the drawer already set.
                    int drawer = 1;
                    // The group has > 1 drawer, we need/can display which one we want to open
                    if(UiUtilities.GetQuantity(0, out drawer, ATRMessage.Enter_group_drawer_index)) {
                        // Check for lowerbound and upperbound
                        if(drawer < 1) drawer = 1;
                        if(drawer > packet.Groups) drawer = packet.Groups;
                        // Decrement the drawer by 1 since we want to use as an offset
                        drawer--;
                        // The drawer number in the bin code's second dash field is the group's
                        // first drawer; the zero-based index entered above is added to it.
                        // Example: bin "5-3" with entry 2 opens drawer 4.
                        int drawerNum = 0;
                        // Get the real drawer from the crib bin code
                        string[] stationSplit = cribBin.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                        // If that field is not a number, the drawer stays unchanged, but the row
                        // and column are still recomputed.
                        if(stationSplit.Length > 1 && int.TryParse(stationSplit[1], out drawerNum)) {
                            // increment the drawer by the offset
                            packet.Drawer = drawerNum + drawer;
                        }
                        // Recompute col/row since drawer changed
                        packet.ComputeRowColumn();
                    }
                }
            }

            // The result of the vend is the result of the issue.
            return (bool)_machineInterface.VendSelection(packet);
        }

        #endregion
            
        /// <summary>
        /// Modifies the Remaining and Used fields before building the packet if required by this machine
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="binQuantity"></param>
        /// <param name="defaultQty"></param>
        private void CMCubeRealDrawerRealQuantity(ToolCubeInterface.PacketBuilder packet, int binQuantity, int defaultQty) {

            // have to do a divide and stay in integers, or we'll end up with 84.00000001
            int compartmentsNeeded = binQuantity / defaultQty;
            
            // Offset from the packet's starting drawer; it ends clamped to zero or above, but no
            // upper clamp against Groups happens here.
            int drawerOffset;
            int fullDrawersNeeded;

            // cannot request more than all compartments in all drawers
            if(compartmentsNeeded > (packet.Groups * packet.CompartmentsUsed)) {
                // Clamping keeps the drawer offset inside the group. A defaultQty of 0 would
                // already have thrown DivideByZeroException on the division above.
                compartmentsNeeded = (packet.Groups * packet.CompartmentsUsed);
            }

            // if we need 0 compartments, we are empty, normal updates will prevent
            // the drawer from ever opening
            
            int emptyRemainder = compartmentsNeeded % packet.CompartmentsUsed;
            // Integer division counts the full drawers. Example: 7 needed with 3 per drawer gives
            // 2, not 2.33.
            fullDrawersNeeded = compartmentsNeeded / packet.CompartmentsUsed;

            // Example with defaultQty 5, CompartmentsUsed 3, Groups 2 and binQuantity 35: 7
            // compartments, remainder 1 and 2 full drawers, so the drawer offset is 2 and
            // RealQuantity is 5.
            if(emptyRemainder > 0) {
                // used a partial compartment
                drawerOffset = fullDrawersNeeded;
            } else {
                // used zero partial compartments, can release extra drawer
                drawerOffset = fullDrawersNeeded - 1;
            }

            // we are a redo, our remainder is 0, but we can open another group/drawer
            // remainder 1 = we're 1 step into this new drawer
            // remainder 2 = we're 2 steps into this new drawer
            if(packet.Redo && emptyRemainder == 0 && fullDrawersNeeded < packet.Groups) {
                // A redo with an exact fill steps one drawer further while a later drawer still
                // exists in the group, so the next, empty drawer is the one shown.
                drawerOffset += 1;
            }

            // we cannot open a negative drawer
            if(drawerOffset < 0) {
                // With binQuantity below defaultQty, compartmentsNeeded is 0 and the offset would
                // be -1 here.
                drawerOffset = 0;
            }

            // Change the drawer so it opens more than one drawer
            // either check or redo
            packet.Drawer = packet.Drawer + drawerOffset;

            if(emptyRemainder > 0) {
                // Only the partly used drawer's compartments are exposed, in whole multiples of
                // defaultQty. Example: remainder 2 with defaultQty 5 gives 10.
                packet.RealQuantity = emptyRemainder * defaultQty;
            } else if(packet.Redo && (fullDrawersNeeded < packet.Groups)) {
                // check, always show no compartments to exclude
                // receive, always show no compartments to include
                packet.RealQuantity = 0;
            } else {
                // A full drawer shows every compartment it uses. Example: 3 compartments with
                // defaultQty 5 gives 15.
                packet.RealQuantity = packet.CompartmentsUsed * defaultQty;
            }
        }

        /// <summary>
        /// Determines what quantity to use for the vend packet if the machine class wants to display
        /// an 'User enters issue quantity at computer' button.
        /// </summary>
        /// <param name="cribBin">The just issued CribBin</param>
        /// <returns>If this new button will be available to the user after the Issue() function completes</returns>
        public bool UserChoosesIssueQuantity(string cribBin) {
            string bin = ValviVik.ATR.MachineManagement.Utilities.BinOf(cribBin);
            // If true the user can issue a quantity
            bool enabled = false;

            if(_mySettings.ExtendedCube) {
                enabled = true;
            } else {
                int drawer = 0;
                string[] split = bin.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                // The button is offered only when the third dash field of the bin is drawer 1 and
                // the bin is not marked as grouped, meaning a fourth field that starts with 'G'.
                if(split.Length > 2 && int.TryParse(split[2], out drawer) && drawer == 1) {
                    if(split.Length < 4 || string.IsNullOrEmpty(split[3]) || split[3][0] != 'G') enabled = true;
                }
            }

            return enabled;
        }

        /// <summary>
        /// Return a tool issued to the tool crib machine
        /// </summary>
        /// <param name="bin">Full CribBin # for the tool to be returned</param>
        /// <param name="returnQuantity">Quantity to return to the tool crib drawer</param>
        /// <returns>Success of the return</returns>
        public bool Return(string bin, int returnQuantity) {
            STATION sBin = WORMapperBusinessBase<STATION>.Get(bin);
            if(sBin != null) {
                // The shared _redo flag is read by Issue. It is reset even when Issue throws, so
                // the next issue does not run as a redo.
                _redo = true;
                // A null bin quantity counts as 0.
                try {
                    return Issue(bin, returnQuantity, sBin.BinQuantity ?? 0);
                } finally {
                    _redo = false;
                }
            } else {
                return false;
            }
        }

        /// <summary>
        /// Redo an issued tool in the tool crib
        /// </summary>
        /// <param name="cribBin">Full CribBin # for the tool to be redone</param>
        /// <returns>Success of the redo</returns>
        public bool Redo(string cribBin) {
            STATION sBin = WORMapperBusinessBase<STATION>.Get(cribBin);
            if(sBin != null) {
                _redo = true;
                // A redo always requests quantity 1, which takes the issue path rather than
                // count/receive.
                try {
                    return Issue(cribBin, 1, sBin.BinQuantity ?? 0);
                } finally {
                    _redo = false;
                }
            } else {
                return false;
            }
        }

    }
    #endregion // Class
}
