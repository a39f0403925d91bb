/*
 * Applies a downloaded update package. On construction it stops running editor instances started
 * from the updater's own folder. On load it opens the first zip under the TempUpdates folder
 * inside the workspace named by the first command-line argument. It then extracts that zip on a
 * background task, which posts progress to the UI thread and then posts Close. When the window
 * closes, entries left unextracted because they match filesInUse decide whether
 * GisEditorTransferTool finishes the job or the temp folder is deleted and the editor is
 * restarted. The load handler, the task and the close handler share zipFile and transferTask.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using Ionic.Zip;
using System.Threading.Tasks;
using System.Reflection;

namespace GisEditorUpdater
{
    public partial class MainWindow_Old : Window
    {
        /// <summary>
        /// Stays null when the package cannot be opened, and then Window_Closed does nothing.
        /// </summary>
        ZipFile zipFile;
        /// <summary>
        /// Holds the continuation, so it completes only after TransferFiles has ended and Close has
        /// been posted.
        /// </summary>
        Task transferTask;
        /// <summary>
        /// When BaseDirectory ends with a separator, GetDirectoryName returns the folder itself,
        /// for example C:\App\ gives C:\App, which is the form the process paths are compared
        /// against.
        /// </summary>
        string appFolder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);

        /*If some new files in use or some important files need to check, you can just add the file name in this array.*/
        string[] filesInUse = { "GisEditorUpdater.exe", "Ionic.Zip.dll" };

        public MainWindow_Old()
        {
            // Runs before InitializeComponent, so editor instances from this folder are gone
            // before the Loaded handler starts writing over their files.
            WaitForMainAppToExit();
            InitializeComponent();
        }

        /// <summary>
        /// Gives each editor process in this install folder 500 ms to exit, then kills it. A process
        /// that fails, such as one whose MainModule cannot be read from another bitness or session,
        /// is skipped silently and the loop goes on.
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
                        // Only instances running from this updater's folder are stopped; editors
                        // installed elsewhere keep running.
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
            string tempFolder = string.Empty;
            // With no argument tempFolder stays empty: there is no backup folder to clean, and the
            // existence check reports no updates.
            if (Environment.GetCommandLineArgs().Length > 1)
            {
                 // An argument of C:\Work gives C:\Work\TempUpdates.
                 tempFolder = Path.Combine(Environment.GetCommandLineArgs()[1], @"TempUpdates");
            }

            if (tempFolder.Length > 0)
            {
                CleanBackupFolder(tempFolder);
            }

            if (Directory.Exists(tempFolder))
            {
                var directory = new DirectoryInfo(tempFolder);

                // Only the first top-level zip is used; with none, zipFileInfo is null, the
                // constructor line throws into the empty catch and zipFile stays null.
                var zipFileInfo = directory.GetFiles("*.zip", SearchOption.TopDirectoryOnly).FirstOrDefault();
                // Posted to the main window's dispatcher, so this runs after the Loaded handler
                // has returned.
                Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            zipFile = new ZipFile(zipFileInfo.FullName);
                        }
                        catch
                        {
                        }
                        if (zipFile != null)
                        {
                            // Counts every entry in the archive, including those TransferFiles
                            // skips.
                            progressBar.Maximum = zipFile.ToList().Count;
                            // The continuation runs whether TransferFiles finishes or throws, and
                            // posts Close back to the UI thread, which leads to Window_Closed.
                            transferTask = Task.Factory.StartNew(TransferFiles).ContinueWith(finishedTask => this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.Close();
                            })));

                        }
                        else
                        {
                            MessageBox.Show("The update package was not downloaded completely, please try again later.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            // The whole TempUpdates folder is removed, so the next run reports no
                            // updates instead of retrying the broken package.
                            Directory.Delete(tempFolder, true);
                            this.Close();
                        } 
                    }));
            }
            else
            {
                MessageBox.Show("No updates available.");
                Close();
            }
        }

        private string GetTempFolder()
        {
            // The folder that Window_Loaded extracted the package from.
            return Path.Combine(Environment.GetCommandLineArgs()[1], "TempUpdates");
        }

        void TransferFiles()
        {
            //Clean *.PendingOverwrite and *.tmp files.
            string[] pendingFiles = Directory.GetFiles(appFolder, "*.PendingOverwrite");
            // Leftovers from earlier runs are removed first; only the top level of appFolder is
            // searched.
            string[] tmpFiles = Directory.GetFiles(appFolder, "*.tmp");

            foreach (string file in pendingFiles)
            {
                File.Delete(file);
            }

            foreach (string file in tmpFiles)
            {
                File.Delete(file);
            }

            foreach (var file in zipFile)
            {
                // The match is a case-insensitive substring test, so any entry whose path contains
                // GisEditorUpdater.exe or Ionic.Zip.dll, even inside a subfolder, is skipped here.
                if (filesInUse.All(fileInUsing => file.FileName.IndexOf(fileInUsing, StringComparison.InvariantCultureIgnoreCase) == -1))
                {
                    // BeginInvoke returns at once, so label and progress updates queue on the UI
                    // thread while extraction continues.
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            currentFileName.Text = file.FileName;
                            progressBar.Value += 1;
                        }));
                    try
                    {
                        // An entry whose resolved path leaves appFolder, such as one named
                        // ..\x.dll, is refused and logged like any other extraction failure.
                        if (!IsInsideAppFolder(file.FileName))
                        {
                            throw new IOException(string.Format("Entry {0} resolves outside of the application folder.", file.FileName));
                        }
                        file.Extract(appFolder, ExtractExistingFileAction.OverwriteSilently);
                    }
                    catch
                    {
                        // A failure does not stop the loop; each one adds a line to UpdateLog.txt
                        // in the workspace folder given as the first argument.
                        string path = Path.Combine(Environment.GetCommandLineArgs()[1], "UpdateLog.txt");
                        File.AppendAllText(path, string.Format("\r\nFile: {0} extract failed. ", file.FileName));
                    }
                }
            }
        }

        private bool IsInsideAppFolder(string entryName)
        {
            // The added trailing separator stops a sibling folder with the same prefix from
            // passing: for C:\App, the target C:\AppX\a.dll fails because it does not start with
            // C:\App\.
            string basePath = Path.GetFullPath(appFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string targetPath = Path.GetFullPath(Path.Combine(appFolder, entryName));
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        [Obfuscation(Exclude = false, ApplyToMembers = true)] 
        private void Window_Closed(object sender, EventArgs e)
        {
            if (zipFile != null)
            {
                // If the package held a locked file, the transfer tool finishes the job and gets
                // the temp folder plus the workspace argument; otherwise the temp folder is
                // deleted and the editor restarts directly. A close while extraction runs first
                // waits for it to end, so the archive is not read or disposed under it.
                if (transferTask != null)
                {
                    transferTask.Wait();
                }
                // Repeats the substring match TransferFiles used for skipping, so true means at
                // least one entry was left unextracted for the transfer tool.
                bool isFilesInUseExtracted = zipFile.Any(file => filesInUse.Any(fileInUse => file.FileName.IndexOf(fileInUse, StringComparison.InvariantCultureIgnoreCase) != -1));

                zipFile.Dispose();

                if (isFilesInUseExtracted)
                {
                    string updaterPath = Path.Combine(appFolder, "GisEditorTransferTool.exe");
                    ProcessStartInfo startInfo = new ProcessStartInfo(updaterPath);
                    // GetTempFolder reads the first argument; this branch is reached only when
                    // zipFile is set, and that requires the argument.
                    startInfo.Arguments = "\"" + GetTempFolder() + "\"";
                    // The final arguments take the form "C:\Work\TempUpdates" "C:\Work", with the
                    // temp folder first and the workspace second.
                    if (Environment.GetCommandLineArgs().Length>1)
                    {
                        startInfo.Arguments = startInfo.Arguments + " \"" + Environment.GetCommandLineArgs()[1] + "\"";
                    }

                    Process.Start(startInfo);
                }
                else
                {
                    string tempFolder = GetTempFolder();

                    // Removing TempUpdates here keeps the next run from applying the same package
                    // again.
                    Directory.Delete(tempFolder, true);

                    string path = Path.Combine(appFolder, "MapSuiteGisEditor");
                    ProcessStartInfo startInfo = new ProcessStartInfo(path);
                    if (Environment.GetCommandLineArgs().Length > 1)
                    {
                        // The workspace argument is passed on to the restarted editor.
                        startInfo.Arguments = "\"" + Environment.GetCommandLineArgs()[1] + "\"";
                    }
                    
                    Process.Start(startInfo);
                }
            }
        }

        private void CleanBackupFolder(string path)
        {
            // The backup folder is found two levels above the temp folder: C:\Work\TempUpdates has
            // parent C:\Work and grandparent C:\, which gives
            // C:\Temp\MapSuiteGisEditor\BackupProject.
            var backUpFolder = Path.Combine(Directory.GetParent(path).Parent.FullName, @"Temp\MapSuiteGisEditor\BackupProject");
            if (Directory.Exists(backUpFolder))
            {
                Directory.Delete(backUpFolder, true);
            }

            //Delete copy setting files in the workspace
            string workspaceFolder = Environment.GetCommandLineArgs()[1];
            if(Directory.Exists(workspaceFolder))
            {
                // AllDirectories reaches nested folders, so matching files at any depth are
                // removed; the pattern has no wildcard, so only that exact file name matches.
                string[] copySettingFiles = Directory.GetFiles(workspaceFolder, "MapSuiteGisEditor-Copy.settings", SearchOption.AllDirectories);
                foreach (var file in copySettingFiles)
                {
                    File.Delete(file);

                }
            }
        }
    }
}
