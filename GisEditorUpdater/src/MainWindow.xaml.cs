/*
 * Applies a downloaded update to the install folder named by the first command-line argument, then
 * restarts the editor. Before the window is built, the constructor derives the temp folder and the
 * unmanaged-DLL folder under the per-user config folder, renames the start-menu entries and stops
 * editor processes that run from the install folder. On load, CheckCanUpdate shows that no install
 * file is locked, and old backups and one plugin are removed. TransferFiles then copies the staged
 * files on a worker task whose continuation closes the window. On close, the handler waits for
 * that task, deletes the staged updates and starts the editor again.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Reflection;
namespace GisEditorUpdater
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The install folder, taken from the first command-line argument; it stays empty when the
        /// updater is started with no argument.
        /// </summary>
        private string appFolder = string.Empty;
        private string tempFolder = string.Empty;
        private string tempUnManagedFolder = string.Empty;
        /// <summary>
        /// Holds the continuation of the copy task, not the copy itself, so Window_Closed can wait
        /// until the window close has been queued.
        /// </summary>
        private Task transferTask;

        // If some new files in use or some important files need to check, you can just add the file name in this array.
        string[] filesInUse = { };

        /// <summary>
        /// Renaming and stopping the editor happen before InitializeComponent, so the install files
        /// are released before Window_Loaded starts checking them.
        /// </summary>
        public MainWindow()
        {
            if (Environment.GetCommandLineArgs().Length > 1)
            {
                appFolder = Environment.GetCommandLineArgs()[1];
            }

            // Both staging folders sit under the config folder's TempUpdates folder, which
            // Window_Closed deletes as a whole.
            tempFolder = Path.Combine(GetConfigFolder(), @"TempUpdates\Temp");
            tempUnManagedFolder = Path.Combine(GetConfigFolder(), @"TempUpdates\TempDownloadDlls");

            UpgradationRename();
            WaitForMainAppToExit();
            InitializeComponent();
        }

        /// <summary>
        /// Matches processes by the folder of their main module, so an editor started from another
        /// install folder is left running; a matching one gets 500 ms to exit before it is killed.
        /// </summary>
        void WaitForMainAppToExit()
        {
            try
            {
                Process[] mainAppProcesses1 = Process.GetProcessesByName("MapSuiteGisEditor");
                Process[] mainAppProcesses2 = Process.GetProcessesByName("MapSuiteGisEditor.vshost");

                foreach (Process process in mainAppProcesses1.Concat(mainAppProcesses2))
                {
                    try
                    {
                        string processPath = Path.GetDirectoryName(process.MainModule.FileName);
                        // GetDirectoryName returns no trailing separator, so an appFolder given
                        // with one never matches and no process is stopped.
                        if (processPath.Equals(appFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!process.WaitForExit(500))
                            {
                                process.Kill();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        [Obfuscation(Exclude = false, ApplyToMembers = true)] 
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Close ends the updater without copying anything; CheckCanUpdate has already moved
            // the install files back from its backup.
            if (!CheckCanUpdate())
            {
                Close();
                return;
            }

            // CleanBackupFolder reads the first command-line argument directly, so it needs one to
            // be present.
            CleanBackupFolder(tempFolder);

            CleanUpdates();

            if (Directory.Exists(tempFolder))
            {
                string[] files = Directory.GetFiles(tempFolder, "*.*", SearchOption.AllDirectories);
                int count = 0;
                if (Directory.Exists(tempUnManagedFolder))
                {
                    var distinctFiles = Directory.GetFiles(tempUnManagedFolder, "*.*", SearchOption.AllDirectories);
                    count = distinctFiles.Count();
                }

                // The bar gets one step for each staged file plus each unmanaged file, and
                // TransferFiles adds a step for every file it tries, whether or not the copy
                // succeeds.
                progressBar.Maximum = files.Count()+count;
                // The task is created unstarted so the continuation and transferTask are in place
                // before any copying begins.
                var fileTransferTask = new Task(TransferFiles);
                transferTask = fileTransferTask.ContinueWith(finishedTask => this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Close();
                })));
                fileTransferTask.Start();
            }
            else
            {
                // With no staged temp folder there is nothing to copy, so the window closes
                // straight away.
                MessageBox.Show("No updates available.");
                Close();
            }
        }

        /// <summary>
        /// Moves every install file into a backup folder to show none is locked. Retry repeats the
        /// current file; Cancel stops the scan. Every backed-up file is then copied back, so the
        /// install folder is restored either way and only the answer is returned.
        /// </summary>
        private bool CheckCanUpdate()
        {
            bool shouldUpdate = true;
            string[] files = Directory.GetFiles(appFolder, "*.*", SearchOption.AllDirectories);
            var localConfigFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var backupProjectFolder = Path.Combine(localConfigFolder, @"Temp\MapSuiteGisEditor\UpdateProjectBackup");
            foreach (var file in files)
            {
                // Makes the path relative by removing "appFolder\", so appFolder must come without
                // a trailing separator, or the full path ends up under the backup folder.
                string directoryName = file.Replace(appFolder + "\\", "");
                // For appFolder C:\App and the file C:\App\Plugins\a.dll, the relative part is
                // Plugins\a.dll, so the backup copy is written to the backup folder's
                // Plugins\a.dll.
                string filePath = Path.Combine(backupProjectFolder, directoryName);
                 bool isMovedSuccessfully = false;
                 // Retry loops back to the same file. Cancel sets shouldUpdate to false, which
                 // ends this loop and the outer one.
                 while (!isMovedSuccessfully && shouldUpdate)
                 {
                     try
                     {
                         string dirName = Path.GetDirectoryName(filePath);
                         if (!Directory.Exists(dirName))
                         {
                             Directory.CreateDirectory(dirName);
                         }
                         // Clears read-only before the copy and delete, which would fail on a
                         // read-only file.
                         File.SetAttributes(file, FileAttributes.Normal);
                         File.Copy(file, filePath, true);
                         File.Delete(file);
                         isMovedSuccessfully = true;
                     }
                     catch (Exception)
                     {
                         isMovedSuccessfully = false;
                         System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show("Update failed for at least one dependency file is in use, please close the related program and try again.", "Warning",
                       System.Windows.Forms.MessageBoxButtons.RetryCancel);
                         if (dr == System.Windows.Forms.DialogResult.Cancel)
                         {
                             shouldUpdate = false;
                         }

                     }
                 }

                 if (!shouldUpdate)
                 {
                     break;
                 }
            }

            // Restores on both success and cancel; a restore that fails is swallowed, and that
            // file stays only in the backup folder.
            var backUpFiles = Directory.GetFiles(backupProjectFolder, "*.*", SearchOption.AllDirectories);
            foreach (var file in backUpFiles)
            {
                // This reverses the mapping used during the move, so each backup file goes back to
                // the same relative path under appFolder.
                string directoryName = file.Replace(backupProjectFolder + "\\", "");
                string filePath = Path.Combine(appFolder, directoryName);
                string dirName = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                try
                {
                    File.Copy(file, filePath, true);
                    File.Delete(file);
                }
                catch
                {
                }
            }

            return shouldUpdate;
        }

        /// <summary>
        /// Deletes the core plugin from Plugins only when its file version equals that exact
        /// string. A file without a version string makes Equals throw, and the catch swallows that.
        /// </summary>
        private void CleanUpdates()
        {
            string updaterPluginPath = Path.Combine(appFolder, @"Plugins", "GISEditorPluginCore.dll");
            try
            {

            if (File.Exists(updaterPluginPath))
            {
                string fileVersion = FileVersionInfo.GetVersionInfo(updaterPluginPath).FileVersion;
                if (fileVersion.Equals("7.0.88.0", StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(updaterPluginPath);
                }
            }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The per-user local application data subfolder, used for the staging folders and passed
        /// to the restarted editor.
        /// </summary>
        private string GetConfigFolder()
        {
            string localConfigFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(localConfigFolder, @"MapSuiteGisEditor");
        }

        /// <summary>
        /// Runs on the worker task started in Window_Loaded and writes its results to UpdateLog.txt
        /// in the install folder.
        /// </summary>
        void TransferFiles()
        {
            string logFileName = Path.Combine(appFolder, "UpdateLog.txt");
            int transferedCount = 0;
            // totalCount grows as each group of files is listed. For example, 10 temp files and 2
            // unmanaged files with 11 successful copies are logged as 11 succeed and 1 failed.
            int totalCount = 0;
            try
            {

                //Clean *.PendingOverwrite and *.tmp files.
                string[] pendingFiles = Directory.GetFiles(appFolder, "*.PendingOverwrite");
                string[] tmpFiles = Directory.GetFiles(appFolder, "*.tmp");

                // Only the top level of appFolder is searched. A delete that throws jumps to the
                // outer catch and skips all the copying.
                foreach (string file in pendingFiles)
                {
                    File.Delete(file);
                }

                foreach (string file in tmpFiles)
                {
                    File.Delete(file);
                }

                string[] files = Directory.GetFiles(tempFolder, "*.*", SearchOption.AllDirectories);
                totalCount = files.Count();

                foreach (var file in files)
                {
                    // filesInUse is empty here, so All always returns true and every file is
                    // copied.
                    if (filesInUse.All(fileInUsing => file.IndexOf(fileInUsing, StringComparison.InvariantCultureIgnoreCase) == -1))
                    {
                        // The update is queued to the UI thread without waiting, so the label and
                        // the bar can lag behind the copying.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            currentFileName.Text = file;
                            progressBar.Value += 1;
                        }));
                        try
                        {

                            // For example, TempUpdates\Temp\Plugins\a.dll becomes Plugins\a.dll
                            // and is copied to appFolder\Plugins\a.dll, overwriting any existing
                            // file.
                            string directoryName = file.Replace(tempFolder + "\\","");
                            string filePath = Path.Combine(appFolder, directoryName);
                            string dirName = Path.GetDirectoryName(filePath);
                            if (!Directory.Exists(dirName))
                            {
                                Directory.CreateDirectory(dirName);
                            }
                            File.Copy(file, filePath, true);
                            transferedCount++;
                        }
                        catch
                        {
                            // A failed file is logged and the loop moves on to the next one.
                            File.AppendAllText(logFileName, string.Format("\r\nFile: {0} copy failed. ", file));
                        }
                    }
                }

                // Unmanaged files go to the system folder found by GetUnManagedCopyPath, not the
                // install folder; if none is found the path is empty and the files land under the
                // working directory.
                if (Directory.Exists(tempUnManagedFolder))
                {
                    var unManageDlls = Directory.GetFiles(tempUnManagedFolder, "*.*", SearchOption.AllDirectories);
                    totalCount += unManageDlls.Length;
                    if (unManageDlls.Length > 0)
                    {
                        // The destination is looked up once for all unmanaged files.
                        var desDir = GetUnManagedCopyPath();
                        foreach (var file in unManageDlls)
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                currentFileName.Text = file;
                                progressBar.Value += 1;
                            }));
                            try
                            {

                                string directoryName = file.Replace(tempUnManagedFolder + "\\", "");
                                string filePath = Path.Combine(desDir, directoryName);
                                string dirName = Path.GetDirectoryName(filePath);
                                if (!Directory.Exists(dirName))
                                {
                                    Directory.CreateDirectory(dirName);
                                }
                                // Read-only is cleared on the existing destination file and on the
                                // source file, so the overwrite and a later cleanup of the staging
                                // folder are not blocked.
                                if (File.Exists(filePath))
                                {
                                    File.SetAttributes(filePath, FileAttributes.Normal);
                                }
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.Copy(file, filePath, true);
                                transferedCount++;
                            }
                            catch
                            {
                                File.AppendAllText(logFileName, string.Format("\r\nFile: {0} copy failed. ", file));
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Only an error outside the per-file catches lands here, such as a failure to list
                // or delete files.
                File.AppendAllText(logFileName, string.Format("\r\n\r\n{0}", ex.Message));
            }
            finally
            { 
                // The total counts both the temp files and the unmanaged files.
                File.AppendAllText(logFileName, string.Format("\r\n\r\nTotal: {0} files succeed, {1} files failed. \r\n", transferedCount, totalCount - filesInUse.Count() - transferedCount));
            }
        }

        [Obfuscation(Exclude = false, ApplyToMembers = true)] 
        private void Window_Closed(object sender, EventArgs e)
        {
            // Deletes the zips and subfolders first so a locked one does not stop the others, then
            // removes the whole folder; any failure is swallowed and the editor restarts anyway
            // with the config folder as its argument. A close while files are copied first waits
            // for the copy to end.
            if (transferTask != null)
            {
                // transferTask only queues Close, so it finishes as soon as that call is queued,
                // and waiting on it from the UI thread does not block on the UI thread itself.
                transferTask.Wait();
            }
            // TempUpdates is the common parent of both staging folders, so deleting it removes
            // every downloaded file.
            var tempUpdateFolder = Path.Combine(GetConfigFolder(), @"TempUpdates");
            DirectoryInfo di = new DirectoryInfo(tempUpdateFolder);
            try
            {

                if (di.Exists)
                {
                    FileInfo[] fileInfos = di.GetFiles("*.zip", SearchOption.TopDirectoryOnly);

                    foreach (var file in fileInfos)
                    {
                       
                        file.Delete();
                    }

                    DirectoryInfo[] directoryInfos = di.GetDirectories();

                    foreach (var directory in directoryInfos)
                    {
                        directory.Delete(true);

                    }

                    di.Delete(true);
                }
            }
            catch
            {
                //do nothing
            }
                string path = Path.Combine(appFolder, "MapSuiteGisEditor");
                ProcessStartInfo startInfo = new ProcessStartInfo(path);
                string configFolder = GetConfigFolder();
                // The config folder is quoted so that a path with spaces reaches the editor as a
                // single argument.
                startInfo.Arguments = "\"" + configFolder + "\"";
                Process.Start(startInfo);
            
        }

        private void CleanBackupFolder(string path)
        {
            // With the tempFolder from the constructor, the parent is TempUpdates and its parent
            // is the config folder, so the folder removed is the config folder's
            // Temp\MapSuiteGisEditor\BackupProject.
            var backUpFolder = Path.Combine(Directory.GetParent(path).Parent.FullName, @"Temp\MapSuiteGisEditor\BackupProject");
            if (Directory.Exists(backUpFolder))
            {
                Directory.Delete(backUpFolder, true);
            }

            //Delete copy setting files in the workspace
            string workspaceFolder = Environment.GetCommandLineArgs()[1];
            // Here the first argument is the same one read into appFolder, so the recursive search
            // for copy-setting files runs over the install folder.
            if (Directory.Exists(workspaceFolder))
            {
                string[] copySettingFiles = Directory.GetFiles(workspaceFolder, "MapSuiteGisEditor-Copy.settings", SearchOption.AllDirectories);
                foreach (var file in copySettingFiles)
                {
                    File.Delete(file);

                }
            }
        }

        /// <summary>
        /// Kernel32 call that turns off WOW64 file-system redirection for the calling thread and
        /// writes the previous state into its argument.
        /// </summary>
        [DllImport("Kernel32.dll")]
        static extern bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue);

        private string GetUnManagedCopyPath()
        {
            // The folder name has no wildcards, so only a subfolder with exactly this name
            // matches.
            string ucFolderName = "Map Suite 7.0";
            if (Environment.Is64BitOperatingSystem)
            {
                IntPtr ptr = IntPtr.Zero;
                // Redirection stays off for this thread, so SysWow64 here means the real folder
                // and not the 32-bit view.
                Wow64DisableWow64FsRedirection(ref ptr);
            }
            string systemDir = string.Empty;
            if (Environment.Is64BitOperatingSystem)
            {
                // The system folder's parent is the Windows folder, so the search base is SysWow64
                // there on a 64-bit system and System32 on a 32-bit one.
                systemDir = new DirectoryInfo(Environment.SystemDirectory).Parent.FullName + "\\SysWow64";
            }
            else
            {
                systemDir = new DirectoryInfo(Environment.SystemDirectory).Parent.FullName + "\\System32";
            }
            var dirSystem = new DirectoryInfo(systemDir);
            // Takes the first matching subfolder; with none the result is an empty string.
            DirectoryInfo[] dirs = dirSystem.GetDirectories(ucFolderName);
            string dirPath = string.Empty;
            if (dirs != null && dirs.Length > 0)
            {
                dirPath = dirs[0].FullName;
            }
            return dirPath;
        }

        /// <summary>
        /// Rename the start menu items
        /// </summary>
        private static void UpgradationRename()
        {
            // Renames the old 7.0 menu folder, then the shortcut inside the new folder. An
            // IOException, such as the new folder already existing, skips the rest; other
            // exceptions pass through and stop startup.
            var startMenuRoot = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            // The old folder name carries the version suffix and the new one drops it. The
            // shortcut paths both point into the new folder, since the move is done first.
            var gisEditorOldFolder = Path.Combine(startMenuRoot, "Programs\\DalreNia\\Map Suite GIS Editor 7.0");
            var gisEditorNewFolder = Path.Combine(startMenuRoot, "Programs\\DalreNia\\Map Suite GIS Editor");
            var oldShortcutLink = Path.Combine(gisEditorNewFolder, "Map Suite GIS Editor 7.0.lnk");
            var newShortcutLink = Path.Combine(gisEditorNewFolder, "Map Suite GIS Editor.lnk");
            try
            {
                var oldDirectory = new DirectoryInfo(gisEditorOldFolder);
                if (oldDirectory.Exists)
                {
                    oldDirectory.MoveTo(gisEditorNewFolder);
                }

                // After the folder move, the old shortcut is found in the new folder and renamed
                // to the name without the version.
                if (File.Exists(oldShortcutLink))
                {
                    File.Move(oldShortcutLink, newShortcutLink);
                }
            }
            catch (IOException)
            {

            }
        }
    }
}
