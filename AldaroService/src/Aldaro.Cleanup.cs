/*
 * Empties the Tmp and TmpZip folders under the server's common application data path on each
 * cleanup timer tick. The handler stops its timer, waits for another thread to set isIdle, and
 * deletes files while isCleaning is true. It then clears isCleaning and restarts the timer, so one
 * pass finishes before the next can begin.
 */
using System;
using System.ServiceProcess;
using System.IO;
using ServerClient;
using System.Xml.Serialization;
using Verifide.ServiceUtils;
using Ionic.Zip;
using System.Threading;
using System.Security.Cryptography;
using System.Data.Sql;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace Aldaro
{
	#region Main Class
    public partial class Aldaro : ServiceBase
    {
		#region Processes
        private void OnCleanupElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first keeps a second tick from entering while this one waits or deletes.
            cleanupTimer.Stop();
			isIdle = false;
			// isCleaning stays false during the wait and is set only once deletion starts.
			isCleaning = false;
            try
            {
				// Spins until another thread sets isIdle to true; isIdle is reset to
				// false just above, so every tick waits for a fresh load signal, and volatile
				// makes that write visible to this loop.
				while (isIdle == false) {}
			
				isCleaning = true;
	            DirectoryInfo ftmp = new DirectoryInfo(server.Get_CommonAppDataPath() + "\\Tmp");
	            if (ftmp.Exists)
	            {
	                // GetFiles lists top-level files only, so subfolders and their contents stay.
	                FileInfo[] files = ftmp.GetFiles();
	                if (files.Length > 0)
	                {
	                    foreach (FileInfo file in files)
	                    {
	                        // A file that cannot be deleted is skipped here and retried on a later
	                        // tick.
	                        try
	                        {
	                            file.Delete();
	                        }
	                        catch (Exception) 
						{ }
	                    }
	                }
	            }
	            DirectoryInfo ftmpz = new DirectoryInfo(server.Get_CommonAppDataPath() + "\\TmpZip");
	            if (ftmpz.Exists)
	            {
	                FileInfo[] files = ftmpz.GetFiles();
	                if (files.Length > 0)
	                {
	                    foreach (FileInfo file in files)
	                    {
	                        try
	                        {
	                            file.Delete();
	                        }
	                        catch (Exception) 
						{ }
	                    }
	                }
	            }
			}
			catch (Exception)
			{
			}
		
			// Reached after the try completes or the outer catch swallows an error.
			isCleaning = false;
    		cleanupTimer.Start();
        }
		#endregion
    }
    #endregion
}
