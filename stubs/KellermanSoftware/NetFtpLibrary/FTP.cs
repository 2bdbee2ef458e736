// Stand-in for KellermanSoftware.NetFtpLibrary.FTP (not served): the FTP/FTPS client the backup
// jobs and the GUI call, handing the work on to FluentFTP. EnableSSL is explicit TLS (AUTH TLS),
// accepting the server's certificate as given. The licence arguments are ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using FluentFTP;
using FluentFTP.Helpers;
using FluentFTP.Proxy.SyncProxy;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Forwards the server operations to a FluentFTP client that Connect builds, choosing its class
    /// by the proxy kind (0 to 5; other kinds throw), so those operations need Connect first, since
    /// client is null before it. Remote names are made absolute by RemoteClient.Resolve against the
    /// directory tracked on the client side. Every operation except ParseDirectoryListing goes
    /// through Run, which raises FailureEvent with the exception and then rethrows it. Transfers
    /// copy through RemoteClient.Copy, whose progress returns by OnProgress as FileProgressEvent,
    /// and Log turns FluentFTP's log lines into CommandSentEvent and ResponseReceivedEvent.
    /// </summary>
    public class FTP : RemoteClient
    {
        public delegate void TransferProgressChangedEventHandler(object sender, TransferProgressChangedEventArgs e);
        public delegate void CommandSentEventHandler(object sender, CommandSentEventArgs e);
        public delegate void ResponseReceivedEventHandler(object sender, ResponseReceivedEventArgs e);
        public delegate void FailureEventHandler(object sender, Exception e);

        public class CommandSentEventArgs : EventArgs
        {
            public string command;
        }

        public class ResponseReceivedEventArgs : EventArgs
        {
            public string text;
        }

        public event TransferProgressChangedEventHandler FileProgressEvent;
        public event CommandSentEventHandler CommandSentEvent;
        public event ResponseReceivedEventHandler ResponseReceivedEvent;
        public event FailureEventHandler FailureEvent;

        FtpClient client;

        public FTP(string licenseUser, string licenseKey)
        {
            Port = 21;
            UsePassive = true;
            UseBinary = true;
        }

        public bool UsePassive { get; set; }
        public bool UseBinary { get; set; }
        public bool EnableSSL { get; set; }
        public FtpProxy Proxy { get; } = new FtpProxy();

        public override bool IsConnected
        {
            get { return client != null && client.IsConnected; }
        }

        public string LastFtpResponse
        {
            get { return client == null ? "" : client.LastReply.Code + " " + client.LastReply.Message; }
        }

        public void Connect()
        {
            Run(() =>
            {
                FtpProxyProfile profile = new FtpProxyProfile
                {
                    ProxyHost = Proxy.Host, ProxyPort = Proxy.Port, ProxyCredentials = new NetworkCredential(Proxy.UserName, Proxy.Password),
                    FtpHost = HostAddress, FtpPort = Port, FtpCredentials = new NetworkCredential(UserName, Password)
                };
                switch ((int)Proxy.Type)
                {
                    case 0: client = new FtpClient(HostAddress, UserName, Password, Port); break;
                    case 1: client = new FtpClientHttp11Proxy(profile); break;
                    case 2: client = new FtpClientSocks4Proxy(profile); break;
                    case 3: client = new FtpClientSocks4aProxy(profile); break;
                    case 4: client = new FtpClientSocks5Proxy(profile); break;
                    case 5: client = new FtpClientUserAtHostProxy(profile); break;
                    default: throw new NotSupportedException("The proxy kind " + Proxy.Type + " is not available.");
                }
                client.Config.EncryptionMode = EnableSSL ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
                client.Config.ValidateAnyCertificate = true;
                client.Config.DataConnectionType = UsePassive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
                client.LegacyLogger = Log;
                client.Connect();
                SetStartDirectory(client.GetWorkingDirectory());
                return 0;
            });
        }

        public void Disconnect()
        {
            Run(() => { client.Disconnect(); return 0; });
        }

        public override void Dispose()
        {
            if (client != null) client.Dispose();
            client = null;
        }

        public bool DirectoryExists(string path)
        {
            return Run(() => client.DirectoryExists(Resolve(path)));
        }

        public bool FileExists(string path)
        {
            return Run(() => client.FileExists(Resolve(path)));
        }

        public void CreateDirectory(string name)
        {
            Run(() => client.CreateDirectory(Resolve(name)));
        }

        public void DeleteDirectory(string name)
        {
            Run(() => { client.DeleteDirectory(Resolve(name)); return 0; });
        }

        public void DeleteFile(string path)
        {
            Run(() => { client.DeleteFile(Resolve(path)); return 0; });
        }

        /// <summary>The server's time as MDTM gives it (UTC); the callers add their own hour offset.</summary>
        public DateTime GetFileDate(string path)
        {
            return Run(() => client.GetModifiedTime(Resolve(path)));
        }

        public long GetFileSize(string path)
        {
            return Run(() => client.GetFileSize(Resolve(path)));
        }

        /// <summary>The current directory, led by "." and ".." as the callers expect.</summary>
        public List<FTPFileInfo> GetDirectoryListing()
        {
            return Run(() => ToFileInfos(client.GetListing(Resolve(""))));
        }

        public string GetRawDirectoryListing()
        {
            return Run(() =>
            {
                List<string> lines = new List<string>();
                foreach (FtpListItem item in client.GetListing(Resolve(""), FtpListOption.ForceList))
                    lines.Add(item.Input);
                return string.Join("\r\n", lines);
            });
        }

        public List<FTPFileInfo> ParseDirectoryListing(string listing)
        {
            FtpListParser parser = new FtpListParser(client);
            parser.Init(client.ServerOS, FtpParser.Auto);
            List<FtpListItem> items = new List<FtpListItem>();
            foreach (string line in listing.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                FtpListItem item = parser.ParseSingleLine(Resolve(""), line, client.Capabilities, false);
                if (item != null) items.Add(item);
            }
            return ToFileInfos(items);
        }

        public void UploadFile(string localFile, string remoteFile)
        {
            Run(() =>
            {
                using (FileStream local = File.OpenRead(localFile))
                {
                    string path = Resolve(remoteFile);
                    if (!OverwriteFiles && client.FileExists(path))
                        throw new IOException("The file " + path + " exists.");
                    using (Stream remote = client.OpenWrite(path, DataType, false))
                        Copy(local, remote, local.Length);
                }
                return client.GetReply();
            });
        }

        public void DownloadFile(string localFile, string remoteFile)
        {
            DownloadFile(localFile, remoteFile, 0);
        }

        public void DownloadFile(string localFile, string remoteFile, long offset)
        {
            Run(() =>
            {
                string path = Resolve(remoteFile);
                long size = client.GetFileSize(path);
                using (FileStream local = OpenLocalForDownload(localFile, offset))
                using (Stream remote = client.OpenRead(path, DataType, offset, false))
                    Copy(remote, local, size);
                return client.GetReply();
            });
        }

        protected override void ChangeDirectory(string path)
        {
            Run(() => { client.SetWorkingDirectory(path); return 0; });
        }

        protected override void OnProgress(long bytesTransferred, int percent)
        {
            FileProgressEvent?.Invoke(this, new TransferProgressChangedEventArgs { BytesTransferred = bytesTransferred, ProgressPercentage = percent });
        }

        FtpDataType DataType
        {
            get { return UseBinary ? FtpDataType.Binary : FtpDataType.ASCII; }
        }

        static List<FTPFileInfo> ToFileInfos(IEnumerable<FtpListItem> items)
        {
            List<FTPFileInfo> infos = new List<FTPFileInfo>
            {
                new FTPFileInfo { FileName = ".", IsDirectory = true },
                new FTPFileInfo { FileName = "..", IsDirectory = true }
            };
            foreach (FtpListItem item in items)
            {
                if (item.Name != "." && item.Name != "..")
                    infos.Add(new FTPFileInfo { FileName = item.Name, IsDirectory = item.Type == FtpObjectType.Directory, SizeInBytes = item.Size });
            }
            return infos;
        }

        /// <summary>FluentFTP's log lines "Command: ..." and "Response: ..." become the two events.</summary>
        void Log(FtpTraceLevel level, string line)
        {
            if (line.StartsWith("Command:"))
                CommandSentEvent?.Invoke(this, new CommandSentEventArgs { command = line.Substring(8).Trim() });
            else if (line.StartsWith("Response:"))
                ResponseReceivedEvent?.Invoke(this, new ResponseReceivedEventArgs { text = line.Substring(9).Trim() });
        }

        /// <summary>Runs one operation, raising FailureEvent with its error before passing it on.</summary>
        T Run<T>(Func<T> operation)
        {
            try
            {
                return operation();
            }
            catch (Exception e)
            {
                FailureEvent?.Invoke(this, e);
                throw;
            }
        }
    }
}
