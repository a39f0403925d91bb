/*
 * Chooses which window the updater opens. It shows MainWindow by default and MainWindow_Old when
 * the first command-line argument is the per-user MapSuiteGisEditor folder under local application
 * data.
 */
using System;
using System.Windows;
using System.IO;

namespace GisEditorUpdater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            StartupUri = new Uri("/GisEditorUpdater;component/MainWindow.xaml", UriKind.Relative);

            if (e.Args.Length > 0)
            {
                // The match is plain string equality, ignoring case only, so the same folder
                // written with a trailing separator or a different path form opens the default
                // window.
                if (GetConfigFolder().Equals(e.Args[0], StringComparison.OrdinalIgnoreCase))
                {
                    StartupUri = new Uri("/GisEditorUpdater;component/MainWindow_Old.xaml", UriKind.Relative);
                }
            }

            base.OnStartup(e);
        }

        private string GetConfigFolder()
        {
            string localConfigFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(localConfigFolder, @"MapSuiteGisEditor");
        }
    }
}
