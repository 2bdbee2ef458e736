/*
 * Starts an FTP server and an SFTP server on loopback once for each test class that uses this
 * fixture, and stops them in Dispose. The constructor empties FtpRoot and starts pyftpdlib with
 * one writable account on it. It then makes sure the SFTP account exists with a known password and
 * writes a private sshd config and host key under SshDir. Finally it starts sshd in the foreground
 * and blocks until both ports answer, or throws after 20 seconds. Both server processes are kept
 * in fields so that Dispose can kill them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace AldaroService.Tests
{
    /// <summary>
    /// The two servers the FTP/SFTP jobs talk to, from Debian's packages, on loopback ports:
    /// pyftpdlib on 2121 serving FtpRoot, and a private sshd on 2222 (own config and host key)
    /// whose test account SftpUser logs in with a password. Both are stopped at the end.
    /// </summary>
    public class FtpServers : IDisposable
    {
        public const int FtpPort = 2121, SftpPort = 2222;
        public const string FtpUser = "aldaro", FtpPassword = "ftp-pass";
        public const string SftpUser = "aldaro-sftp", SftpPassword = "sftp-pass";
        public const string FtpRoot = "/tmp/aldaro-ftp";
        /// <summary>
        /// useradd -m creates this home. The config sets no chroot, so a path under it means the
        /// same thing to the SFTP login and to the local disk.
        /// </summary>
        public const string SftpHome = "/home/" + SftpUser;
        /// <summary>
        /// Holds the host key, config and pid file; it is wiped at each start.
        /// </summary>
        private const string SshDir = "/tmp/aldaro-sshd";

        private readonly Process ftp;
        private readonly Process sshd;

        public FtpServers()
        {
            // FtpRoot is deleted and recreated so each fixture starts from an empty server tree.
            if (Directory.Exists(FtpRoot))
                Directory.Delete(FtpRoot, true);
            Directory.CreateDirectory(FtpRoot);
            // pyftpdlib flags: -i bind address, -p port, -u and -P the single account, -d its root
            // folder, and -w write permission.
            ftp = Start("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + FtpPort + " -u " + FtpUser + " -P " + FtpPassword + " -d " + FtpRoot + " -w");

            // id -u exits non-zero when the account does not exist. Only then is the account
            // created, with a home folder and a shell that refuses interactive logins.
            if (Run("id", "-u " + SftpUser) != 0)
                Run("useradd", "-m -s /usr/sbin/nologin " + SftpUser);
            // The password is set on every start, so an account that already exists still matches
            // SftpPassword.
            Run("sh", "-c \"echo " + SftpUser + ":" + SftpPassword + " | chpasswd\"");
            // sshd will not start without its privilege separation directory under /run.
            Directory.CreateDirectory("/run/sshd");
            if (Directory.Exists(SshDir))
                Directory.Delete(SshDir, true);
            Directory.CreateDirectory(SshDir);
            // A new ed25519 host key is made in the freshly wiped SshDir.
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + SshDir + "/host_key");
            // The config sets its own port, a loopback-only listener, the private host key and pid
            // file, and password logins without PAM. It allows only SftpUser and serves SFTP
            // in-process through internal-sftp.
            File.WriteAllText(SshDir + "/sshd_config", "Port " + SftpPort + "\nListenAddress 127.0.0.1\nHostKey " + SshDir + "/host_key\n"
                + "PidFile " + SshDir + "/sshd.pid\nPasswordAuthentication yes\nKbdInteractiveAuthentication no\nUsePAM no\n"
                + "AllowUsers " + SftpUser + "\nSubsystem sftp internal-sftp\n");
            // -D keeps sshd in the foreground so this Process tracks the server itself; -e sends
            // its log to stderr; -f reads the private config.
            sshd = Start("/usr/sbin/sshd", "-D -e -f " + SshDir + "/sshd_config");

            if (!ServiceFixture.WaitUntil(() => ServiceFixture.PortAnswers(FtpPort) && ServiceFixture.PortAnswers(SftpPort), TimeSpan.FromSeconds(20)))
                throw new InvalidOperationException("pyftpdlib or sshd did not start on " + FtpPort + "/" + SftpPort);
        }

        /// <summary>An empty folder on the SFTP account, as the service sees it and as it is on disk.</summary>
        public string NewSftpFolder(string name)
        {
            // The folder is only deleted, never created; the tests leave its creation to the
            // service's first run.
            string path = SftpHome + "/" + name;
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            return path;
        }

        /// <summary>
        /// Both output streams are redirected and read asynchronously with no handler attached.
        /// Their lines are drained and discarded, so the child never blocks on a full pipe.
        /// </summary>
        private static Process Start(string file, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Runs a helper command to completion and returns its exit code; the Process handle is
        /// disposed afterwards.
        /// </summary>
        private static int Run(string file, string arguments)
        {
            using (Process process = Start(file, arguments))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public void Dispose()
        {
            // Each server is killed if it is still running, then waited on before its handle is
            // released.
            foreach (Process server in new[] { ftp, sshd })
            {
                if (!server.HasExited)
                    server.Kill();
                server.WaitForExit();
                server.Dispose();
            }
        }
    }
}
