// Stand-in for KellermanSoftware.NetSFtpLibrary.SFTP (not served): the SFTP client the backup
// jobs and the GUI call, handing the work on to SSH.NET. It logs in with the password, and with
// SshKeyFile when one is given. The licence arguments are ignored. SFTP has no text commands, so
// CommandSentEvent names each operation and ResponseReceivedEvent gives "OK" or the error.
using System;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace KellermanSoftware.NetSFtpLibrary
{
    /// <summary>
    /// Forwards the server operations to an SSH.NET SftpClient that Connect builds, after mapping
    /// proxy kinds 0 to 3 to SSH.NET's proxy types (other kinds throw), so those operations need
    /// Connect first, since client is null before it. Every operation goes through Run, which
    /// raises CommandSentEvent before the work and ResponseReceivedEvent in its finally block, so
    /// the second event still fires when the exception is rethrown. Remote names are made absolute
    /// by RemoteClient.Resolve against the client-side current directory, and transfers copy
    /// through RemoteClient.Copy, whose progress returns by OnProgress as FileProgressEvent.
    /// </summary>
    public class SFTP : RemoteClient
    {
        public delegate void TransferProgressChangedEventHandler(object sender, TransferProgressChangedEventArgs e);
        public delegate void CommandSentEventHandler(object sender, CommandSentEventArgs e);
        public delegate void ResponseReceivedEventHandler(object sender, ResponseReceivedEventArgs e);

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

        SftpClient client;

        public SFTP(string licenseUser, string licenseKey)
        {
            Port = 22;
        }

        public string SshKeyFile { get; set; }
        public string SshPassphrase { get; set; }
        public SftpProxy Proxy { get; } = new SftpProxy();
        public string LastFtpResponse { get; private set; } = "";

        public override bool IsConnected
        {
            get { return client != null && client.IsConnected; }
        }

        public void Connect()
        {
            Run("CONNECT " + HostAddress + ":" + Port, () =>
            {
                List<AuthenticationMethod> logins = new List<AuthenticationMethod> { new PasswordAuthenticationMethod(UserName, Password ?? "") };
                if (!string.IsNullOrEmpty(SshKeyFile))
                    logins.Add(new PrivateKeyAuthenticationMethod(UserName, new PrivateKeyFile(SshKeyFile, SshPassphrase)));
                ProxyTypes kind;
                switch ((int)Proxy.Type)
                {
                    case 0: kind = ProxyTypes.None; break;
                    case 1: kind = ProxyTypes.Http; break;
                    case 2: kind = ProxyTypes.Socks4; break;
                    case 3: kind = ProxyTypes.Socks5; break;
                    default: throw new NotSupportedException("The proxy kind " + Proxy.Type + " is not available for SFTP.");
                }
                client = new SftpClient(new ConnectionInfo(HostAddress, Port, UserName, kind, Proxy.Host, Proxy.Port,
                    Proxy.UserName, Proxy.Password, logins.ToArray()));
                client.Connect();
                SetStartDirectory(client.WorkingDirectory);
                return 0;
            });
        }

        public void Disconnect()
        {
            Run("DISCONNECT", () => { client.Disconnect(); return 0; });
        }

        public override void Dispose()
        {
            if (client != null) client.Dispose();
            client = null;
        }

        public bool DirectoryExists(string path)
        {
            return Run("STAT " + Resolve(path), () => client.Exists(Resolve(path)) && client.GetAttributes(Resolve(path)).IsDirectory);
        }

        public bool FileExists(string path)
        {
            return Run("STAT " + Resolve(path), () => client.Exists(Resolve(path)) && !client.GetAttributes(Resolve(path)).IsDirectory);
        }

        /// <summary>Like FTP's, it leaves a directory that exists as it is.</summary>
        public void CreateDirectory(string name)
        {
            Run("MKDIR " + Resolve(name), () =>
            {
                if (!client.Exists(Resolve(name))) client.CreateDirectory(Resolve(name));
                return 0;
            });
        }

        public void DeleteDirectory(string name)
        {
            Run("RMDIR " + Resolve(name), () => { client.DeleteDirectory(Resolve(name)); return 0; });
        }

        public void DeleteFile(string path)
        {
            Run("REMOVE " + Resolve(path), () => { client.DeleteFile(Resolve(path)); return 0; });
        }

        /// <summary>The server's time in UTC, as FTP's MDTM gives it; the callers add their own hour offset.</summary>
        public DateTime GetFileDate(string path)
        {
            return Run("STAT " + Resolve(path), () => client.GetLastWriteTimeUtc(Resolve(path)));
        }

        public long GetFileSize(string path)
        {
            return Run("STAT " + Resolve(path), () => client.GetAttributes(Resolve(path)).Size);
        }

        /// <summary>The current directory, led by "." and ".." as the callers expect.</summary>
        public List<FTPFileInfo> GetDirectoryListing()
        {
            return Run("READDIR " + Resolve(""), () =>
            {
                List<FTPFileInfo> infos = new List<FTPFileInfo>
                {
                    new FTPFileInfo { FileName = ".", IsDirectory = true },
                    new FTPFileInfo { FileName = "..", IsDirectory = true }
                };
                foreach (ISftpFile file in client.ListDirectory(Resolve("")))
                {
                    if (file.Name != "." && file.Name != "..")
                        infos.Add(new FTPFileInfo { FileName = file.Name, IsDirectory = file.IsDirectory, SizeInBytes = file.Length });
                }
                return infos;
            });
        }

        public void UploadFile(string localFile, string remoteFile)
        {
            Run("PUT " + Resolve(remoteFile), () =>
            {
                using (FileStream local = File.OpenRead(localFile))
                {
                    if (!OverwriteFiles && client.Exists(Resolve(remoteFile)))
                        throw new IOException("The file " + Resolve(remoteFile) + " exists.");
                    using (Stream remote = client.Create(Resolve(remoteFile)))
                        Copy(local, remote, local.Length);
                }
                return 0;
            });
        }

        public void DownloadFile(string localFile, string remoteFile)
        {
            DownloadFile(localFile, remoteFile, 0);
        }

        public void DownloadFile(string localFile, string remoteFile, long offset)
        {
            Run("GET " + Resolve(remoteFile), () =>
            {
                using (FileStream local = OpenLocalForDownload(localFile, offset))
                using (Stream remote = client.OpenRead(Resolve(remoteFile)))
                {
                    remote.Seek(offset, SeekOrigin.Begin);
                    Copy(remote, local, remote.Length);
                }
                return 0;
            });
        }

        protected override void ChangeDirectory(string path)
        {
            Run("CD " + path, () => { client.ChangeDirectory(path); return 0; });
        }

        protected override void OnProgress(long bytesTransferred, int percent)
        {
            FileProgressEvent?.Invoke(this, new TransferProgressChangedEventArgs { BytesTransferred = bytesTransferred, ProgressPercentage = percent });
        }

        /// <summary>Runs one operation between the two events, keeping its answer in LastFtpResponse.</summary>
        T Run<T>(string command, Func<T> operation)
        {
            CommandSentEvent?.Invoke(this, new CommandSentEventArgs { command = command });
            try
            {
                T result = operation();
                LastFtpResponse = "OK";
                return result;
            }
            catch (Exception e)
            {
                LastFtpResponse = e.Message;
                throw;
            }
            finally
            {
                ResponseReceivedEvent?.Invoke(this, new ResponseReceivedEventArgs { text = LastFtpResponse });
            }
        }
    }
}
