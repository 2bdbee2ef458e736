using System;
using System.Data;

namespace Aldaro
{
    /// <summary>
    /// Editor for one sync task (TaskType 100 and above): the backup task editor with the sync
    /// options (direction, action on an existing file, delete what is gone) in place of the
    /// backup and zip options.
    /// </summary>
    public class ProfileSyncForm : ProfileBackupForm
    {
        public ProfileSyncForm(bool isEdit, DataSet DS_Main, string taskName)
            : base(isEdit, DS_Main, taskName, true)
        {
        }
    }
}
