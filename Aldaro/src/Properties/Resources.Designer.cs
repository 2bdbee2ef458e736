//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx.
//------------------------------------------------------------------------------

namespace Aldaro.Properties {
    using System;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Aldaro.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   https://example.com/aldaro/buy
        /// </summary>
        internal static string BuyPage {
            get {
                return ResourceManager.GetString("BuyPage", resourceCulture);
            }
        }

        /// <summary>
        ///   Error:
        /// </summary>
        internal static string Common_Message1 {
            get {
                return ResourceManager.GetString("Common_Message1", resourceCulture);
            }
        }

        /// <summary>
        ///   Close Aldaro? Scheduled tasks will not start until Aldaro is opened again.
        /// </summary>
        internal static string Common_Message10 {
            get {
                return ResourceManager.GetString("Common_Message10", resourceCulture);
            }
        }

        /// <summary>
        ///   Response:
        /// </summary>
        internal static string Common_Message2 {
            get {
                return ResourceManager.GetString("Common_Message2", resourceCulture);
            }
        }

        /// <summary>
        ///   Command:
        /// </summary>
        internal static string Common_Message3 {
            get {
                return ResourceManager.GetString("Common_Message3", resourceCulture);
            }
        }

        /// <summary>
        ///   Could not connect to the Aldaro service. The program will close.
        /// </summary>
        internal static string Common_Message4 {
            get {
                return ResourceManager.GetString("Common_Message4", resourceCulture);
            }
        }

        /// <summary>
        ///   Status:
        /// </summary>
        internal static string Common_Message5 {
            get {
                return ResourceManager.GetString("Common_Message5", resourceCulture);
            }
        }

        /// <summary>
        ///   Duration:
        /// </summary>
        internal static string Common_Message6 {
            get {
                return ResourceManager.GetString("Common_Message6", resourceCulture);
            }
        }

        /// <summary>
        ///   Restore the files of the selected task from its destination?
        /// </summary>
        internal static string Common_Message7 {
            get {
                return ResourceManager.GetString("Common_Message7", resourceCulture);
            }
        }

        /// <summary>
        ///   Delete the selected task?
        /// </summary>
        internal static string Common_Message8 {
            get {
                return ResourceManager.GetString("Common_Message8", resourceCulture);
            }
        }

        /// <summary>
        ///   The computer will shut down after the current tasks. No task can be started now.
        /// </summary>
        internal static string Common_Message9 {
            get {
                return ResourceManager.GetString("Common_Message9", resourceCulture);
            }
        }

        /// <summary>
        ///   Cancelled
        /// </summary>
        internal static string Common_StatusMessage1 {
            get {
                return ResourceManager.GetString("Common_StatusMessage1", resourceCulture);
            }
        }

        /// <summary>
        ///   Restore cancelled
        /// </summary>
        internal static string Common_StatusMessage10 {
            get {
                return ResourceManager.GetString("Common_StatusMessage10", resourceCulture);
            }
        }

        /// <summary>
        ///   Completed
        /// </summary>
        internal static string Common_StatusMessage2 {
            get {
                return ResourceManager.GetString("Common_StatusMessage2", resourceCulture);
            }
        }

        /// <summary>
        ///   Completed with warnings
        /// </summary>
        internal static string Common_StatusMessage3 {
            get {
                return ResourceManager.GetString("Common_StatusMessage3", resourceCulture);
            }
        }

        /// <summary>
        ///   Partly completed
        /// </summary>
        internal static string Common_StatusMessage4 {
            get {
                return ResourceManager.GetString("Common_StatusMessage4", resourceCulture);
            }
        }

        /// <summary>
        ///   Failed
        /// </summary>
        internal static string Common_StatusMessage5 {
            get {
                return ResourceManager.GetString("Common_StatusMessage5", resourceCulture);
            }
        }

        /// <summary>
        ///   Restore completed
        /// </summary>
        internal static string Common_StatusMessage6 {
            get {
                return ResourceManager.GetString("Common_StatusMessage6", resourceCulture);
            }
        }

        /// <summary>
        ///   Restore completed with warnings
        /// </summary>
        internal static string Common_StatusMessage7 {
            get {
                return ResourceManager.GetString("Common_StatusMessage7", resourceCulture);
            }
        }

        /// <summary>
        ///   Restore partly completed
        /// </summary>
        internal static string Common_StatusMessage8 {
            get {
                return ResourceManager.GetString("Common_StatusMessage8", resourceCulture);
            }
        }

        /// <summary>
        ///   Restore failed
        /// </summary>
        internal static string Common_StatusMessage9 {
            get {
                return ResourceManager.GetString("Common_StatusMessage9", resourceCulture);
            }
        }

        /// <summary>
        ///   Download
        /// </summary>
        internal static string DownloadUploadProgressForm_FormText1 {
            get {
                return ResourceManager.GetString("DownloadUploadProgressForm_FormText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Upload
        /// </summary>
        internal static string DownloadUploadProgressForm_FormText2 {
            get {
                return ResourceManager.GetString("DownloadUploadProgressForm_FormText2", resourceCulture);
            }
        }

        /// <summary>
        ///   Downloaded
        /// </summary>
        internal static string DownloadUploadProgressForm_Label1_1 {
            get {
                return ResourceManager.GetString("DownloadUploadProgressForm_Label1_1", resourceCulture);
            }
        }

        /// <summary>
        ///   Uploaded
        /// </summary>
        internal static string DownloadUploadProgressForm_Label1_2 {
            get {
                return ResourceManager.GetString("DownloadUploadProgressForm_Label1_2", resourceCulture);
            }
        }

        /// <summary>
        ///   bytes
        /// </summary>
        internal static string DownloadUploadProgressForm_Label1_3 {
            get {
                return ResourceManager.GetString("DownloadUploadProgressForm_Label1_3", resourceCulture);
            }
        }

        /// <summary>
        ///   KB/s
        /// </summary>
        internal static string DownloadUploadProgressForm_Label1_4 {
            get {
                return ResourceManager.GetString("DownloadUploadProgressForm_Label1_4", resourceCulture);
            }
        }

        /// <summary>
        ///   Sync
        /// </summary>
        internal static string Dt_Message1 {
            get {
                return ResourceManager.GetString("Dt_Message1", resourceCulture);
            }
        }

        /// <summary>
        ///   Backup
        /// </summary>
        internal static string Dt_Message2 {
            get {
                return ResourceManager.GetString("Dt_Message2", resourceCulture);
            }
        }

        /// <summary>
        ///   Manually
        /// </summary>
        internal static string Dt_Message3 {
            get {
                return ResourceManager.GetString("Dt_Message3", resourceCulture);
            }
        }

        /// <summary>
        ///   A folder with this name already exists.
        /// </summary>
        internal static string FtpFolderDialogForm_Message1 {
            get {
                return ResourceManager.GetString("FtpFolderDialogForm_Message1", resourceCulture);
            }
        }

        /// <summary>
        ///   https://example.com/aldaro
        /// </summary>
        internal static string HomePage {
            get {
                return ResourceManager.GetString("HomePage", resourceCulture);
            }
        }
    }
}
