// Stand-in for the KellermanSoftware SFTP library (not served): the listing entry, progress
// arguments and proxy settings that KellermanSoftware.NetSFtpLibrary.SFTP uses.
using System;

namespace KellermanSoftware.NetSFtpLibrary
{
    public class FTPFileInfo
    {
        public string FileName { get; set; }
        public bool IsDirectory { get; set; }
        public long SizeInBytes { get; set; }
    }

    public class TransferProgressChangedEventArgs : EventArgs
    {
        public long BytesTransferred { get; set; }
        public int ProgressPercentage { get; set; }
    }

    /// <summary>Names that share a value are the same kind of proxy (0: none).</summary>
    public enum ProxyType
    {
        HTTP = 1, ftpHTTP11 = 1, ftpHTTP10 = 1, ftHTTPConnect = 1, HTTP1_1_CONNECT = 1, ftpProxyConnect = 1,
        SOCKS4 = 2, ftSOCKS4A = 2,
        SOCKS5 = 3, ftpSOCKS5 = 3, ftSOCKS5 = 3,
        // FTP gateways: an SSH connection cannot pass through them
        ftpSITE = 4, ftpProxyWinGate = 4, ftpProxyFtp = 4
    }

    public class SftpProxy
    {
        public ProxyType Type { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
