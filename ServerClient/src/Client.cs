/*
 * Connects a named user to a remote ServerTalk service over .NET Remoting and exposes the
 * service's operations as local methods and properties. Either constructor runs Init_Comms, which
 * opens a local TCP channel on the first free port from 9003 so the server can call back. It then
 * gets a proxy to the service at the configured address, port and name and registers a callback
 * under the user name. Server callbacks pass through CallbackSink into Server_to_Me, which raises
 * OnServerToClient. The remaining public methods and properties forward straight to the proxy, so
 * each one is a network round trip.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Data;
using System.Collections.Generic;


namespace ServerClient
{
    public class Client
    {
        private TcpChannel channel;
        private ServerTalk RemoteService;
        private CallbackSink cSink;
        private string MyUser;
        /// <summary>
        /// Guards Init_Comms so the channel and callback registration are set up once.
        /// Unregistration resets it.
        /// </summary>
        private bool Comms_Inited = false;
        /// <summary>
        /// Raised for each server callback with either a text message or a data message, and null
        /// in the other slot.
        /// </summary>
        public event delOnServerToClient OnServerToClient;
        /// <summary>
        /// These defaults (localhost, port 8500, service name TalkIsGood) are used only by the
        /// single-argument constructor. The four-argument constructor overwrites all three.
        /// </summary>
        private string Adress = "localhost";
        private int Port = 8500;
        private string ServiceName = "TalkIsGood";


        /// <summary>
        /// If Init_Comms throws, no Client is created. So any constructed instance holds a proxy in
        /// RemoteService.
        /// </summary>
        public Client(string UserName)
        {
            MyUser = UserName;
            Init_Comms(UserName);
        }

        public Client(string UserName,string IpAddress,int Port,string Identifier)
        {
            MyUser = UserName;
            Adress = IpAddress;
            this.Port = Port;
            this.ServiceName = Identifier;
            Init_Comms(UserName);
        }
       
        /// <summary>
        /// Listener setup must come before the proxy call, because the callback delegate handed to
        /// the server needs a registered channel to be called through.
        /// </summary>
        private void Init_Comms(string UName)
        {
            if (!Comms_Inited)
            {
                // Comm stuff
                cSink = new CallbackSink();
                // Subscribed before any registration, so a callback arriving right after
                // RegisterHostToClient already reaches Server_to_Me.
                cSink.OnHostToClient += new delCommsInfoId(this.Server_to_Me);

                // First port tried for the local callback listener. Each SocketException moves to
                // the next port, so if 9003 and 9004 are busy the channel ends up on 9005.
                int port = 9003;
                bool Done = false;

                do
                {
                    try
                    {

                        System.Collections.IDictionary props = new System.Collections.Hashtable();
                        props["port"] = port;
                        // The channel is named after the user name passed in.
                        props["name"] = UName;
                        BinaryServerFormatterSinkProvider serverProv = new BinaryServerFormatterSinkProvider();
                        // Full filtering lets the listener deserialize the delegate and object
                        // references that remoting callbacks carry. The default Low level rejects
                        // them.
                        serverProv.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
                        channel = new TcpChannel(props, null, serverProv);

                        // Any failure other than a socket error stops the listener that may
                        // already be running and rethrows, ending construction.
                        ChannelServices.RegisterChannel(channel, false);

                        Done = true;
                    }
                    catch (System.Net.Sockets.SocketException)
                    { 
                        ++port;
                    }
                    catch
                    {
                        if (channel != null) channel.StopListening(null);
                        throw;
                    }

                }
                while (!Done);

                try
                {
                    // Activator.GetObject only builds a proxy and does not contact the server. The
                    // first real network call is RegisterHostToClient on the next line.
                    RemoteService = (ServerTalk)Activator.GetObject(typeof (ServerTalk), "tcp://"+ Adress + ":" + Port.ToString() + "/"+ServiceName);
                    // Hands the server a delegate to the sink's handler, keyed by user name. The
                    // server invokes it through the channel registered above.
                    RemoteService.RegisterHostToClient(UName, new delCommsInfoId(cSink.HandleToClient));
                }
                catch(Exception errormsg)
                {
                    // On failure the local channel is released so a later attempt can register a
                    // new one.
                    ChannelServices.UnregisterChannel(channel);
                    
                    throw errormsg;
                } 
                Comms_Inited = true;
            }
        }

        /// <summary>
        /// Unregistration
        /// </summary>

        public void Unregistration()
        {
            // Does nothing when comms were never set up or were already torn down, so calling it
            // twice is harmless.
            if (Comms_Inited)
            {
                // Only the local listener is removed. RemoteService is left as it is, so later
                // forwarding calls still go to the server proxy.
                ChannelServices.UnregisterChannel(channel);
                Comms_Inited = false;
            }
        }
    

        /// <summary>
        /// The identifier from the server is passed through unchanged.
        /// </summary>
        private void Server_to_Me(CommsInfo info, string identifier)
        {
             if (OnServerToClient != null) 
             {
                 // A non-null text message wins. DataMessage is sent only when Message is null,
                 // and in that case the first event argument is null.
                 if (info.Message != null)
                 {
                     OnServerToClient(info.Message, null, identifier);
                 }
                 else
                 {
                     OnServerToClient(null, info.DataMessage, identifier);
                 }
            }
        }

        public DataSet Get_DS_Main()
        {
            // This and each wrapper below forward one call to the proxy. Remoting or server
            // exceptions reach the caller unchanged.
            return RemoteService.Get_DS_Main();
        }

        public bool Save_DS_Main(DataSet _DS_Main)
        {
            return RemoteService.Save_DS_Main(_DS_Main);
        }

        public object[] Get_DT_Results(Object par)
        {
            return RemoteService.Get_DT_Results(par);
        }

        public List<string> Get_AlarmTray()
        {
            return RemoteService.Get_AlarmTray();
        }

        public List<string> Get_AlarmSound()
        {
            return RemoteService.Get_AlarmSound();
        }

        /// <summary>
        /// For Cancel By Exception notification
        /// </summary>
        /// <param name="taskId"></param>
        public void Save_CancelList(string taskId)
        {
            // Forwards to the server's underscore-prefixed method and returns nothing to confirm
            // the save.
            RemoteService._Save_CancelList(taskId);
        }

        /// <summary>
        /// For Manual Start By Exception notification
        /// </summary>
        /// <param name="taskId"></param>
        public void Save_ManualStartList(string taskId)
        {
            RemoteService._Save_ManualStartList(taskId);
        }

        /// <summary>
        /// Communicate DataSet Service Settings 
        /// </summary>
        /// <returns></returns>
        public DataSet Get_DS_ServiceSettings()
        {
            // The service method has a different name from this wrapper:
            // Get_ServiceSettings_ForClient.
            return RemoteService.Get_ServiceSettings_ForClient();
        }

        /// <summary>
        /// Service setting save through server 
        /// </summary>
        /// <param name="FromClientDataSet"></param>
        /// <returns></returns>
        public DataSet Save_DS_ServiceSettings(DataSet FromClientDataSet)
        {
            // Returns the DataSet the server sends back, not the one passed in.
            return RemoteService.Save_DS_ServiceSettings(FromClientDataSet);
        }
         /// <summary>
         /// set to false or true
         /// SendMail notification 
         /// </summary>
        public bool StatusEmailNotification
        {
            // Each get or set of these status properties is a separate remote property access on
            // the server object, and nothing is cached locally.
            get { return RemoteService._StatusEmailNotification; }
            set { RemoteService._StatusEmailNotification = value; }
        }
        /// <summary>
        /// Set to false or true
        /// Sound  notification 
        /// </summary>
        public bool StatusSoundNotification
        {
            get { return RemoteService._StatusSoundNotification; }
            set { RemoteService._StatusSoundNotification = value; }
        }
        /// <summary>
        /// set to false or true
        /// Tray  notification 
        /// </summary>
        public bool StatusTrayNotification
        {
            get { return RemoteService._StatusTrayNotification; }
            set { RemoteService._StatusTrayNotification = value; }
        }
        /// <summary>
        /// set to false or true
        /// SMS notification 
        /// </summary>
        public bool StatusSmsNotification
        {
            get { return RemoteService._StatusSmsNotification; }
            set { RemoteService._StatusSmsNotification = value; }
        }
        /// <summary>
        /// Reloads the task history (history.xml) in the service
        /// </summary>
        public void Get_DS_History()
        {
           // This overload takes no arguments and returns nothing, unlike the task-specific
           // overload further down.
           RemoteService.Get_DS_History();
        }
        /// <summary>
        /// memorize main loop run loops in the service 
        /// </summary>
        /// <returns></returns>
        public int Get_StartTrn()
        {
            return RemoteService.Get_StartTrn();
        }
        /// <summary>
        /// memorize run loops in the service 
        /// </summary>
        /// <returns></returns>
        public bool Get_Flagtmr()
        {
            return RemoteService.Get_Flagtmr();
        }
        /// <summary>
        /// Show history( log) of tasks which is identified by _taskId 
        /// </summary>
        /// <param name="_taskId"></param>
        /// <returns></returns>
        public DataSet Get_DS_History(String _taskId)
        {
            // The task id is passed to the server as given.
            return RemoteService.Get_DS_History(_taskId);
        }
        /// <summary>
        /// Clear history( log) of task which is identified by _taskId
        /// </summary>
        /// <param name="_taskId"></param>
        /// <returns></returns>
        public DataSet Clear_DS_History(String _taskId)
        {
            return RemoteService.Clear_DS_History(_taskId);
        }
        /// <summary>
        /// Shutdown the computer ,Program ()      
        /// </summary>
        public void ShutDownWindows()
        {
            // Only issues the request. GetStatusOfShutdownWindows below queries the server for the
            // state.
            RemoteService.ShutDownWindows();
        }
        /// <summary>
        /// It checks whether the computer ,program shutdown process
        /// </summary>
        /// <returns></returns>
        public bool GetStatusOfShutdownWindows()
        {
            return RemoteService._GetStatusOfShutdownWindows();
        }

        public void SetStatusOfBackupProcess(bool value)
        {
            // The value is passed straight to the server, and no local state changes.
            RemoteService.SetStatusOfBackupProcess(value);
        }
    }
}
