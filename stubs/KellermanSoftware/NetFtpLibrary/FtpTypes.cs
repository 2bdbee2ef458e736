// Stand-in for the KellermanSoftware FTP library (not served): the listing entry, progress
// arguments and proxy settings that KellermanSoftware.NetFtpLibrary.FTP uses.
using System;

namespace KellermanSoftware.NetFtpLibrary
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
        // HTTP 1.1 CONNECT
        HTTP = 1, ftpHTTP11 = 1, ftpHTTP10 = 1, ftHTTPConnect = 1, ftHTTPUser = 1, ftHTTPUserSite = 1, ftpProxyConnect = 1,
        // SOCKS
        ftpSOCKS4 = 2, ftpProxySocks4 = 2,
        ftSOCKS4A = 3,
        SOCKS5 = 4, ftpSOCKS5 = 4, ftSOCKS5 = 4,
        // FTP gateway logging in as USER user@host
        UserAtSite = 5, ftpUSER = 5, ftpUSER_at_logon_at_site = 5, PerformProxyLogin = 5, ftpProxyWinGate = 5, ftpProxyFtp = 5,
        // FTP gateways driven by SITE/OPEN or own commands: FluentFTP has none of these
        FTPSite = 6, OPEN = 6, ftpSITE = 6, ftpOPEN_site_port = 6, FTP_OPEN_or_SITE_host_port = 6,
        ftpUSER_site_logon_site = 6, ftpUSER_remoteID_fireID_site = 6, ftCustom = 6, ftpProxyCustom = 6, ftpProxyExternal = 6
    }

    public class FtpProxy
    {
        public ProxyType Type { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
