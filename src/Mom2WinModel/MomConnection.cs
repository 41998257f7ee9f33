using IMom2WinModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using System.Reflection;

namespace Mom2WinModel
{
    /// <summary>
    /// Owns one SerialPort. Connect and scan run on background threads and report every status
    /// change through _model.ConnectionEvent. Each received line is stored in answer and signalled
    /// through receivedEvent.
    /// </summary>
    public class MomConnection
    {

        private ConnectionStatus connectionStatus;
        private Thread connectThread = null;
        private Thread searchThread = null;

        System.IO.Ports.SerialPort comport;
        string answer;

        /// <summary>
        /// Static, so shared by every instance.
        /// </summary>
        static readonly object comportLocker = new object();

        private Model _model = null;

        private void closeComPort()
        {
            // vi har lock på alla ställen comportLocker används och i dataRecieved
            // alltid när vi både använder comport _och_ anropar funktioner här, eftersom
            // vi kan få event och skriva klart ett kommando innan comport.Close() i
            // org-versionen
            lock(comportLocker)
            {
                comport.Close();
            }
        }

        private string serialNumber = "";

        System.Threading.AutoResetEvent receivedEvent = new System.Threading.AutoResetEvent(false);

        private MomConnection()
        {
            // do nothing, you shouldn't use this
        }

        public MomConnection(Model model)
        {
            _model = model;
            comport = new SerialPort();

            comport.BaudRate = 115200;
            comport.DataBits = 8;
            comport.Parity = System.IO.Ports.Parity.None;
            comport.StopBits = System.IO.Ports.StopBits.One;                        
            // ReadLine in dataRecieved blocks until "\r" arrives. A write that exceeds 1500 ms
            // becomes SendMsgTimeoutException in sendMsg.
            comport.ReadTimeout = System.IO.Ports.SerialPort.InfiniteTimeout;
            comport.WriteTimeout = 1500;
            comport.Handshake = System.IO.Ports.Handshake.None;
            // This terminator is both appended by WriteLine and awaited by ReadLine, so changing
            // it affects both directions.
            comport.NewLine = "\r";
            comport.RtsEnable = true;
            comport.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(dataRecieved);

        }

        public void connect(string s)
        {
            // Reconnecting disconnects first, which fires a disconnected event before the
            // connecting event.
            if (connectionStatus == ConnectionStatus.connected)
            {
                // should never occur
                if (serialNumber == "")
                {
                    throw new Mom2ConnectionException("Connected but no serial number found");
                }

                disconnect();
            }
            
            if (serialNumber != "") {
                serialNumber = "";
            }

            // Only one connect thread runs at a time. A second call throws instead of queueing.
            if (connectThread != null && connectThread.IsAlive)
            {
                // borde inte hända nu?
                throw new InvalidOperationException("Connect already in progress");
            }
            
            connectThread = new Thread(new ParameterizedThreadStart(connectImplThread));
            connectThread.Name = "ConnectToMOM2";
            connectThread.Start(s);

        }
        
        /// <summary>
        /// Anything connectImpl does not handle closes the port and reports disconnected, so the
        /// thread never ends on an unhandled exception.
        /// </summary>
        private void connectImplThread(Object so)
        {
            try
            {
                string s = (string)so;
                connectImpl(s);
            }
            catch (Exception e)
            {
                closeComPort();

                connectionStatus = ConnectionStatus.disconnected;

                ConnectionStatusEventArgs args = new ConnectionStatusEventArgs();
                args.ConnStatus = ConnectionStatus.disconnected;
                _model.ConnectionEvent(this, args);
            }
        }

        private void connectImpl(string s)
        {

            if (connectionStatus == ConnectionStatus.connected)
            {
                disconnect();
            }

            comport.PortName = s;
            ConnectionStatusEventArgs args = new ConnectionStatusEventArgs();
            
            // om vi inte är i searching så indikerar vi att vi försöker connecta till
            // denna port...
            if (connectionStatus != ConnectionStatus.searching)
            {
                connectionStatus = ConnectionStatus.connecting;
                args.ConnStatus = connectionStatus;
                args.Port = s;
                _model.ConnectionEvent(this, args);
            }
            

            try
            {

                comport.Open();
                if (comport.IsOpen)
                {
                    // med first time call variabeln flippad för att maximera chansen att den
                    // retriable versionen fungerar
                    string sn = requestSerialNumber(true);
                    // Connected is set once the serial number request returns. If sn is empty, no
                    // connected event is sent and no port is stored.
                    connectionStatus = ConnectionStatus.connected;
                    if (sn != "")
                    {
                        serialNumber = sn;

                        string revision;
                        string version = requestSoftwareVersion(out revision);

                        string PCappVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        string decodedPCappVersion = _model.decodeMom2WinVersion(PCappVersion);

                        args.ConnStatus = ConnectionStatus.connected;
                        args.Port = s;
                        args.SerialNumber = sn;
                        args.SwVersion = version;
                        args.SwRevision = revision;
                        args.PcSwRevision = decodedPCappVersion;

                        _model.ConnectionEvent(this, args);

                        // searchForMom2 reads this back as its preferred port.
                        WindowsRegistry.setPreferredComPort(s);
                    }
                }
            }
            catch (SendMessageWaitForAnswerTimeOutException e)
            {
                if (comport.IsOpen)
                {
                    disconnect();
                }
                args.ConnStatus = ConnectionStatus.disconnected;
                args.Port = s;
                _model.ConnectionEvent(this, args);                
            }
            catch (SendMsgTimeoutException e)
            {
                if (comport.IsOpen)
                {
                    disconnect();
                }
                connectionStatus = ConnectionStatus.disconnected;
                args.ConnStatus = ConnectionStatus.disconnected;
                args.Port = s;
                _model.ConnectionEvent(this, args);
            }
            catch (ReadingSerialNumberException e)
            {
                if (comport.IsOpen)
                {
                    disconnect();
                }
                connectionStatus = ConnectionStatus.disconnected;
                args.ConnStatus = ConnectionStatus.disconnected;
                args.Port = s;
                _model.ConnectionEvent(this, args);
            }
            // scan och connect kan ge access denied
            catch (System.IO.IOException e)
            {
                if (comport.IsOpen)
                {
                    disconnect();
                }
                connectionStatus = ConnectionStatus.disconnected;
                args.ConnStatus = ConnectionStatus.disconnected;
                args.Port = s;
                _model.ConnectionEvent(this, args);
            }
            catch (UnauthorizedAccessException e)
            {
                connectionStatus = ConnectionStatus.disconnected;
                args.ConnStatus = ConnectionStatus.disconnected;
                args.Port = s;
                _model.ConnectionEvent(this, args);
            }
            catch (System.ArgumentException e)
            {
                connectionStatus = ConnectionStatus.disconnected;
                args.ConnStatus = ConnectionStatus.disconnected;
                args.Port = s;
                _model.ConnectionEvent(this, args);
            }
        }


        /// <summary>
        /// Does nothing while connected beyond the serial number check, and returns if a search is
        /// already running. The flag only changes port order.
        /// </summary>
        public void scan(bool startWithLastSuccessfulPort=false)
        {

            // kolla om vi är uppecta, om vi redan håller på måste vi ju först disconnecta
            if (connectionStatus == ConnectionStatus.connected)
            {
                // borde inte hända?
                if (serialNumber == "")
                {
                    throw new Mom2ConnectionException("Connected but no serial number found");
                }
            }
            else
            {
                if (connectionStatus == ConnectionStatus.searching)
                {
                    if (searchThread != null && searchThread.IsAlive)
                    {
                        return;
                    }
                }

                if (serialNumber != "")
                {
                    serialNumber = "";
                }

                if (searchThread == null || !searchThread.IsAlive)
                {
                    searchThread = new Thread(() => searchForMom2(startWithLastSuccessfulPort));
                    searchThread.Name = "SearchForMOM2";
                    searchThread.Start();
                }
            }
        }

        // cancel possible on going serial port scan
        public void cancelScan()
        {
            // Taking comportLocker here waits until any send-and-wait block in progress has
            // released it, so the abort lands outside that block. The lock is reentrant, so
            // disconnect's own lock does not deadlock.
            lock (comportLocker)
            {
                if (searchThread != null && searchThread.IsAlive)
                {
                    searchThread.Abort();
                    disconnect();
                }
            }
        }


        public ConnectionStatus connStatus()
        {
            return connectionStatus;
        }

        /// <summary>
        /// Disconnect comport.
        /// </summary>
        public void disconnect()
        {
            // Fires a disconnected event with an empty serial number even when the port was
            // already closed.
            lock (comportLocker)
            {
                if (comport.IsOpen)
                {
                    comport.Close();
                }

                connectionStatus = ConnectionStatus.disconnected;
                serialNumber = "";
                ConnectionStatusEventArgs args = new ConnectionStatusEventArgs();
                args.ConnStatus = connectionStatus;
                args.SerialNumber = serialNumber;

                _model.ConnectionEvent(this, args);
            }
        }

        // this method doesn't change the connectionStatus...
        // but it might close the comport.
        // the only user should be requestSerialNumber (and requestSerialNumberImplRetriable)
        // return is the MOM2s message
        public string sendMessageWaitForAnswer(string msg, int timeout = 3000)
        {
            // om inte comport är öppen...throw
            if (!comport.IsOpen)
            {
                throw new ComPortClosedException();
            }

            // Cleared so the status is decoded only from a reply to this exchange.
            answer = "";

            // local copy
            bool receivedEvOnTime = false;
            int status = -1;

            string retVal;

            // lock comport so we don't get lost events...
            lock (comportLocker)
            {
                // need to reset receivedEvent before sending, otherwise there is a small window when
                // we can receive the answer without receivedEvent is guarded...then we will not get woken
                receivedEvent.Reset();
                sendMsg(msg);

                // wait for ok state or error state, msg recieved will not reset wait handle here!
                receivedEvOnTime = receivedEvent.WaitOne(timeout);

                if (!receivedEvOnTime)
                {
                    // try to get message again, hack taking by traing repaired MOM2...
                    // reset the event, don't want OK from "my own job"
                    receivedEvent.Reset();

                    // An empty message still gets the "\r" terminator from WriteLine, so the
                    // device receives a bare line end as a second prompt. Both waits use the same
                    // timeout, so the worst case is twice the timeout: 6000 ms with the default.
                    sendMsg("", true);
                    receivedEvOnTime = receivedEvent.WaitOne(timeout);

                    // if we timeout this time, something seriously is wrong, disconnect and give up.
                    if (!receivedEvOnTime)
                    {
                        disconnect();
                        throw new SendMessageWaitForAnswerTimeOutException();
                    }
                }

                // answer is written by dataRecieved on the port's event thread, so only the last
                // line received before the wait ends is decoded.
                status = MomMessages.statusCode(answer);
            }

            // Only status 5 and 6 throw. Every other code, including -1 for an undecodable reply,
            // returns the raw answer for the caller to decode.
            switch (status)
            {
                case 5:     // memory error
                    throw new MemoryErrorException();
                case 6:     // real time clock error
                    throw new RealTimeClockErrorException();
                case -1:
                case 1:
                case 2:
                case 3:
                case 4:
                case 7:
                case 9:
                default:
                    // return the answer anyway
                    retVal = answer;
                    break;
            }

            return retVal;
        }


        // just like it says, nice...
        public string[] getAllSerialPorts()
        {
            return SerialPort.GetPortNames();
        }

        private void searchForMom2(bool startWithLastSuccessfulPort)
        {
            ConnectionStatusEventArgs args = new ConnectionStatusEventArgs();
            try
            {
                // Passes over all ports until connected. An abort from cancelScan or cleanUp runs
                // the catch below, which reports disconnected.
                while (connectionStatus != ConnectionStatus.connected)
                {
                    string[] portNames = SerialPort.GetPortNames();

                    string preferredPort = WindowsRegistry.getPreferredComPort();

                    List<string> serialPorts = new List<string>(portNames.Length + 1);
                    // Example with ports COM1, COM3 and preferred COM3. With the flag the order is
                    // COM3, COM3, COM1, COM3, and the preferred port is tried even if absent.
                    // Without the flag it is COM1, COM3: the preferred port is moved last, or not
                    // tried if absent.
                    if (!string.IsNullOrWhiteSpace(preferredPort))
                    {
                        if (startWithLastSuccessfulPort)
                        {
                            serialPorts.Add(preferredPort);
                            serialPorts.Add(preferredPort); // add twice shoud be un-necessary but might increase chance to find
                            serialPorts.AddRange(portNames);
                        }
                        else
                        {
                            serialPorts.AddRange(portNames);
                            if (serialPorts.Contains(preferredPort))
                            {
                                serialPorts.Remove(preferredPort);
                                serialPorts.Add(preferredPort);
                            }
                        }
                        
                    }
                    else
                    {
                        serialPorts.AddRange(portNames);
                    }

                    foreach (string sp in serialPorts)
                    {
                        // do the search...
                        connectionStatus = ConnectionStatus.searching;

                        args.ConnStatus = ConnectionStatus.searching;
                        args.Port = sp;
                        _model.ConnectionEvent(this, args);

                        connectImpl(sp);
                        if (connectionStatus == ConnectionStatus.connected)
                        {
                            // gotcha
                            break;
                        }
                        // stängas av connectImpl() om misslyckad...
                        if (comport.IsOpen)
                        {
                            // Closed here only if connectImpl left the port open.
                            closeComPort();
                        }
                    }

                }
            }
            catch (Exception)
            {
                closeComPort();

                connectionStatus = ConnectionStatus.disconnected;
                args.ConnStatus = ConnectionStatus.disconnected;
                args.Port = "";
                _model.ConnectionEvent(this, args);
            }

        }

        /// <summary>
        /// Runs on the port's event thread and reads one "\r"-terminated line. All exceptions are
        /// swallowed, and a failed read leaves receivedEvent unset so the waiter times out.
        /// </summary>
        private void dataRecieved(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // if we havn't opened...we won't have receivers, we can't receive...
                if (!comport.IsOpen)
                {
                    return;
                }

                answer = readComPortBuffer();
                receivedEvent.Set();
            }
            catch (System.TimeoutException e1) {
                // inget att göra
            }
            catch (System.IO.IOException e2)
            {
                // a hack to get around problem with IO exception and broken connection (mom2 have disconnected)
                // something else have happened, inget att göra
            }
            catch (Exception e3)
            {

            }
        }

        private string readComPortBuffer()
        {
            string s = "";

            // det ska alltid vara en \r som slutar read??
            s = comport.ReadLine();

            CommunicationLogEventArgs args = new CommunicationLogEventArgs();
            args.SentToMom2 = false;
            args.Message = s;
            _model.CommunicationLogEvent(this, args);

            return s;
        }

        // returns the serial number of MOM2
        public string requestSerialNumber(bool firstTimeCall = false)
        {
            // firstTimeCall allows exactly one retry. The recursive call passes false, so a second
            // bad reply throws ReadingSerialNumberException carrying the raw answer.
            string answer = sendMessageWaitForAnswer("srs", 3000);

            string sn = "-1";


            // if serial number wasn't recieved, i.e. we received something different                
            if (!MomMessages.decode_srs_response(answer, out sn))
            {
                if (firstTimeCall)
                {
                    sn = requestSerialNumber(false);
                }
                else
                {
                    throw new ReadingSerialNumberException(answer);
                }
            }

            return sn;
        }

        // norrmaly called once, when trying to connect
        // returns what? software version as a string?
        public string requestSoftwareVersion(out string swRevision)
        {
            string answer = sendMessageWaitForAnswer("srv", 3000);
            string version = "";

            // decode
            bool decoded = MomMessages.decode_srv_response(answer, out version, out swRevision);

            if (!decoded)
            {
                // An undecodable reply yields " --- " as the version. swRevision is whatever
                // decode_srv_response set.
                version = " --- ";
            }
            return version;
        }

        private void sendMsg(string msg, bool allowEmptyMsg = false)
        {
            // if comport isn't open or if we're in mode disconnected, throw exception
            if (!comport.IsOpen || connectionStatus == ConnectionStatus.disconnected)
            {
                throw new ComPortClosedException();
            }
            CommunicationLogEventArgs args = new CommunicationLogEventArgs();

            args.SentToMom2 = true;
            args.Message = msg;
            _model.CommunicationLogEvent(this, args);

            // Ta bort allt som finns i recieve buffern, så vi får ett vettigt svar från MOM2...
            // vi tror att problemet är dubblet meddelanden. MOM2 kommer med fördröjning så 
            // detta är ett sätt att ta bort det.
            string crap = comport.ReadExisting();
            if (crap != "")
            {
                args = new CommunicationLogEventArgs();
                args.SentToMom2 = false;
                args.Message = "CRAP: -->" + crap + "<--";
                _model.CommunicationLogEvent(this, args);                
            }
            
            try
            {
                comport.WriteLine(msg);
            }
            catch (TimeoutException eX) // det hände detta när jag skickade fram och tillbaka saker innan jag hade skickat serial porten open...
            {
                // The port is closed and a disconnected event fired before the caller sees the
                // exception.
                disconnect();
                throw new SendMsgTimeoutException("message: " + msg, eX);
            }

        }


        // mainView should call when exiting application
        public void cleanUp()
        {
            if (searchThread != null && searchThread.IsAlive)
            {
                searchThread.Abort();
            }

            if (connectThread != null && connectThread.IsAlive)
            {
                connectThread.Abort();
            }
        }
    }
}
