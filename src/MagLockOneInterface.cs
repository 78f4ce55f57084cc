using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValviVik.ATR.Hardware;
using ValviVik.ATR.Hardware.MachineSpecificBL;
using ValviVik.ATR.MachineManagement;
using ValviVik.ATR.MachineManagement.Hardware;
using ValviVik.ATR.MachineManagement.MachineSpecificBL;
using System.IO.Ports;
using MagLockOneInterface.Properties;
using ValviVik.ATR.MachineManagement.Messaging;

namespace MagLockOneInterface
{
    //Next line is the machine name as displayed in the ValviVik.ATR.Workflow Project Settings screens
    [FriendlyName("MagLock One")]

    public class MagLockOneMachine : IMachine,
        IIssue, //allows you to give something out
        IReturn, //allows you to put something back in
        ICount, 
        IAdjust,
        IStockable 
    {
        MagLockOneMachineInterface _hardwareInterface;

        public MagLockOneMachine()
        {
            this._hardwareInterface = new MagLockOneMachineInterface();
        }

        public void Initialize()
        {
            this._hardwareInterface.Initialize();

            //If we were using SNMP to get counts, we would want to go ahead and start the SNMP session here.
        }

        public IMachineHardwareInterface HardwareInterface
        {
            get
            {
                return _hardwareInterface;
            }
            set
            {
                _hardwareInterface = (MagLockOneMachineInterface)value;
            }
        }

        public int Crib //identifies which ATR crib we are associated with
        {
            get
            {
                return _hardwareInterface.Crib;
            }
            set
            {
                _hardwareInterface.Crib = value;
            }
        }

        public IssueMode MachineIssueMode
        {
            get
            {
                //IssueMode specifies HOW the interface software shows the worker what they are getting:  MachineDoor or StaticPicture
                return IssueMode.MachineDoor;
            }
        }

        public void Dispose()
        {
            //If we needed to do some cleanup that was due to the machine we just used, this is the method to do it.
            _hardwareInterface.Dispose();
        }

        public bool Issue(string cribBin, int quantity, int currentBinQty)
        {
            //Open the cribBin
            var success = _hardwareInterface.Open(cribBin);

            //Return the result
            return success;
        }

        public bool Return(string bin, int returnQuantity)
        {
            //Open the bin where we are returning to
            var success = _hardwareInterface.Open(bin);

            //return the status of the attempt;
            return success;
        }

        public bool UserChoosesIssueQuantity(string cribBin)
        {
            return true;
        }

        public bool Adjust(string cribBin, int newQuantity)
        {
            return true;
        }

        public int CribType
        {
            //Specifies which machine type we are going to associate cribs with
            get
            {
                return 18;
            }
        }

        public Dictionary<string, int> Stock(Dictionary<string, int> binQuantities)
        {
            // Only bins returned by StandardStock are considered. A bin goes into the result only
            // when its drawer actually opened.
            var normalStocking = MachineManager.GlobalManager.StandardStock(binQuantities, Crib);
            var remainingStocking = new Dictionary<string, int>();

            foreach (var kvp in normalStocking)
            {
                if (_hardwareInterface.OpenMaglock(kvp.Key))
                {
                    remainingStocking.Add(kvp.Key, kvp.Value);
                }
            }

            return remainingStocking;
        }


    }

    public class MagLockOneMachineInterface : IOpenable, IMachineHardwareInterface, IShowCheckoutItems
    {
        /// <summary>
        /// These defaults apply in debug mode, where Initialize skips loading the configured
        /// values.
        /// </summary>
        int _sleepTry = 300; //milliseconds
        int _statusReplyLength = 41; //characters

        SerialPort _port;

        object _syncObject = new object();
 
        int _crib;
        public int Crib
        {
            get
            {
                return _crib;
            }
            set
            {
                _crib = value;

                //When the crib changes, we want to update out station number based on the crib provider
                if (MachineManager.GlobalManager.StationNumberProvider != null)
                {
                    this.StationNumber = MachineManager.GlobalManager.StationNumberProvider(_crib);
                }
            }
        }

        int _stationNumber;
        public int StationNumber
        {
            get 
            {
                // Zero is treated as "not yet fetched". Unlike the Crib setter, this path does not
                // check the provider for null.
                if (_stationNumber == 0)
                {
                    _stationNumber = MachineManager.GlobalManager.StationNumberProvider(this.Crib);
                }

                return _stationNumber;
            }
            private set
            {
                _stationNumber = value;
            }
        }

        int _globalStatus;

        public event HardwareEventHandler ReportStatus;

        public void Initialize()
        {
            //Fetch the Settings Singleton
            Settings settings = (Settings)Settings.Default.GetCribSettings(Crib, typeof(MagLockOneMachine));

            string port = settings.ComPort;
            //Establish the Com port configuration
            if (!DebugMode)
            {
                this._port = new SerialPort(port);
                this._port.BaudRate = 38400;
                this._port.DataBits = 8;
                this._port.Parity = Parity.None;
                this._port.StopBits = StopBits.One;
                // The timeout setting is in seconds, and SerialPort expects milliseconds. For
                // example, the default of 30 becomes 30000.
                this._port.ReadTimeout = settings.Timeout * 1000;
                this._port.WriteTimeout = settings.Timeout * 1000;
                _sleepTry = settings.SleepTry;
                _statusReplyLength = settings.StatusReplyLength;
            }
        }

        bool DebugMode
        {
            get
            {
                //Fetch the Settings Singleton
                Settings settings = (Settings)Settings.Default.GetCribSettings(Crib, typeof(MagLockOneMachine));

                string port = settings.ComPort;

                // A ComPort value of "DEBUG", in any case, switches off all serial I/O. The
                // settings are re-read on every check.
                return "DEBUG".Equals(port, StringComparison.OrdinalIgnoreCase);
            }
        }

        public HardwareStatus QueryStatus(string cribBin)
        {
            if (DebugMode)
            {
                // Debug mode never touches the port and always reports the door as closed. The
                // open path in debug mode returns true before it polls, so this result is only
                // seen by outside callers.
                return HardwareStatus.DoorClosed;
            }

            // The station number is zero-padded to two digits. For example, station 3 gives
            // "@03RS" followed by CR LF.
            var msg = String.Format("@{0:00}RS{1}", StationNumber, "\r\n");

            //set default response to UnableToQuery
            HardwareStatus hardwareStatus = HardwareStatus.UnableToQuery;

            //This implementation is single threaded.
            lock(_syncObject)
            {
                //Log the Request
                MachineManager.OnLogEvent(this, "Sending: {0}", msg);

                //Convert to bytes
                Byte[] query = Encoding.ASCII.GetBytes(msg);

                //Send Msg
                Boolean successSend = false;
                try
                {
                    // OpenMaglock closes the port after writing its command, so each status query
                    // reopens it. The port is also closed again at the end of the lock block.
                    if (!_port.IsOpen)
                    {
                        _port.Open();
                    }
                    //Flush the input buffer before sending new command.
                    //Seems to be a known issue with SerialPort in .Net
                    _port.DiscardInBuffer();
                    _port.Write(query, 0, query.Length);
                    successSend = true;
                }
                catch (Exception ex)
                {
                    //Log the Error
                    MachineManager.OnLogEvent(this, "Serial Port Error: {0}\r\n{1}", ex.Message, ex.StackTrace);
                    hardwareStatus = HardwareStatus.UnableToQuery;
                    successSend = false;
                }

                if (successSend)
                {
                    //What we want to do is to try and read what the MagLock has to say.
                    //We want to give it some time to initially respond and then check the response until it has a complete reply.
                    System.Threading.Thread.Sleep(_sleepTry);

                    StringBuilder sbInput = new StringBuilder();
                    //We will read from the buffer until we have a reply that is greater than 0 characters.
                    try
                    {
                        for (int i = 0; i < 1000; i++)
                        {                        
                            //Receive Reply
                            sbInput.Append(_port.ReadLine());

                            string input = sbInput.ToString().Trim();

                            //Log the Reply
                            MachineManager.OnLogEvent(this, "Receiving: {0}", input);

                            if (input.Length > 0)
                            {
                                //Take the message made up from our response and break it down into parts that we can use.
                                hardwareStatus = HardwareStatus.Busy;
                                MagLockStatus status = new MagLockStatus(input);

                                if (status.Status == StatusCode.WaitingForMaster1 || status.Status == StatusCode.WaitingForClose)
                                {
                                    hardwareStatus = HardwareStatus.DoorOpen;

                                    // WaitingForClose means the drawer has been opened. Clearing the
                                    // flag makes a later Idle reply read as DoorOpen rather than
                                    // Ready.
                                    if (status.Status == StatusCode.WaitingForClose)
                                    {
                                        //Reset the global status for the next time around
                                        _globalStatus = 0;
                                    }
                                    break;
                                }
                                else if (status.Status == StatusCode.Idle)
                                {
                                    // _globalStatus is 1 right after an open command and is 0 only
                                    // after WaitingForClose was seen. So Idle means "opened and
                                    // already shut again" when the flag is 0, and "nothing happened
                                    // yet" when it is 1.
                                    if (_globalStatus == 0)
                                    {
                                        hardwareStatus = HardwareStatus.DoorOpen;
                                    }
                                    else
                                    {
                                        hardwareStatus = HardwareStatus.Ready;
                                    }
                                    break;
                                }
                                else
                                {
                                    // An unhandled status code still stops reading after one reply and
                                    // returns Busy.
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // No reply within the read timeout, or a reply that can't be parsed: the
                        // status is unknown, and the port is still closed below.
                        MachineManager.OnLogEvent(this, "Serial Port Error: {0}\r\n{1}", ex.Message, ex.StackTrace);
                        hardwareStatus = HardwareStatus.UnableToQuery;
                    }
                }

                //Close port
                _port.Close();
            }

            return hardwareStatus;
        }

        public void Dispose()
        {
            if (_port != null)
            {
                _port.Dispose();
            }
        }

        public bool Open(string cribBin)
        {
            return OpenMaglock(cribBin);
        }

        internal bool OpenMaglock(string cribBin)
        {
            if (DebugMode)
            {
                //Do whatever would be debugging
                return true;
            }

            bool succeeded = false;

            //This implementation is single threaded.
            lock (_syncObject)
            {
                // This marks that an open command has been issued, and the status reply
                // interpretation depends on it.
                _globalStatus = 1;
                //Initialize message
                StringBuilder query = new StringBuilder();
                query.AppendFormat("@{0:00}OD", StationNumber);

                //bin parsing
                var bin = Utilities.BinOf(cribBin);

                // Letters are removed before splitting, so a bin such as "A01-B02" becomes
                // "01-02". A part that is then not a number, such as the empty one from "A-1",
                // is a parse failure.
                bin = StripLetters(bin);

                string[] cellParts = bin.Split(new char[] { '-' });
                bool numeric = cellParts.All(p => int.TryParse(p, out _));
                int binCol;
                int binRow;
                int binDrawer;

                if (numeric && cellParts.Length == 3)
                {
                    binCol = int.Parse(cellParts[0]);
                    binRow = int.Parse(cellParts[1]);
                    binDrawer = int.Parse(cellParts[2]);

                    // Each part is padded to two digits. For example, bin "3-12-1" with station 5
                    // sends "@05OD031201" and CR LF.
                    query.AppendFormat("{0:00}{1:00}{2:00}\r\n", binCol, binRow, binDrawer);
                }
                else if (numeric && cellParts.Length == 2)
                {
                    binCol = int.Parse(cellParts[0]);
                    binRow = int.Parse(cellParts[1]);

                    query.AppendFormat("{0:00}{1:00}\r\n", binCol, binRow);
                }
                else if (numeric && cellParts.Length == 1)
                {
                    binCol = int.Parse(cellParts[0]);
                    query.AppendFormat("{0:00}\r\n", binCol);
                }
                else
                {
                    // On a parse failure nothing is sent to the board.
                    succeeded = false;
                    MachineManager.GlobalManager.OnMachineError(CommonResources.ATRMessage.Unable_to_parse_bin_format,
                        new Exception("Bin Parsing Error"));
                    return false;
                }

                //Log the request
                string msg = query.ToString();

                MachineManager.OnLogEvent(this, "Sending: {0}", msg);

                //Convert to ascii bytes
                Byte[] bytePacket = Encoding.ASCII.GetBytes(msg);

                //Send Msg
                try
                {
                    // The port must be closed on entry here, because SerialPort.Open throws if it
                    // is already open. This holds because QueryStatus always closes it.
                    _port.Open();
                    //Flush the input buffer before sending new command.
                    //Seems to be a known issue with SerialPort in .Net
                    _port.DiscardInBuffer();
                    _port.DiscardOutBuffer();
                    _port.Write(bytePacket, 0, bytePacket.Length);
                    succeeded = true;
                    _port.Close();
                }
                catch (Exception ex)
                {
                    //Log the Error
                    MachineManager.OnLogEvent(this, "Serial Port Error: {0}\r\n{1}", ex.Message, ex.StackTrace);
                    succeeded = false;
                }

                if (succeeded)
                {
                    //Now we are going to go into a sleep loop wherein we will wait until the hardware reports that it is connected and ready
                    System.Threading.Thread.Sleep(500);
                    // Polling stops once the controller has reported an unhandled status code for
                    // as long as the Timeout setting (the port's read timeout); the open then fails.
                    var deadline = DateTime.Now.AddMilliseconds(_port.ReadTimeout);
                    while (QueryStatus(cribBin) == HardwareStatus.Busy && DateTime.Now < deadline)
                    {
                        System.Threading.Thread.Sleep(_sleepTry);
                    }

                    //if the code is in some way halting us, we return true, otherwise returning false will throw an error.
                    succeeded = QueryStatus(cribBin) == HardwareStatus.DoorOpen;
                }
            }

            return succeeded;
        }

        private static string StripLetters(string cribBin)
        {
            var stripped = new StringBuilder();

            foreach (char c in cribBin)
            {
                if (!Char.IsLetter(c))
                {
                    stripped.Append(c);
                }
            }

            return stripped.ToString();
        }

        public bool OpenAll()
        {
            bool succeeded = true;

            // Bins are opened one at a time, and each one blocks until it is polled to completion.
            // A failure is recorded but does not stop the remaining bins.
            foreach (string bin in MachineManager.GlobalManager.CribBinProvider(Crib))
            {
                if (!Open(bin))
                {
                    succeeded = false;
                }
            }

            return succeeded;
        }

        public int NumberOfOpenables
        {
            get 
            {
                return MachineManager.GlobalManager.CribBinProvider(Crib).Count();
            }
        }

        public class MagLockStatus
        {
            public MagLockStatus(string statusMsg)
            {
                ParseMsg(statusMsg);
            }

            private void ParseMsg(string msg)
            {
                //You need to check to make sure the message you received is the correct length
                //This check is a little weak by itself, you may want to also make sure the other values are expected.
                Valid = msg.Length == 41;

                const int startStop = 0;
                const int address = 1;
                const int command = 3;
                const int data = 5;

                //compare a known value against the beginning of the
                Valid = Valid && (msg[startStop] == '=');

                // Substring and int.Parse throw on replies shorter than 9 characters or with
                // non-digit fields. QueryStatus catches these and reports UnableToQuery.
                CasCMasterNumber = int.Parse(msg.Substring(address, 2));

                //equate this number with a command.
                Valid = Valid && (msg.Substring(command, data - command) == "RS");

                //in this way, you can use a switch statement to get logic applied dependent on the different commands that can be sent back
                Status = (StatusCode)int.Parse(msg.Substring(data, 2));

                CurrentActiveDrawer = int.Parse(msg.Substring(7, 2));
            }

            public Boolean Valid
            {
                get;
                private set;
            }

            public int CasCMasterNumber
            {
                get;
                private set;
            }

            public StatusCode Status
            {
                get;
                private set;
            }

            public int CurrentActiveDrawer
            {
                get;
                private set;
            }
        }

        public enum StatusCode
        {
            Idle = 0,
            LookForSuper = 1,
            LookForUser = 2,
            ModifyAccess = 3,
            LookForAccess = 4,
            WaitingForOpen = 5,
            WaitingForClose = 6,
            ClearingEEPROM = 7,
            WaitingForMaster1 = 8,
            WaitingForMaster2 = 9,
            Startup = 10,
            Sandout = 11,
            OverrideActive = 12,
            OverrideOpen = 13,
            BODelay = 14,
            PowerFailState = 15,
            PowerFailOpen = 16,
            DrawerNotSelected = 17,
            DrawerNotOpenedAlarm = 18,
            DrawerLeftOpen = 19,
            RemoteCommandError = 20,
        }
    }
}
