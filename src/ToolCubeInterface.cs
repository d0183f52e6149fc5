using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;

using CommonResources;
using ValviVik.ATR.MachineManagement.Hardware;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.Data;
using ValviVik.ATR.BOL;
using ValviVik.PrireZa.BOL;
using ValviVik.PrireZa.Data;

namespace ToolCubeMachine
{		/// <summary>
    /// Implementation of ToolCube Machine interface.
    /// </summary>
    public class ToolCubeInterface : IMachineHardwareInterface, IShowCheckoutItems, IVendSelection, ISpeedBump, IResetController
    {
        #region local variables
        private SerialPort _myPort;
        /// <summary>
        /// User settings for the ToolCube Cribs.
        /// </summary>
        private Properties.Settings _mySettings;
        private bool _countOrReceiveMode = false;
        #endregion

        #region Public parameters
        /// <summary>
        /// Gets or Sets the Crib number for the Crib control.
        /// </summary>
        public int Crib { get; set; }

        #endregion

        #region IMachineHardwareInterface Members

        /// <summary>
        /// Event called when status is reported.
        /// </summary>
        public event HardwareEventHandler ReportStatus;
        
        #endregion

        #region methods

        /// <summary>
        /// Initialize the ToolCube Machiner. (See IMachineHardwareInterface)
        /// </summary>
        public void Initialize()
        {
            _mySettings = (Properties.Settings)Properties.Settings.Default.GetCribSettings(Crib, typeof(ToolCube));
            Station = MachineManager.GlobalManager.StationNumberProvider(Crib);
            if (!IsDebug)
            {
                _myPort = new SerialPort(_mySettings.ComPort, 9600, Parity.None, 8, StopBits.One);
            }
        }

        /// <summary>
        /// Returns true if this is NoMachine mode.
        /// </summary>
        public Boolean IsDebug
        {
            get
            {
                return (_mySettings.ComPort.Equals("DEBUG", StringComparison.CurrentCultureIgnoreCase));
            }
        }

        /// <summary>
        /// The station number within the current crib.
        /// </summary>
        public Int32 Station { get; private set; }

        /// <summary>
        /// Builds and sends the 'S' status request and returns the flags byte from the reply. The
        /// packet layout is shared by every command: STX, two address bytes of 0x30, station byte,
        /// command letter, two data bytes, two check bytes, ETX. All 20 bytes of the buffer are
        /// written, so the ten bytes after ETX go out as zeros.
        /// </summary>
        private ToolCubeInterface.CubeFlags GetStatus()
        {
//W23CK56782LCK
            byte[] buff = new byte[20];
//STX
            buff[0] = 0x02;
//W2 //AddressID (All ones (0xFF) reserved for broadcast, All 0’s (0x00) for all controllers boards to send status)
            buff[1] = 0x30;
            buff[2] = 0x30;
//#
            buff[3] = (byte)(0x80 + Station);
//O
            buff[4] = (byte)'S';
//3K
            buff[5] = 0xFF;
            buff[6] = 0xFF;

//56
            Int32 sum = buff[1] + buff[2] + buff[3] + buff[4] + buff[5] + buff[6];
            buff[7] = (byte)(sum | 0xF0);
            buff[8] = (byte)(sum | 0x0F);
//ETX
            buff[9] = 0x03;
//L
            CubeFlags status;
            // A status reply is required here. SerialSend keeps reading until a byte follows the
            // 0x06 acknowledge.
            this.SerialSend(buff, waitForStatus: true, status: out status);
            return status;
        }

        /// <summary>
        /// QueryStatus Polls the ToolCube machine to determine its current status. (See IMachineHardwareInterface)
        /// </summary>
        /// <param name="cribBin">Physical bin to focus status on.</param>
        /// <returns>The Status</returns>
        public HardwareStatus QueryStatus(String cribBin)
        {
            // Step 1: Focus the Status
            PacketBuilder snd;
            // Homing is done only when a bin is given. A bad bin code gives null, and the status
            // is then read without homing.
            if (!string.IsNullOrEmpty(cribBin))
            {
                snd = this.GetHardwareAddressFromCribBin(cribBin) as PacketBuilder;
                if (snd != null) HomeMotor(snd);
            }

            // Step 2: Get the status
            CubeFlags status = this.GetStatus();
            // Success needs a good status, no vend in progress and the home bit set. Any other
            // good status is reported as an open drawer.
            Boolean goodStatus = StatusOk(status);
            if(goodStatus)
            {
                if((status & CubeFlags.VendInProgress) != CubeFlags.VendInProgress && (status & CubeFlags.HomePosition) != CubeFlags.NoFlags)
                    return HardwareStatus.Success;
                else
                    return HardwareStatus.DrawerIsOpen;

            }

            // Reached when the board is not Active or reports HomeNotDetected or SpeedFault.
            return HardwareStatus.RequestHasFailed;
        }

        /// <summary>
        /// Disposes the resources used by this provider (See IMachineHardwareInterface)
        /// </summary>
        public void Dispose()
        {
            if (_myPort != null)
            {
                _myPort.Close();
                _myPort.Dispose();
            }
        }

        /// <summary>
        /// VendSelection Activates the vending process on the machine with indicated hardware address. (See IMachineHardwareInterface)
        /// </summary>
        /// <param name="hardwareAddress">hardware address determined by GetHardwareAddressFromCribBin</param>
        /// <returns>True if all went good, false otherwise</returns>
        public object VendSelection(object hardwareAddress)
        {
            // Anything that is not a PacketBuilder skips both packets, but the status polling and
            // error reporting below still run.
            PacketBuilder first = hardwareAddress as PacketBuilder;
            Boolean result = false;
            if (first != null)
            {
                // The 'H' speed-limit packet must be accepted before the vend packet is sent. If
                // it is not, no vend packet goes out.
                result = (Boolean)SetSpeedBump(first);
                if (result == true)
                {
//W23CC5678)2LCC
                    byte[] buff = new byte[20];
//STX
                    buff[0] = 0x02;
//W2 //(All ones (FF) reserved for broadcast, All 0’s (00) for all controllers boards to send status)
                    buff[1] = 0x30;
                    buff[2] = 0x30;
//#
                    buff[3] = (byte)(0x80 + Station);
//O
                    buff[4] = (byte)(first.VendForCountOrReceive?'O':'V');
//3C
                    buff[5] = (byte)(0x80 + (first.Row * 16) + first.Column);
//C5
                    buff[6] = (byte)(first.VendForCountOrReceive ? 0xFF : (0x80 + first.Position));
//678
                    Int32 sum = buff[1] + buff[2] + buff[3] + buff[4] + buff[5] + buff[6];
                    buff[7] = (byte)(sum | 0xF0);
                    buff[8] = (byte)(sum | 0x0F);
//ETX
                    buff[9] = 0x03;

                    // Remembered until ResetControllerBoard clears it.
                    _countOrReceiveMode = first.VendForCountOrReceive;


                    CubeFlags sendStatus;
                    result = this.SerialSend(buff, waitForStatus: false, status: out sendStatus);
                }
            }

            DateTime start = DateTime.Now;
            TimeSpan duration;

            // Polling starts here whether or not the vend packet was sent or accepted.
            CubeFlags status = this.GetStatus();

            // We loop to wait for the opening and object picking up to finish
            if (StatusOk(status))
            {
                // The loop ends when VendComplete is seen, when VendInProgress clears, or when the
                // status stops being good. It has no exit of its own on elapsed time.
                while (StatusOk(status) && (status & CubeFlags.VendInProgress) == CubeFlags.VendInProgress)
                {
                    if ((status & CubeFlags.VendComplete) == CubeFlags.VendComplete)
                        break;
                    duration = DateTime.Now.Subtract(start);
                    // After LockDrawer seconds the board is reset on every further pass. Polling
                    // then continues.
                    if (duration.TotalSeconds > _mySettings.LockDrawer)
                        this.ResetControllerBoard();

                    status = this.GetStatus();
                }
                // A vend whose packets were accepted and that ends on a good status counts as
                // success, even without VendComplete.
                result = result && StatusOk(status);
            }
            else
                result = false;

            if (!result)
            {
                Exception error = new Exception("Error vending from bin");
                // The error is chosen by priority. A missing Active bit is treated as lost
                // communication, then speed fault, then jam, then unspecified.
                if ((status & CubeFlags.Active) != CubeFlags.Active) 
                {
                    MachineManager.GlobalManager.OnMachineError(ATRMessage.Error_vending_from_bin_1,
                        ATRMessage.Communication_error_Unable_to_communicate_with_ToolCube, error);
                }
                else if ((status & CubeFlags.SpeedFault) == CubeFlags.SpeedFault) //fault
                {
                    MachineManager.GlobalManager.OnMachineError(ATRMessage.Error_vending_from_bin_Press_REDO_to_try_again,
                        ATRMessage.Speed_Fault_The_drawer_was_opened_too_quickly, error);

                    // On a speed fault the result is true, so the caller treats the transaction as
                    // done. Only the warning below records that no product was received.
                    result = true; // used for VendResult only: This is really an error but ToolCube returns true on Accept.
                    
                    // Log the event
                    
                    string description = string.Empty;
                    // STATION.Get is keyed by the crib-bin. When it finds nothing, the logged
                    // description stays empty.
                    STATION station = first == null ? null : STATION.Get(first.CribBin);
                    if (station != null)
                    {
                        description = station.Description1;
                    }


                    string message = string.Format(ValviVik.PrireZa.BOL.Properties.Resources.IDS_SAFETYERRORTRANSACTIONRECORDEDTHEPRODUCTWASNOTRECEIVED, Crib, first?.CribBin, description);
                    ValviVik.ATR.BOL.EventLogger.Log(message, ValviVik.PrireZa.Data.EventLogTypes.Warning, "TOOLCUBE", ATRLiteManager.Global.CurrentEmployee); //EL
                }
                else if ((status & CubeFlags.PossibleJam) != CubeFlags.NoFlags) //possible jam
                {
                    MachineManager.GlobalManager.OnMachineError(ATRMessage.Error_vending_from_bin, 
                        ATRMessage.Possible_Jam_encountered_in_ToolCube_vending_process, error);
                }
                else
                {
                    MachineManager.GlobalManager.OnMachineError(ATRMessage.Error_vending_from_bin, 
                        ATRMessage.Unspecified_error_in_vending_process_Please_check_communication_ports_cables_and_drawer_hardware, error);
                }

                // Every failed vend ends with a reset. When ResetAfterAllOpens is set, a second
                // reset follows, because that reset also runs after successful vends.
                ResetControllerBoard();
            }

            if (_mySettings.ResetAfterAllOpens)
            {
                ResetControllerBoard();
            }


            return result;
        }

        /// <summary>
        /// Good status means the Active bit is set and neither HomeNotDetected nor SpeedFault is
        /// set. The other bits are ignored.
        /// </summary>
        private static Boolean StatusOk(CubeFlags status)
        {
            CubeFlags error = CubeFlags.HomeNotDetected | CubeFlags.SpeedFault;
            return (status & CubeFlags.Active) == CubeFlags.Active && (status & error) == CubeFlags.NoFlags;
        }

        /// <summary>
        /// These are the bits of the status byte in the board's reply. NoFlags is returned when no
        /// reply status was read.
        /// </summary>
        [Flags]
        private enum CubeFlags : byte
        {
            NoFlags = 0x00,
            HomePosition = 0x01,
            HomeNotDetected = 0x02,
            VendComplete = 0x04,
            VendInProgress = 0x08,
            SpeedFault = 0x10,
            PossibleJam = 0x00,
            Active = 0x80
        }

        /// <summary>
        /// These are reporting codes, separate from the reply bits in CubeFlags.
        /// </summary>
        public enum CubeStatus : byte
        {
            SpeedFault = 0x00,
            VendComplete = 0x01,
            VendInProcess = 0x02,
            PossibleJam = 0x03,
            DrawerOpen = 0x04,
            CommunicationError = 0x05
        }

        /// <summary>
        /// Opens the port if needed, writes the packet, collects the reply, then closes the port,
        /// so every command opens and closes the port once. In debug mode nothing is sent and the
        /// result is always true.
        /// </summary>
        private Boolean SerialSend(byte[] buffer, Boolean waitForStatus, out CubeFlags status)
        {
            // Byte 4 is the command letter, so the log shows S, V, O, H or R.
            MachineManager.OnLogEvent(this, "Sending {0} command to board", (char)buffer[4]);
            status = CubeFlags.NoFlags;
            if (IsDebug)
            {
                status = CubeFlags.Active | CubeFlags.HomePosition | CubeFlags.VendComplete;
                return true;
            }

            // Initialize must have created the port. In debug mode this line is never reached.
            if (!_myPort.IsOpen) _myPort.Open();

            const Int32 maxTries = 5;
            const Int32 sleepDurationMs = 100;
            // One read budget for the whole call, not per try. 1000 polls of at least 10 ms give
            // about 10 seconds before the reply is given up.
            Int32 maxRetries = 1000;


            Boolean result = false;
            // Only a failed Write leads to another try, up to 5 in all. Once a write succeeds, the
            // loop is left after one read attempt.
            for (Int32 tries = 0; tries < maxTries; tries++)
            {
                String ex = string.Empty;
                try
                {
                    this._myPort.Write(buffer, 0, buffer.Length);
                    result = true;
                }
                catch (Exception e)
                {
                    ex = string.Format("{0}\r\n{1}", e.Message, e.StackTrace);
                    result = false;
                }

                if(result == true)
                {
                    result = false;


                    List<byte> recvBuf = new List<byte>();
                    // The board gets 100 ms to answer before the first read.
                    Thread.Sleep(sleepDurationMs);
                    // Reading continues until the first byte is the 0x06 acknowledge. When a
                    // status is wanted, it also continues until more than one byte has arrived and
                    // the last byte is neither 0x00 nor 0x06.
                    while ((recvBuf.Count < 1 || recvBuf[0] != 0x06 ||
                            (waitForStatus && (recvBuf.Count <= 1 ||
                                                recvBuf.Last() == 0x00 ||
                                                recvBuf.Last() == 0x06))) && maxRetries > 0)
                    {
                        while (this._myPort.BytesToRead > 0)
                        {
                            recvBuf.Add((byte)this._myPort.ReadByte());
                        }
                        Thread.Sleep(10);
                        maxRetries--;
                    }

                    byte[] recvArray = recvBuf.ToArray();
                    StringBuilder sb = new StringBuilder();
                    foreach (byte p in recvArray)
                    {
                        sb.AppendFormat("{0:x2}", p);
                    }

                    MachineManager.OnLogEvent(this, "Received from ToolCube: {0}", sb.ToString());



                    // Success needs the budget not used up, a leading 0x06, and, when a status is
                    // wanted, at least one byte after it.
                    result = (maxRetries > 0 && recvArray.Length > 0 && recvArray[0] == 0x06 &&
                                (waitForStatus ? recvArray.Length > 1 : true));
                    if (recvArray.Length < 2) break;

                    // When the byte after the acknowledge is 0xFF or 0x00, the byte after that is
                    // taken as the status if present. A reply of 06 00 91, for example, gives
                    // flags 0x91.
                    byte tempStatus = recvArray[1];
                    if (tempStatus == 0xFF || tempStatus == 0x00)
                    {
                        if (recvArray.Length > 2) tempStatus = recvArray[2];
                    }
                    CubeFlags s = (CubeFlags)tempStatus;
                    MachineManager.OnLogEvent(this, "Received from ToolCube: {0}", s.ToString());
                    status = s;
                    break;


                }
                if (!string.IsNullOrEmpty(ex))
                {
                    MachineManager.OnLogEvent(this, "Error: {0}", ex);
                }
            }

            _myPort.Close();

            return result;
        }

        /// <summary>
        /// GetHardwareAddressFromCribBin Determines a hardware address from a given crib-bin. (See IMachineHardwareInterface)
        /// </summary>
        /// <param name="cribBin">The Crib-Bin</param>
        /// <returns>A hardware address determined from given Crib-Bin</returns>
        public object GetHardwareAddressFromCribBin(String cribBin)
        {
            // The bin part is split on '-'. The fields are drawer, then depth, compartments used,
            // and a group field starting with G. The missing trailing fields keep the settings
            // defaults.
            string theBin = Utilities.BinOf(cribBin);
            string[] tokens = theBin.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            int tokenCount = tokens.Length;

            int groups = 1;
            int depth = this._mySettings.MinDepth;
            int compartmentsUsed = this._mySettings.MaxCompartments;
            int drawer = 0;
            // A drawer number is required. It is the only field without a default.
            if (!int.TryParse(tokens[0], out drawer))
            {
                Error(string.Format("Unable to open bin {0}", cribBin), 
                    string.Format("Unable to parse drawer number from bin {0}\r\n" +
                    "The expected format of the crib-bin is:\r\n" +
                    "[W]-[X]-[Y]-[Z]\r\n" +
                    "Where 'W' is the Crib, 'X' is the drawer number,\r\n" +
                    "'Y' is the drawer depth and 'Z' is the compartments used\r\n" +
                    "In {0}, there is no valid drawer number.", cribBin), new Exception("Error parsing crib-bin"));
                return null;
            }

            if (tokenCount > 1 && !int.TryParse(tokens[1], out depth))
            {
                Error(string.Format("Unable to open bin {0}", cribBin), 
                    string.Format("Unable to parse drawer number from bin {0}\r\n" +
                    "The expected format of the crib-bin is:\r\n" +
                    "[W]-[X]-[Y]-[Z]\r\n" +
                    "Where 'W' is the Crib, 'X' is the drawer number,\r\n" +
                    "'Y' is the drawer depth and 'Z' is the compartments used\r\n" +
                    "In {0}, the drawer depth is invalid.", cribBin), new Exception("Error parsing crib-bin"));
                return null;
            }

            if (tokenCount > 2 && !int.TryParse(tokens[2], out compartmentsUsed))
            {
                Error(string.Format("Unable to open bin {0}", cribBin), 
                    string.Format("Unable to parse drawer number from bin {0}\r\n" +
                    "The expected format of the crib-bin is:\r\n" +
                    "[W]-[X]-[Y]-[Z]\r\n" +
                    "Where 'W' is the Crib, 'X' is the drawer number,\r\n" +
                    "'Y' is the drawer depth and 'Z' is the compartments used\r\n" +
                    "In {0}, the specified value for compartments used is invalid.", cribBin), new Exception("Error parsing crib-bin"));
                return null;
            }

            // Applies only when the fourth field starts with G, such as "G2". When the number
            // after G does not parse, TryParse leaves groups at 0.
            if (tokenCount > 3 && tokens[3].ToUpper().StartsWith("G"))
            {
                // Parse groups
                int.TryParse(tokens[3].Substring(1), out groups);
            }

            
            // Depth is capped at MaxCompartments.
            if (depth > this._mySettings.MaxCompartments)
                depth = this._mySettings.MaxCompartments;

            // Depth times compartments used must fit in MaxCompartments. With 10 compartments,
            // depth 3 and 4 used, 12 exceeds 10, so 10 / 3 = 3 are used.
            if (depth * compartmentsUsed > this._mySettings.MaxCompartments)
            {
                compartmentsUsed = _mySettings.MaxCompartments / depth;
            }


            // Row, Column and Position are not set here. HomeMotor computes Row and Column.
            // ComputePosition sets Position.
            PacketBuilder retVal = new PacketBuilder(cribBin)
                                       {
                                           Drawer = drawer,
                                           Groups = groups,
                                           CompartmentsUsed = compartmentsUsed,
                                           Depth = depth,
                                       };
            return retVal;
        }

        /// <summary>
        /// Determines the current status of a given bin and updates the display. (See IMachineHardwareInterface)
        /// </summary>
        /// <param name="cribBin">crib-bin to check status on.</param>
        public void FocusStatusOnDrawer(String cribBin)
        {
            // The board is reset before homing, so any pending vend or count mode is cleared
            // first.
            ResetControllerBoard();
            PacketBuilder hw = this.GetHardwareAddressFromCribBin(cribBin) as PacketBuilder;
            if (hw != null) HomeMotor(hw);
        }

        /// <summary>
        /// Determines if the ToolCube drawer is closed and can be used. (See IMachineHardwareInterface)
        /// </summary>
        /// <param name="cribBin"></param>
        /// <returns></returns>
        public Boolean PreVend(String cribBin)
        {
            this.FocusStatusOnDrawer(cribBin);
            HardwareStatus status = this.QueryStatus(cribBin);
            // Allows two more checks after the first. Each one shows the push-drawer-in message
            // and homes again before re-reading. Only Success returns true.
            for(Int32 retry = 2; status == HardwareStatus.DrawerIsOpen && retry > 0; status = this.QueryStatus(cribBin), retry--)
            {
                MachineManager.GlobalManager.OnMachineError(ATRMessage.The_drawer_is_not_completely_closed_Please_push_it_in_completely, new Exception("Drawer is open"));
                this.FocusStatusOnDrawer(cribBin);
            }
            return status == HardwareStatus.Success;
        }

        internal void Error(String msg, String details, Exception e)
        {
            MachineManager.GlobalManager.OnMachineError(msg, details, e);
        }

        /// <summary>
        /// Sets the speed bump control in the vend firmware.
        /// </summary>
        /// <param name="param">Object represented as a PacketBuilder or convertable in some way.</param>
        public Object SetSpeedBump(Object param)
        {
            // A null or foreign object returns false, and no packet is sent.
            PacketBuilder packet = param as PacketBuilder;
            if (packet == null) return false;
//W23CR567V8LCR
            byte[] speedBumpPacket = new byte[20];
//STX
            speedBumpPacket[0] = 0x02;
//W2
            speedBumpPacket[1] = 0x30;
            speedBumpPacket[2] = 0x30;
//#
            speedBumpPacket[3] = (byte)(0x80 + Station);
//R
            speedBumpPacket[4] = (byte)'H';
//3C
            speedBumpPacket[5] = (byte)(0x80 + (packet.Row * 16) + packet.Column);
//56
            speedBumpPacket[6] = SpeedBump();
//7
//V8
            Int32 sum = speedBumpPacket[1] + speedBumpPacket[2] + speedBumpPacket[3] + speedBumpPacket[4] + speedBumpPacket[5] + speedBumpPacket[6];
            speedBumpPacket[7] = (byte)(sum | 0xF0);
            speedBumpPacket[8] = (byte)(sum | 0x0F);
//ETX
            speedBumpPacket[9] = 0x03;
//L
            CubeFlags status;
            return this.SerialSend(speedBumpPacket, waitForStatus: false, status: out status);
        }

        /// <summary>
        /// Encodes the SpeedBump setting as 0x80 when it is 0. Otherwise the result is 0xC0 plus
        /// the value, capped at 31. A setting of 10 gives 0xCA, and 40 gives 0xDF.
        /// </summary>
        private Byte SpeedBump()
        {
            Int32 settingsBump = _mySettings.SpeedBump;
            Byte retVal = 0x80;
            if (settingsBump > 31)
                settingsBump = 31;
            if (settingsBump != 0)
            {
                retVal |= 0x40;
                retVal = (Byte)(retVal + settingsBump);
            }

            return retVal;
        }


        /// <summary>
        /// Recomputes Row and Column from Drawer, then sends 'H' with 0x80 to home the motor for
        /// that drawer. The reply status is not examined.
        /// </summary>
        private void HomeMotor(PacketBuilder packet)
        {
            packet.ComputeRowColumn();
//W23CH567)8)LCH
            byte[] homeMotor = new byte[20];
//STX
            homeMotor[0] = 0x02;
//W2
            homeMotor[1] = 0x30;
            homeMotor[2] = 0x30;
//#
            homeMotor[3] = (byte)(0x80 + Station);
//O
            homeMotor[4] = (byte)'H';
//3C R
            homeMotor[5] = (byte)(0x80 + (packet.Row * 0x10) + packet.Column);
//56 80
            homeMotor[6] = 0x80;
//7
//8
            Int32 sum = homeMotor[1] + homeMotor[2] + homeMotor[3] + homeMotor[4] + homeMotor[5] + homeMotor[6];
            homeMotor[7] = (byte)(sum | 0xF0);
            homeMotor[8] = (byte)(sum | 0x0F);
//ETX
            homeMotor[9] = 0x03;
//L
            CubeFlags status;
            this.SerialSend(homeMotor, waitForStatus: false, status: out status);
        }

        /// <summary>
        /// Carries one bin's address and quantities from the parsed crib-bin to the packet-building
        /// methods.
        /// </summary>
        internal class PacketBuilder
        {
            public PacketBuilder(String cribBin)
            {
                this.CribBin = cribBin;
            }
            /// <summary>
            /// Gets or sets the 'Vend' position packet value.
            /// </summary>
            public Int32 Position { get; set; }

            /// <summary>
            /// Gets or sets the Drawer number from the crib.mac.
            /// </summary>
            public Int32 Drawer { get; set; }

            /// <summary>
            /// Gets or sets the Depth of the slots from the crib.mac.
            /// </summary>
            public Int32 Depth { get; set; }

            /// <summary>
            /// Gets or sets the number of compartments used.
            /// </summary>
            public Int32 CompartmentsUsed { get; set; }

            /// <summary>
            /// Gets or sets the number of Groups the drawer is used for. Use an empty box for each group.
            /// </summary>
            public Int32 Groups { get; set; }

            /// <summary>
            /// Gets or sets the Real Quantity to determine which compartment to use if extended cube.
            /// </summary>
            public Int32 RealQuantity { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether this is a redo. Only used by modes 1-6.
            /// </summary>
            public Boolean Redo { get; set; }

            /// <summary>
            /// Gets the calculated row of the location of the used tool(s).
            /// </summary>
            public Int32 Row { get; private set; }

            /// <summary>
            /// Gets the calculated column of the location of the used tool(s).
            /// </summary>
            public Int32 Column { get; private set; }

            /// <summary>
            /// Gets or sets a value indicating whether the vend is occuring for a count or receive. (ESB#687)
            /// </summary>
            public Boolean VendForCountOrReceive { get; set; }

            public String CribBin { get; private set; }

            /// <summary>
            /// Drawers are counted from 1, five per row. Drawer 12 gives row 2, column 1. Drawer 0
            /// gives row 0, column 0 rather than a negative value.
            /// </summary>
            public void ComputeRowColumn()
            {
                this.Row = 0;
                this.Column = 0;
                if (this.Drawer != 0)
                {
                    this.Row = (this.Drawer - 1) / 5;
                    this.Column = (this.Drawer - 1) % 5;
                }
            }

            // user must set row, column, position and redo boolean before using
            // also must set speed bump value and speed bump boolean
            public Boolean ComputePosition(Properties.Settings settings, Boolean returning, Int32 binCapacity, Int32 defaultIssueQty, Int32 requestedQuantity)
            {
                Int32 MaxCompartments = settings.MaxCompartments;
                // A one-pocket bin uses Depth itself as the position, with no quantity math and no
                // clamping.
                if (settings.CubeOnePocket && this.CompartmentsUsed == 1)
                {
                    this.Position = this.Depth;
                    return true;
                }

                Boolean retVal = false;
                // A zero field means all compartments, and a zero depth means 1, so the division
                // below cannot be by zero.
                if (this.CompartmentsUsed == 0) this.CompartmentsUsed = MaxCompartments;

                if (this.Depth == 0) this.Depth = 1;
                if (this.Depth > MaxCompartments) this.Depth = MaxCompartments;

                // This is the number of depth-sized slots, capped at the compartments used. With
                // 10 compartments and Depth 2, 5 slots fit.
                int maxDepth = MaxCompartments / this.Depth;
                if (maxDepth > this.CompartmentsUsed) maxDepth = this.CompartmentsUsed;
                
                if (settings.ExtendedCube)
                {
                    if (maxDepth == 0) maxDepth = 1;
                    // Extended cube divides the bin capacity across the slots. Capacity 20 over 5
                    // slots is 4 items each. After 8 items are withdrawn, 2 slots are empty, so
                    // the position is (5 - 2) * 2 = 6.
                    int itemCount = binCapacity / maxDepth;
                    if (itemCount == 0) itemCount = 1;
                    int itemsWithdrawn = this.RealQuantity - requestedQuantity;
                    int divideCount = itemsWithdrawn / itemCount;
                    
                    this.Position = maxDepth - divideCount;
                    if (this.Position <= 0)
                    {
                        retVal = true;
                    }

                    this.Position *= this.Depth;

                    if (this.Position > MaxCompartments)
                    {
                        this.Position = MaxCompartments;
                    }

                    if (this.Position < 1)
                    {
                        Position = 1;
                    }
                    return true;
                }

                // This is the normal case. With 5 slots, RealQuantity 4 and issue quantity 2, the
                // result is 5 - 2 = 3, then +1 = 4, then * Depth 2 = 8. Returning or a redo skips
                // the +1 and gives 6.
                this.Position = maxDepth - this.RealQuantity / defaultIssueQty;

                if (this.Position <= 0)
                {
                    retVal = true;
                }

                this.Position += 1;
                if (returning || this.Redo) this.Position -= 1;
                this.Position *= this.Depth;

                if (this.Position > MaxCompartments)
                {
                    this.Position = MaxCompartments;
                }

                if (this.Position < 1)
                {
                    this.Position = 1;
                }
                return retVal;
            }
        }
        /// <summary>
        /// Resets the controller board.
        /// </summary>
        public Object ResetControllerBoard()
        {
            // A reset also ends count or receive mode.
            this._countOrReceiveMode = false;
//W23CR5678!LCR
            byte[] resetController = new byte[20];
//STX
            resetController[0] = 0x02;
//W2
            resetController[1] = 0x30;
            resetController[2] = 0x30;
//#
            resetController[3] = (byte)(0x80 + Station);
//R
            resetController[4] = (byte)'R';
//3C
            resetController[5] = 0xFF;
//5678
            resetController[6] = 0xFF;

            Int32 sum = resetController[1] + resetController[2] + resetController[3] + resetController[4] + resetController[5] + resetController[6];
            resetController[7] = (byte)(sum | 0xF0);
            resetController[8] = (byte)(sum | 0x0F);
//ETX
            resetController[9] = 0x03;
//L
            CubeFlags status;
            return this.SerialSend(resetController, waitForStatus: false, status: out status);
        }
        #endregion
    }
}
