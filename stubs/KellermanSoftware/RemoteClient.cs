// Stand-in for the KellermanSoftware FTP and SFTP libraries (not served): the part that FTP and
// SFTP share. Connection settings, a client-side current directory that relative names resolve
// against, and the stream copy that reports cumulative progress and stops on Cancel().
using System;
using System.Collections.Generic;
using System.IO;

namespace KellermanSoftware
{
    public abstract class RemoteClient : IDisposable
    {
        string currentDirectory = "/";
        volatile bool cancelled;
        DateTime transferStart;
        long transferBytes;

        public string HostAddress { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool OverwriteFiles { get; set; }
        public bool OverwriteReadOnlyFiles { get; set; }

        public abstract bool IsConnected { get; }

        /// <summary>Absolute, always ends with "/". Setting a relative name moves below the current one.</summary>
        public string CurrentDirectory
        {
            get { return currentDirectory == "/" ? "/" : currentDirectory + "/"; }
            set
            {
                string path = Resolve(value);
                if (IsConnected)
                {
                    ChangeDirectory(path);
                }
                currentDirectory = path;
            }
        }

        public string ParentDirectory
        {
            get
            {
                string parent = Resolve("..");
                return parent == "/" ? "/" : parent + "/";
            }
        }

        public double KiloBytePerSecond
        {
            get
            {
                double seconds = (DateTime.Now - transferStart).TotalSeconds;
                return seconds > 0 ? transferBytes / 1024.0 / seconds : 0;
            }
        }

        /// <summary>Stops the transfer in progress; may be called from the progress event.</summary>
        public void Cancel()
        {
            cancelled = true;
        }

        /// <summary>No caller reads an hour difference, so nothing is measured.</summary>
        public void CalcHourDifference()
        {
        }

        public abstract void Dispose();

        protected abstract void ChangeDirectory(string path);

        protected abstract void OnProgress(long bytesTransferred, int percent);

        /// <summary>Sets the current directory without asking the server (after login).</summary>
        protected void SetStartDirectory(string path)
        {
            currentDirectory = Resolve(path);
        }

        /// <summary>The absolute server path for a name relative to the current directory.</summary>
        protected string Resolve(string name)
        {
            List<string> parts = new List<string>();
            string path = name.StartsWith("/") ? name : currentDirectory + "/" + name;
            foreach (string part in path.Split('/'))
            {
                if (part == "..")
                {
                    if (parts.Count > 0) parts.RemoveAt(parts.Count - 1);
                }
                else if (part.Length > 0 && part != ".")
                {
                    parts.Add(part);
                }
            }
            return "/" + string.Join("/", parts);
        }

        /// <summary>Opens the local file a download writes to, honouring the overwrite settings.</summary>
        protected FileStream OpenLocalForDownload(string localFile, long offset)
        {
            if (File.Exists(localFile))
            {
                if (!OverwriteFiles && offset == 0)
                    throw new IOException("The file " + localFile + " exists.");
                if (OverwriteReadOnlyFiles)
                    File.SetAttributes(localFile, File.GetAttributes(localFile) & ~FileAttributes.ReadOnly);
            }
            FileStream local = new FileStream(localFile, offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write);
            local.SetLength(offset);
            local.Position = offset;
            return local;
        }

        /// <summary>Copies to the end, raising progress with the bytes so far; Cancel() makes it throw.</summary>
        protected void Copy(Stream from, Stream to, long total)
        {
            byte[] buffer = new byte[65536];
            int read;
            cancelled = false;
            transferStart = DateTime.Now;
            transferBytes = 0;
            while (!cancelled && (read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, read);
                transferBytes += read;
                OnProgress(transferBytes, total > 0 ? (int)(transferBytes * 100 / total) : 100);
            }
            if (cancelled)
                throw new OperationCanceledException("The transfer was cancelled.");
        }
    }
}
