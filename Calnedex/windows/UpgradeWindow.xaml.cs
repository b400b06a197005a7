/*
 * Shows the progress of an installer download driven by a NewVersionUpgrade. init makes the
 * upgrade object the DataContext, so bindings read its properties such as percentDownloaded. It
 * also closes the window on the UI thread once the download-finished event arrives. The Upgrade
 * button starts the download and keeps the UI responsive while it runs, and the abort button
 * cancels it and closes.
 */
using System;
using System.Windows;

using GeneralHelpers;
using GeneralHelpers.windows;

namespace Calnedex.windows
{
    /// <summary>
    /// Interaction logic for UpgradeWindow.xaml
    /// </summary>
    public partial class UpgradeWindow : Window
    {
        private NewVersionUpgrade upgradeClass;

        public UpgradeWindow()
        {
            InitializeComponent();            
        }

        public UpgradeWindow(NewVersionUpgrade upgradeClass)
        {
            InitializeComponent();
            init(upgradeClass);            
        }

        /// <summary>
        /// initialize data members
        /// </summary>
        /// <param name="upgradeClass"></param>
        public void init(NewVersionUpgrade upgradeClass)
        {
            //
            // init data member
            //
            this.upgradeClass = upgradeClass;
        
            // init must run before the window is shown, or the bindings and the close-on-download
            // handler are missing.
            this.DataContext = upgradeClass;

            upgradeClass.newInstallFileDownloadedEvent +=(s, e) =>
            {
                // The download event comes from a worker thread, so closing goes through the
                // dispatcher. The IsVisible check skips a window that is already closed.
                this.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            // if window is open close it
                            if (IsVisible)
                                Close();
                        }
                        ));
            };
        }

        #region handling of upgrade window
       
        private void bt_Upgrade_Click(object sender, RoutedEventArgs e)
        {            
            // The download is only queued here, so this returns at once while the worker runs.
            upgradeClass.downloadNewVersion();

            // Disabling the button both blocks a second click and is the condition the loop below
            // watches.
            bt_Upgrade.IsEnabled = false;
            MessageBoxWindow.ShowOK(this, "Downloading has started, \n you will get notified when download is completed");        
            
            // Ends when the window closes, on a finished download or on abort.
            while (bt_Upgrade.IsEnabled == false && IsVisible)
                DispatcherHelper.DoEvents();
        }

        private void bt_Aboard_Click(object sender, RoutedEventArgs e)
        {
            // The current download is cancelled before closing. The downloader then reports its
            // error through the download event.
            upgradeClass.abort();
            Close();
        }

        #endregion handling of upgrade window
    }
}
