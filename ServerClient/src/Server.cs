/*
 * Hosts the remoting endpoint and turns client traffic into events for the rest of the program.
 * Each constructor points ServerTalk's static NewUser, ServerTalkToServer and OrderToServer hooks
 * at this instance's private handlers, starts a one-second timer, then registers a TCP channel and
 * publishes ServerTalk as a singleton under Identifier. Calls arriving through those hooks become
 * this class's events, and OrderToServer chooses one event per Command. The remaining public
 * members only forward to ServerTalk's static members. Because the hooks are plain assignments,
 * the most recently constructed Server receives all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Timers;
using System.Runtime.Serialization.Formatters;
using System.Data;

namespace ServerClient
{
    //ez fuggvenyek vannak meghivva a Servertalkbol, amikor a gui-from keri az adatokat
    public class Server
    {
        #region members
        /// <summary>
        /// This is the channel name in the channel properties. Registering a second channel under
        /// the same name in one process makes ChannelServices.RegisterChannel throw, so two Server
        /// instances need different names.
        /// </summary>
        string Name = "ServerChannel";
        /// <summary>
        /// This is the TCP port the channel listens on. It must be free when Create_server runs, or
        /// building the TcpChannel fails.
        /// </summary>
        int Port = 8500;
        /// <summary>
        /// This is the object URI under which ServerTalk is published. Clients must use the same
        /// value, together with the port, to reach the singleton.
        /// </summary>
        string Identifier = "TalkIsGood";
        /// <summary>
        /// The timer ticks every 1000 ms once a constructor enables it. The handler attached there
        /// has an empty body, so ticks do nothing unless other code subscribes to this public
        /// timer.
        /// </summary>
        public System.Timers.Timer removeTimer = new System.Timers.Timer(1000);

        #region events
        /// <summary>
        /// Raised from NewUser with the user ID that ServerTalk hands over.
        /// </summary>
        public event delOnNewUser OnNewUser;
        public event delServerTalkToServer OnClientToServer;
        /// <summary>
        /// Each delCommandObj event from here down is raised by OrderToServer for exactly one
        /// Command value. It receives the order's parameter, identifier and DS_Main_number
        /// unchanged; with no subscriber, that order is dropped.
        /// </summary>
        public event delCommandObj OnAddHost;
        public event delCommandObj OnEditHost;
        public event delCommandObj OnMoveHost;
        public event delCommandObj OnDelHost;
        public event delCommandObj OnCheckHost;
        public event delCommandObj OnCheckGroup;
        public event delCommandObj OnStartPingProcess;
        public event delCommandObj OnStopPingProcess;
        public event delCommandObj OnEmailNotifChanged;
        public event delCommandObj OnNetworkNotifChanged;
        public event delCommandObj OnServiceSettingsChanged;
        public event delCommandObj OnAddGroup;
        public event delCommandObj OnEditGroup;
        public event delCommandObj OnDeleteGroup;
        public event delCommandObj OnClearAlarmLog;
        public event delCommandObj OnClearPingLog;
        public event delCommandObj OnClearPingStatistics;
        public event delCommandObj OnChangeLanguage;
        public event delCommandObj OnRefresh;
        public event delCommandObj OnEmailTest;
        public event delCommandObj OnStopTrialPingProcess;
        public event delCommandObj OnChangeDbPath;
        public event delCommandObj OnNetSend;
        #endregion
        #endregion
     
        #region constructors
        /// <summary>
        /// Keeps the field defaults for name, port and URI. The hooks are assigned before
        /// Create_server, so ServerTalk can already reach this instance when the first client
        /// connects.
        /// </summary>
        public Server()
        {
            // These are assignments, not subscriptions: a later Server replaces these targets and
            // this instance stops receiving calls.
            ServerTalk.NewUser = NewUser;
            ServerTalk.ServerTalkToServer = ServerTalkToServer;
            ServerTalk.OrderToServer = OrderToServer;
            removeTimer.Enabled = true;
            removeTimer.Elapsed += new ElapsedEventHandler(removeTimer_Elapsed);
            Create_server();
        }

         /// <summary>
         /// Performs the same steps as the default constructor with caller-supplied values. The
         /// fields must be set first because Create_server reads Name, Port and Identifier.
         /// </summary>
         public Server(string Name, int Port, string Identifier)
        {
            this.Name = Name;
            this.Port = Port;
            this.Identifier = Identifier;
            ServerTalk.NewUser = NewUser;
            ServerTalk.ServerTalkToServer = ServerTalkToServer;
            ServerTalk.OrderToServer = OrderToServer;
            removeTimer.Enabled = true;
            removeTimer.Elapsed += new ElapsedEventHandler(removeTimer_Elapsed);
            Create_server();
        }
        #endregion

        #region manage servers
        //amikor a remoting szolgaltatas timer-e lejar
        private void removeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
        }
        #endregion

        #region manage clients for connections
        //uj kliens esetetn itt van meghivva
        void NewUser(string UserID)
        {
            // Forwards only when something has subscribed; otherwise the new client's ID is
            // ignored.
            if (this.OnNewUser != null)
                this.OnNewUser(UserID);
        }
        //a kliensektol erkezo uzenet tovabbitasa a server fele
        void ServerTalkToServer(string UserID, string Message)
        {
            // Passes the sender's ID and text through unchanged to OnClientToServer subscribers.
            if (this.OnClientToServer != null)
                this.OnClientToServer(UserID, Message);
        }
        #endregion
         
        #region server
        //itt hozza letre a server es a kliensek kozti kommunikacio
        private void Create_server()
        {
            // The Full filter level lets the binary formatter deserialize every incoming type,
            // including references to MarshalByRefObject types such as CallbackSink. The default
            // Low level rejects those.
            BinaryServerFormatterSinkProvider bsp = new BinaryServerFormatterSinkProvider();
            bsp.TypeFilterLevel = TypeFilterLevel.Full;
            System.Collections.IDictionary d = new System.Collections.Hashtable();
            // The channel reads its settings from this dictionary. The port is stored as a string;
            // for example, 8500 becomes "8500".
            d["name"] = Name;
            d["port"] = Port.ToString();
            //csatorna letrehozasa
            TcpChannel Channel = new TcpChannel(d, null, bsp);
            // This throws if a channel with the same name is already registered in the process,
            // for example when a second Server is built with the default Name.
            ChannelServices.RegisterChannel(Channel, false);
            //ServerTalk osztaly regisztralasa kliens es szerver is az osztalyt hasznalja
            System.Runtime.Remoting.WellKnownObjectMode WOMode = System.Runtime.Remoting.WellKnownObjectMode.Singleton;
            // Singleton mode sends every client call to one shared ServerTalk instance, published
            // at the URI held in Identifier.
            System.Runtime.Remoting.WellKnownServiceTypeEntry WSTE = new System.Runtime.Remoting.WellKnownServiceTypeEntry(
                typeof(ServerTalk), Identifier, WOMode);
            RemotingConfiguration.RegisterWellKnownServiceType(WSTE);
        }
        #endregion

        
        #region ordere lekezeles, ezen belul a taortent tevekenyseg tovabbitasa a hostokra
        //amikor egy ordert kapunk ide lyukkad be
        void OrderToServer(Command cmd, object parameter, string identifier, int DS_Main_number)
        {
            // Commands without a case here (HostAlarmOn, HostAlarmOff, GroupAlarmOn,
            // GroupAlarmOff, ServerException, ErrorMailSend) leave the switch without raising
            // anything. Names need not match: an order with Command.ReloadDbPath raises
            // OnChangeDbPath.
            switch (cmd)
            {
                // Each case checks its own event for subscribers before raising it, so a missing
                // handler skips only that order and never throws.
                case Command.MoveHost:
                    if (this.OnMoveHost != null)
                        this.OnMoveHost(parameter, identifier, DS_Main_number);
                    break;
                case Command.AddHost:
                    if (this.OnAddHost != null)
                        this.OnAddHost(parameter, identifier, DS_Main_number);
                    break;
                case Command.EditHost:
                    if (this.OnEditHost != null)
                        this.OnEditHost(parameter, identifier, DS_Main_number);
                    break;
                case Command.CheckHost:
                    if (this.OnCheckHost != null)
                        this.OnCheckHost(parameter, identifier, DS_Main_number);
                    break;
                case Command.CheckGroup:
                    if (this.OnCheckGroup != null)
                        this.OnCheckGroup(parameter, identifier, DS_Main_number);
                    break;
                case Command.DeleteHost:
                    if (this.OnDelHost != null)
                        this.OnDelHost(parameter, identifier, DS_Main_number);
                    break;
                case Command.StartPingProcess:
                    if (this.OnStartPingProcess != null)
                        this.OnStartPingProcess(parameter, identifier, DS_Main_number);
                    break;
                case Command.StopPingProcess:
                    if (this.OnStopPingProcess != null)
                        this.OnStopPingProcess(parameter, identifier, DS_Main_number);
                    break;
                case Command.EmailNotification:
                    if (this.OnEmailNotifChanged != null)
                        this.OnEmailNotifChanged(parameter, identifier, DS_Main_number);
                    break;
                case Command.NetworkNotification:
                    if (this.OnNetworkNotifChanged != null)
                        this.OnNetworkNotifChanged(parameter, identifier, DS_Main_number);
                    break;
                case Command.ServiceSettings:
                    if (this.OnServiceSettingsChanged != null)
                        this.OnServiceSettingsChanged(parameter, identifier, DS_Main_number);
                    break;
                case Command.AddGroup:
                    if (this.OnAddGroup != null)
                        this.OnAddGroup(parameter, identifier, DS_Main_number);
                    break;
                case Command.EditGroup:
                    if (this.OnEditGroup != null)
                        this.OnEditGroup(parameter, identifier, DS_Main_number);
                    break;
                case Command.DeleteGroup:
                    if (this.OnDeleteGroup != null)
                        this.OnDeleteGroup(parameter, identifier, DS_Main_number);
                    break;
                case Command.ClearAlarmLog:
                    if (this.OnClearAlarmLog != null)
                        this.OnClearAlarmLog(parameter, identifier, DS_Main_number);
                    break;
                case Command.ClearPingLog:
                    if (this.OnClearPingLog != null)
                        this.OnClearPingLog(parameter, identifier, DS_Main_number);
                    break;
                case Command.ClearPingStatistics:
                    if (this.OnClearPingStatistics != null)
                        this.OnClearPingStatistics(parameter, identifier, DS_Main_number);
                    break;
                case Command.EmailTest:
                    if (this.OnEmailTest != null)
                        this.OnEmailTest(parameter, identifier, DS_Main_number);
                    break;
                case Command.Refresh:
                    if (this.OnRefresh != null)
                        this.OnRefresh(parameter, identifier, DS_Main_number);
                    break;
                case Command.ChangeLanguage:
                    if (this.OnChangeLanguage != null)
                        this.OnChangeLanguage(parameter, identifier, DS_Main_number);
                    break;
                case Command.StopTrialPingProcess:
                    if (this.OnStopTrialPingProcess != null)
                        this.OnStopTrialPingProcess(parameter, identifier, DS_Main_number);
                    break;
                case Command.ReloadDbPath:
                    if (this.OnChangeDbPath != null)
                        this.OnChangeDbPath(parameter, identifier, DS_Main_number);
                    break;
                case Command.NetSend:
                    if (this.OnNetSend != null)
                        this.OnNetSend(parameter, identifier, DS_Main_number);
                    break;
            }
        }
        #endregion

        

        #region get returned values
        //ez fuggvenyek hivve vannak a clienstbol

        public DataSet Get_DS_Main()
        {
            // From here on, each member forwards directly to a static ServerTalk member. The host
            // therefore reads and writes the same static data that ServerTalk's own code uses, and
            // no copy is kept in this class.
            return ServerTalk._Get_DS_Main();
        }

        public bool Save_DS_Main(DataSet _DS_Main)
        {
            // Returns ServerTalk's bool result unchanged.
            return ServerTalk._Save_DS_Main(_DS_Main);
        }

        public void Save_DT_Results(DataTable _DT_Results)
        {
            ServerTalk.Save_DT_Results(_DT_Results);
        }

        public DataSet Get_DS_Log()
        {
            return ServerTalk._Get_DS_Log();
        }

        /// <summary>
        /// All four values go through as strings, so any formatting of the date and status is up to
        /// the caller.
        /// </summary>
        public void Save_DS_log(string _TaskId, string _DateTime, string _Text, string _Status)
        {
            ServerTalk._Save_DS_Log(_TaskId, _DateTime, _Text, _Status);
        }

        public void Clear_DS_log(string _TaskId)
        {
             ServerTalk._Clear_DS_Log(_TaskId);
        }

        public DataSet Get_DS_CurrentTaskStatus()
        {
            return ServerTalk._Get_DS_CurrentTaskStatus();
        }

        public void Save_DS_CurrentTaskStatus(DataSet _DS_CurrentTaskStatus)
        {
            ServerTalk._Save_DS_CurrentTaskStatus(_DS_CurrentTaskStatus);
        }

        public void Save_AlarmTray(string _text)
        {
            ServerTalk._Save_AlarmTray(_text);
        }

        public void Save_AlarmSound(string _text)
        {
            ServerTalk._Save_AlarmSound(_text);
        }

        //vissza adja a torlendo id-jait
        public string[] _Get_CancelList()
        {
            // The array comes straight from ServerTalk without being filtered or copied here.
            return ServerTalk._Get_CancelList();
        }

        //keri a clistol, hogy manualisan el kell-e inditani egy thread-et
        public string[] _Get_ManualStartList()
        {
            return ServerTalk._Get_ManualStartList();
        }

        //vissza adja, hogy hanyadik konfiguracioban vagyunk
        public int _Get_DS_Main_Number
        {
            get
            {
                // There is no setter, so through this class the host can only read the number
                // ServerTalk holds.
                return ServerTalk.DS_Main_Number;
            }
        }

        //ez fuggveny hivodik meg lekerdezeshez
        public DataSet Get_DS_ServiceSettings()
        {
            // This calls ServerTalk's ForServer getter rather than a member that takes a DS_
            // prefix like the other getters.
            return ServerTalk.Get_DS_ServiceSettings_ForServer();
        }

        //lekeri a history tablat
        public void Get_DS_History()
        {
            ServerTalk._Get_DS_History();
        }

        /// <summary>
        /// Unlike Save_DS_log, this takes a typed DateTime and a byte status and passes them on as
        /// they are.
        /// </summary>
        public void Save_DS_History(string _TaskId, DateTime _DateTime, byte _Status, string _Source, string _Destination)
        {
            ServerTalk._Save_DS_History(_TaskId, _DateTime, _Status, _Source, _Destination);
        }

        public void Delete_TaskFromLogs(string taskId)
        {
            ServerTalk._Delete_TaskFromLogs(taskId);
        }

        public string Get_CommonAppDataPath()
        {
            return ServerTalk.Get_CommonAppDataPath();
        }

        public bool GetStatusOfShutdownWindows()
        {
            return ServerTalk.GetStatusOfShutdownWindows();
        }

        public bool GetStatusOfBackupProcess()
        {
            return ServerTalk.GetStatusOfBackupProcess();
        }

        public void SetStatusOfBackupProcess(bool value)
        {
            ServerTalk._SetStatusOfBackupProcess(value);
        }

        //erteket ad a tulajdonsaghoz ami guinak kell, hogy megjelenithesse a statuszt
        public bool StatusEmailNotification
        {
            get
            {
                // Both accessors go through ServerTalk's static property, so a value set here is
                // exactly what ServerTalk later reads, and the reverse.
                return ServerTalk.StatusEmailNotification;
            }
            set
            {
                ServerTalk.StatusEmailNotification = value;
            }
        }

        public bool StatusSmsNotification
        {
            get
            {
                // This works the same way as StatusEmailNotification, backed by ServerTalk's
                // static StatusSmsNotification.
                return ServerTalk.StatusSmsNotification;
            }
            set
            {
                ServerTalk.StatusSmsNotification = value;
            }
        }
        #endregion
    }



}
