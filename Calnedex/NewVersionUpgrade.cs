/*
 * Looks for a newer application version and downloads its installer on a worker pool.
 * checkNewVersion reads an XML descriptor from the primary address and falls back to the alternate
 * one, filling newVersion and newVersionUrl. When the version is newer than the running assembly,
 * it raises newInstallFileAvailbaleEvent. downloadNewVersion then fetches newVersionUrl into a
 * fixed temp file, reporting progress through percentDownloaded, and raises
 * newInstallFileDownloadedEvent with the file name and an error text. A download therefore needs a
 * prior successful check, and both events are raised on worker threads, so handlers must marshal
 * to the UI.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml;
using System.ComponentModel;
using System.Threading;

using GeneralHelpers;

namespace Calnedex
{
    public class newInstallFileDownloadedEventArg : EventArgs
    {
        /// <summary>
        /// This is the full temp path of the installer.
        /// </summary>
        public String filename;
        /// <summary>
        /// The error is empty on success. Other text is the downloader's error message, which the
        /// main window compares with "Aborted".
        /// </summary>
        public String error;

        public newInstallFileDownloadedEventArg(String filename, String error)
        {
            this.filename = filename;
            this.error = error;
        }
    }

    public class newInstallFileAvailbaleEventArgs : EventArgs
    {
        public String version;

        public newInstallFileAvailbaleEventArgs(String version)
        {
            this.version = version;
        }
    }

    /// <summary>
    /// new version upgrade
    /// is responsible for dowloading new frozen versions
    /// </summary>
    public class NewVersionUpgrade : INotifyPropertyChanged
    {
        #region data members

        /// <summary>
        /// The same file name in the temp folder is used for every download, so a new download
        /// writes over the previous one.
        /// </summary>
        private const String filename = @"installer.msi";
        /// <summary>
        /// This is reset to empty at the start of every parse and filled from the descriptor's url
        /// element.
        /// </summary>
        public String newVersionUrl = "";
        public event EventHandler<newInstallFileDownloadedEventArg> newInstallFileDownloadedEvent;
        public event EventHandler<newInstallFileAvailbaleEventArgs> newInstallFileAvailbaleEvent;

        #region percent downloaded

        /// <summary>
        /// This takes the downloader's ProgressPercentage. UpgradeWindow sets this object as its
        /// DataContext, so bindings there can follow it.
        /// </summary>
        double percentDownloaded_;
        
        public double percentDownloaded
        {
            get
            {
                return percentDownloaded_;
            }
           set
            {
                percentDownloaded_ = value;
                OnPropertyChanged("percentDownloaded");
            } 
        }

        #endregion percent downloaded

        public Version newVersion { get; set; }
        String fullFileName;
        string xmlURL;
        string xmlURLAlt;

        // thread pool (we can use thread pool because we dont need 
        // a complicated wait handlers...)
        ThreadPoolEx UpgradeThreadPool;
        /// <summary>
        /// This is non-null only while a download runs. abort uses it, and it also blocks a second
        /// concurrent download.
        /// </summary>
        DownloadFile downloader;

        #endregion data members

        public NewVersionUpgrade(String xmlURL, String xmlURLAlt)
        {
            this.xmlURL = xmlURL;
            this.xmlURLAlt = xmlURLAlt;
            UpgradeThreadPool = new ThreadPoolEx();
            // The installer path is fixed when the object is built, from the user's temp folder.
            fullFileName = Path.Combine(Path.GetTempPath(), filename);            
        }


        /// <summary>
        /// stop downloading
        /// </summary>
        public void abort()
        {
            // Outside a running download there is nothing to cancel, so the call does nothing.
            if (downloader != null)
                downloader.abort();
        }
        

        /// <summary>
        /// check new version and fire events if new version exist
        /// </summary>
        public void checkNewVersion()
        {
            // The check is queued and this returns at once. The result arrives only as an event.
            UpgradeThreadPool.QueueUserWorkItem(new WaitCallback(checkNewVersionThread), null);
        }

        /// <summary>
        /// download the new version
        /// </summary>
        public void downloadNewVersion()
        {
            UpgradeThreadPool.QueueUserWorkItem(new WaitCallback(downloadNewVersionThread), null);
        }

        /// <summary>
        /// function for worker thread thag checks for upgrade
        /// </summary>
        /// <param name="obj"></param>
        private void checkNewVersionThread(Object obj)
        {
            //
            // try the desinated version URL
            // if not available try alt Version URL
            //
            if (getNewApplicationDetails(xmlURL))
            {          
                // An event is raised only when the running assembly's version is lower.
                if (compareToCurrentVersion())
                {
                    OnnewInstallFileAvailbale(newVersion);
                }
            }
            else
            {
                //
                // try to open alt URL version file
                //
                if (getNewApplicationDetails(xmlURLAlt))
                {
                    if (compareToCurrentVersion())
                    {
                        OnnewInstallFileAvailbale(newVersion);
                    }
                }
            }                    
        }

        /// <summary>
        /// function for worker thread that downloads the new version
        /// </summary>
        /// <param name="obj"></param>
        private void downloadNewVersionThread(Object obj)
        {
            // A request made while a download is running returns without starting another.
            if (downloader != null)
                return;

            downloader = new DownloadFile();

            //
            // construct size values
            //
            downloader.DownloadProgressChanged += (s, e) =>
            {
                // This fires on the downloader's thread, so PropertyChanged is also raised off the
                // UI thread.
                this.percentDownloaded = e.ProgressPercentage;
            };

            //
            // download new .msi file
            //
            String error = downloader.downloadBlocking(newVersionUrl, fullFileName);
  
            //
            // invoke message if file completed downloading
            //
            if (newInstallFileDownloadedEvent != null)
            {
                // Raised on the worker thread with an empty or non-empty error. Listeners must
                // marshal to the UI themselves.
                newInstallFileDownloadedEvent(this, new newInstallFileDownloadedEventArg(fullFileName, error));
            }

            // Cleared after the event handlers return, so abort is a no-op from here on and a new
            // download can start.
            downloader = null;
        }

        /// <summary>
        /// get individual tagged string a from .xml file
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private Boolean getNewApplicationDetails(String xml)
        {
            // Both fields are cleared first, so a failed or partial parse leaves them empty and
            // the method returns false.
            newVersionUrl = "";
            newVersion = null;

            XmlTextReader xmlreader = null;

            try
            {
                // load the file and read the url from it
                xmlreader = new XmlTextReader(xml);
                // With DTD processing prohibited, a descriptor containing a DTD throws. The catch
                // below turns that into a false result.
                xmlreader.DtdProcessing = DtdProcessing.Prohibit;
                // MoveToContent skips the declaration and whitespace to the root element, which
                // must be named OptionStrategyBuilder or nothing is read.
                xmlreader.MoveToContent();

                String name = "";

                // validate that the file is as we want it to be
                if ((xmlreader.NodeType == XmlNodeType.Element) && (xmlreader.Name == "OptionStrategyBuilder"))
                {
                    while (xmlreader.Read())
                    {
                        if (xmlreader.NodeType == XmlNodeType.Element)
                        {
                            name = xmlreader.Name;
                        }
                        else 
                        {
                            if ((xmlreader.NodeType == XmlNodeType.Text) && (xmlreader.HasValue))
                            {
                                switch (name)
                                {
                                    case "version":
                                        {
                                            // A malformed version string throws here. The catch
                                            // swallows it, so newVersion stays null and the result
                                            // is false.
                                            newVersion = new Version(xmlreader.Value);
                                            break;
                                        }
                                    case "url":
                                        {
                                            newVersionUrl = xmlreader.Value;
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (xmlreader != null)
                    xmlreader.Close();
            }

            // Success needs both a non-empty url and a parsed version.
            return (newVersionUrl!="" && newVersion != null);
        }
        
       
        /// <summary>
        /// compare new version to current version
        /// </summary>
        /// <returns></returns>
        private Boolean compareToCurrentVersion()
        {            
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.CompareTo(newVersion) < 0;            
        }


        private void OnnewInstallFileAvailbale(Version v)
        {
            // The payload is newVersion's string form, taken from the field that was just checked.
            if (newInstallFileAvailbaleEvent != null)
                newInstallFileAvailbaleEvent(this, new newInstallFileAvailbaleEventArgs(newVersion.ToString()));
        }
        
        #region INotifyPropertyChange
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion // INotifyPropertyChange
    }
}
