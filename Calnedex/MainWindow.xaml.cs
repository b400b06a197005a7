/*
 * Hosts the option view page and drives it from the window's toolbar. Picking a name in the
 * servers combobox replaces the server property. Its setter detaches from and cancels the old
 * server before attaching to the new one, and a binding pushes the server to the option view page.
 * The window's strategyItems is two-way bound to the page's strategyItems, so loading, clearing
 * and updating a strategy act on one shared collection. Update queues updateStrategy on the thread
 * pool, which blocks until the update's completion event or a timeout. Loading the window starts
 * the background version check and wires the installer hand-off.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Timers;
using System.Threading;
using System.Net.NetworkInformation;

using NetQuotes;
using NetFinanceData.Servers;
using GeneralHelpers.windows;
using Calnedex.windows;

using ControlsExtensions;

namespace Calnedex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region servers
        /// <summary>
        /// The selected string is passed unchanged to getServerByName. Update_Click selects a
        /// strategy's serverName here, so saved strategies need one of these exact names to be
        /// updatable.
        /// </summary>
        private String[] ServerNames = { "Ameritrade", "US Server", "India Server", "Canada Server", "Israel Server" };
        NetQuotes.MergedQuotes quotes_;
        public NetQuotes.MergedQuotes quotes { get { return quotes_; } set { quotes_ = value;   OnPropertyChanged("quotes"); } }
        #endregion servers

        StrategiesManager strategiesManager;
        CommissionsWindow commissionsWindow;
        
        #region server
        NetFinanceData.Servers.Server server_;
        /// <summary>
        /// The option view page reads this through the binding made in the constructor, so every
        /// assignment must go through this setter to reach the page.
        /// </summary>
        public NetFinanceData.Servers.Server server 
        {
            get 
            { 
                return server_; 
            }
            set 
            {
                //
                // unsubscribe from current server
                // logout, cancel all requests
                if (server_ != null)
                {
                    // At this point the getter still returns the old server, so handlers are
                    // removed from the server being replaced. This happens before server_ changes,
                    // so late events from it no longer reach this window.
                    server.ConnectionEvent -= new EventHandler<ConnectionEventArgs>(server_ConnectionEvent);
                    server.OptionChainEvent -= new EventHandler<OptionChainEventArgs>(server_OptionChainEvent);

                    // Pending requests are cancelled and the progress bar is reset, so responses
                    // from the old server do not show up against the new selection.
                    server.cancelAllrequests();
                    optionViewPage.LoadProgressBar.IsIndeterminate = false;
                    optionViewPage.LoadProgressBar.Value = 0;
                }

                server_ = value;

                //
                // subscribe 
                //
                // 
                if (server_ != null)
                {
                    // Handlers are attached only to a non-null server, so assigning null just
                    // detaches and cancels the current one.
                    server.ConnectionEvent += new EventHandler<ConnectionEventArgs>(server_ConnectionEvent);
                    server.OptionChainEvent += new EventHandler<OptionChainEventArgs>(server_OptionChainEvent);
                }

                // This notifies the binding that feeds OptionViewPage.serverProperty.
                OnPropertyChanged("server");
            }
        }    
        #endregion server

        public MainWindow()
        {
            InitializeComponent();
            // The window is its own data context, so XAML bindings resolve against its properties
            // such as server and strategyItems.
            this.DataContext = this;

            Uri iconUri = new Uri("pack://application:,,,/Calnedex;component/mainIcon.png", UriKind.RelativeOrAbsolute);
            MessageBoxWindow.setIcon(new BitmapImage(iconUri));

            //
            // populate the combobox
            // and register selectionchanged function
            //
            serversComboBox.ItemsSource = ServerNames;
            // Nothing is selected initially, so no server exists until the user picks one.
            serversComboBox.SelectionChanged += new SelectionChangedEventHandler(serversComboBox_SelectionChanged);

            //
            // init optionViewMap
            //
            Binding b = new Binding("server");
            b.Source = this;
            // The binding source is this window, and it updates because the setter raises
            // PropertyChanged("server").
            optionViewPage.SetBinding(OptionViewPage.serverProperty, b);

            // 
            // init stategies manager
            // 
            strategiesManager = new StrategiesManager();

            //
            // init and bind collection to option view page
            //
            Binding myBinding = new Binding();
            myBinding.Path = new PropertyPath(OptionViewPage.strategyItemsProperty);
            myBinding.Source = optionViewPage;
            myBinding.Mode = BindingMode.TwoWay;

            // The binding is two-way, so assigning strategyItems here, as
            // CopyStrategytoOptionViewPageEvent does, replaces the page's collection too.
            BindingOperations.SetBinding(this, MainWindow.strategyItemsProperty, myBinding);

            //
            // create CommissionsWindow
            //
            commissionsWindow = new CommissionsWindow();

            // register for event => copy to top
            commissionsWindow.updateEvent += (s, e) =>
            {
                // The edited commissions are saved first and then applied to the current strategy.
                // strategyItems must be non-null when the window reports an update.
                commissionsWindow.commissions.save();                
                strategyItems.commissions = commissionsWindow.commissions;
            };

            // The commissions window is created once and reused. OpenCommissionButton_Click only
            // shows and repositions it.
            commissionsWindow.Topmost = true;

            //
            // cleanup function to release unused resources
            //
            this.Closed += MainWindow_Closed;
            // Loaded work, the version check and the analytics navigation, is deferred until the
            // window is up, so its Left, Top, Width and Height are valid for centering the upgrade
            // window.
            this.Loaded += MainWindow_Loaded;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.browser = testBrowser;
            // The hidden browser control is handed to the analytics helper and sent to a fixed
            // page.
            GoogleAnalytics.navigateToURL(StaticGlobals.GoogleAnalyticsDummyURL);

            // load commissions and updatet the expected commission to all strategy items
            StaticGlobals.commissions = Commissions.load();

            //
            // start new version
            //
            NewVersionUpgrade upgradeClass = new NewVersionUpgrade(StaticGlobals.UpgradeURL, StaticGlobals.UpgradeURLAlt);

            // This variable is shared by both upgrade handlers. It is set when a newer version is
            // announced and is later closed by the error path.
            UpgradeWindow upgradeWindow = null;
            // NewVersionUpgrade raises this from its worker thread, so the window is created
            // through Dispatcher.Invoke on the UI thread.
            upgradeClass.newInstallFileAvailbaleEvent += delegate(object s0, newInstallFileAvailbaleEventArgs e0)
            {
                Console.WriteLine("[Main] new .msi file is available");

                this.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        upgradeWindow = new UpgradeWindow();
                        upgradeWindow.init(upgradeClass);

                        upgradeWindow.Focus();
                        // The window is centered over the main window. For example, Left 100,
                        // Width 1080 and an upgrade width of 400 give 100 + (1080 - 400) / 2 =
                        // 440.
                        upgradeWindow.Left = this.Left + (this.Width - upgradeWindow.Width) / 2;
                        upgradeWindow.Top = this.Top + (this.Height - upgradeWindow.Height) / 2;
                        upgradeWindow.Show();
                    }
                ));
            };

            //
            // check for a new version only after main is initialized
            //
            upgradeClass.checkNewVersion();
            // Attaching this after the check starts is enough, because the downloaded event is
            // raised only by a download that the upgrade window's button starts.
            upgradeClass.newInstallFileDownloadedEvent += (s0, e0) =>
            {
                try
                {
                    // An empty error string means the installer was saved. It is launched, and the
                    // application shuts down so the installer can replace it.
                    if (e0.error == "")
                    {
                        this.Dispatcher.Invoke(
                            new Action(
                                () =>
                                {
                                    System.Diagnostics.Process.Start(e0.filename);
                                    App.Current.Shutdown();
                                }
                                ));
                    }
                    else
                    {
                        try
                        {
                            // An "Aborted" error means the user cancelled, so no message is shown.
                            // Any other error closes the upgrade window and reports the text.
                            if (e0.error != "Aborted")                            
                            
                                this.Dispatcher.Invoke(
                                    new Action(
                                        () =>
                                        {
                                            upgradeWindow.Close();
                                            MessageBoxWindow.ShowError(this, "Upgrade error: " + e0.error);
                                        }
                                    ));
                        }
                        catch { }
                    }
                }
                catch (Exception)
                {
                    // If anything above throws, the downloaded file is removed, ignoring a failed
                    // delete, and a generic error is shown.
                    try { File.Delete(e0.filename); }
                    catch { }

                    MessageBoxWindow.ShowError(this, "Error executing the installer");
                }
            };
        }
        
        /// <summary>
        /// Shutdown ends the application even while other windows, such as the hidden commissions
        /// window, still exist.
        /// </summary>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            // release resources
            GC.Collect();
            // shut dowen application
            Application.Current.Shutdown();
        }

        #region server
        /// <summary>
        /// The brushes are shared static instances, assigned to the status indicator rather than
        /// created on each event.
        /// </summary>
        private static SolidColorBrush connectedBrush    = new SolidColorBrush(Colors.LightGreen);
        private static SolidColorBrush disConnectedBrush = new SolidColorBrush(Colors.Red);
    
        /// <summary>
        /// show server changing color according to connection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void server_ConnectionEvent(object sender, NetFinanceData.Servers.ConnectionEventArgs e)
        {
            // With no network interface available the indicator shows disconnected, whatever the
            // server reported.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                showConnectionStatus(false);
                return;
            }
  
            showConnectionStatus(e.connected); 
        }

        private void showConnectionStatus(bool connected)
        {
            // Connection events can arrive off the UI thread, so the fill is set through the
            // indicator's dispatcher. Invoke blocks the caller until the fill is set.
            ConnectionStatus.Dispatcher.Invoke(new Action(() =>
           {
               if (connected) ConnectionStatus.Fill = connectedBrush;
               else ConnectionStatus.Fill = disConnectedBrush;
           }));
        }

        #endregion server
    
        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.ShowDialog();
        }

        #region serversComboboxHandling 
        void serversComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection, as Update_Click does, raises this with no added item, and
            // that case is ignored.
            if (e.AddedItems.Count != 1) return;

            // Going through null first detaches and cancels the previous server before a new one
            // is fetched. The indicator stays red until the new server raises a connection event.
            server = null;
            showConnectionStatus(false);

            String serverName = (String)e.AddedItems[0];

            // The new server's handlers are attached by the setter before login, so its first
            // connection event is caught.
            server = strategiesManager.getServerByName(serverName);
            server.login();
        }

        #endregion serversComboboxHandling    

        void server_OptionChainEvent(object sender, NetFinanceData.Servers.OptionChainEventArgs e)
        {      
            // calc greeks should processed only once after chain is updated from server
            if (e.GreeksNotAvilable)
            {
                 StrategyMathCalculation volatilityMath = new StrategyMathCalculation();
                 volatilityMath.calcSurface(e.chain, e.underlyingStock.last);
                 volatilityMath.calcGreeks(e.chain, e.underlyingStock.last);
            }            
        }

        #region Strategy items

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// The change callback is empty. The property exists so the two-way binding to the option
        /// view page has a target.
        /// </summary>
        public static readonly DependencyProperty strategyItemsProperty = DependencyProperty.Register("strategyItems", typeof(StrategyItemsCollection), typeof(MainWindow), new PropertyMetadata(null, OnstrategyItemsChanged));        
        public StrategyItemsCollection strategyItems { get { return (StrategyItemsCollection)GetValue(strategyItemsProperty); } set { SetValue(strategyItemsProperty, value); } }
        
        // on strategy items changed
        private static void OnstrategyItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
        }

        #endregion Strategy items

        /// <summary>
        /// clear the strategy items
        /// </summary>        
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // clear only if strategy is not closed
            if (strategyItems != null && strategyItems.Count != 0)
            {
                // A non-empty strategy is cleared only after the user confirms with OK.
                MessageBoxWindow.MessageBoxWindowResult selection = MessageBoxWindow.ShowWarning(this, "Warning", "You are about to delete the current strategy");
                if (selection==MessageBoxWindow.MessageBoxWindowResult.OK)
                {
                    optionViewPage.clearStrategyItems();
                }
            }
            else
            {
                // A null or empty strategy is not cleared. The page is zoomed on it instead.
                optionViewPage.zoom(strategyItems);
            }
        }

        /// <summary>
        /// show saved strategies
        /// </summary>
        private void Protfolio_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks, so the copy handler is live only while the loader is open and is
            // removed right after.
            StrategyLoader sLoader = new StrategyLoader();
            sLoader.CopyStrategytoOptionViewPageEvent += new EventHandler<OverwriteStrategyEventArgs>(CopyStrategytoOptionViewPageEvent);
            sLoader.ShowDialog();
            sLoader.CopyStrategytoOptionViewPageEvent -= CopyStrategytoOptionViewPageEvent;
        }

        /// <summary>
        /// copy new strategy to option view page
        /// </summary>
        private void CopyStrategytoOptionViewPageEvent(object sender, OverwriteStrategyEventArgs e)
        {
            //
            // cancel all requests on current server
            // load the new strategy
            //
            if (optionViewPage.server != null)
            {
                // Outstanding requests are cancelled first so their responses do not land on the
                // strategy being loaded.
                optionViewPage.server.cancelAllrequests();
            }
            // Through the two-way binding this also replaces the option view page's collection.
            strategyItems = e.newStrategy;

            optionViewPage.LoadProgressBar.IsIndeterminate = false;
            optionViewPage.LoadProgressBar.Value = 0;
            optionViewPage.TickerTextBox.Text = "";

            //
            // remove the markers between value changed and executer
            //
            optionViewPage.display.markersPoints = null;
        }

        /// <summary>
        /// save current strategy into a protfolio file
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The current strategy is saved, with this window passed as the owner for any dialogs.
            StrategiesManager.save(strategyItems, this);
        }

        /// <summary>
        /// update the strategy items 
        /// </summary>
        private void Update_Click(object sender, RoutedEventArgs ee)
        {
            // disable updateButton for a few seconds in order to avoid multiple process            
            this.updateButton.IsEnabled = false;
            
            // 
            System.Timers.Timer timer = new System.Timers.Timer(100*1000);

            // on elapsed enable the button click
            timer.Elapsed += (object s, ElapsedEventArgs e) =>
                {
                    // Turning the timer off inside its own handler makes it fire once. Because
                    // Elapsed runs on a pool thread, the button is re-enabled through BeginInvoke.
                    timer.Enabled = false;

                    this.Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                            {
                                this.updateButton.IsEnabled = true;
                            }));
                };

            // processing may take up to 3 seconds
            timer.Interval = 3000; 
            // The 3000 ms interval set just before replaces the constructor's value, so the button
            // comes back about 3 seconds after the click.
            timer.Enabled = true;
            
            // Clearing the selection and then setting the strategy's server name forces a
            // SelectionChanged even if the same name was already selected. That recreates the
            // server and logs in.
            serversComboBox.SelectedItem = null;
            // If serverName is not one of ServerNames, the selection stays null and no update is
            // queued.
            serversComboBox.SelectedItem = strategyItems.serverName;

            // The collection is passed as state, so the worker keeps updating this strategy even
            // if the user loads another one meanwhile.
            if (serversComboBox.SelectedItem  != null)            
            {
                // update this (server, strategy)                
                ThreadPool.QueueUserWorkItem(new WaitCallback(updateStrategy), strategyItems);
            }
        }


        /// <summary>
        /// update individual strategy items
        /// </summary>
        /// <param name="state"></param>
        public void updateStrategy(object state)
        {
            // This runs on a thread-pool thread. UI access goes through the option view page's
            // dispatcher.
            StrategyItemsCollection strategy = (StrategyItemsCollection)state;

            // The wait below blocks on this handle until updatedEvent signals it after its UI
            // work.
            AutoResetEvent lockHandle = new AutoResetEvent(false);
            UpdateClass updateClass = null;

            // update in progress event
            EventHandler<UpdatedEventArgs> updatedEvent = (s, e) =>
            {
                // use optionMap as redirector                            
                optionViewPage.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            // if the current strategy changed
                            if (e.items[0] != strategyItems)
                                return;

                            // If the window's current strategy was replaced, or badItems is null,
                            // nothing is shown, but the handle is still set after the Invoke.
                            if (e.items[0].badItems == null)
                                return;

                            // failed updates
                            if (e.items[0].badItems.Count > 0)
                            {
                                // Each failed item adds its readable symbol on its own line, e.g.
                                // two failures give three lines, and no success message follows.
                                String bad = "Error: Could not update:\n";
                                foreach (StrategyItem bItem in e.items[0].badItems)
                                {
                                    bad += bItem.quote.readableSymbol + "\n";
                                }

                                MessageBoxWindow.ShowError(optionViewPage, bad);
                                return;
                            }
                            //
                            // else
                            // update event !!! (show value test is here)
                            //
                            optionViewPage.zoom(strategyItems);

                            try
                            {
                                // The update time is recorded only when no item failed.
                                strategyItems.updatedDate = DateTime.Now;
                            }
                            catch
                            {
                                MessageBoxWindow.ShowError(optionViewPage, "error saving updated strategy");
                            }

                            MessageBoxWindow.ShowOK(optionViewPage, "Update completed");
                        }));

                // The handle is set only after the UI work has run, so the worker's wait ends
                // after any message has been shown.
                lockHandle.Set();
            };

            try
            {
                //
                // updating is in progress
                //
                Console.WriteLine("[updating server {0} {1}", strategy.serverName, strategy.symbol);

                // set ticker of current strategy
                optionViewPage.Dispatcher.Invoke(new Action(() =>
                    {
                        optionViewPage.TickerTextBox.Text = strategy.symbol;
                        // The analytics call uses the window's current strategy and the server
                        // chosen in Update_Click, not fields of the state argument.
                        GoogleAnalytics.trackUpdateTicker(strategyItems.symbol, server.name);
                    }
                    ));
                
                // The update runs against the window's current server, which Update_Click has just
                // set from the strategy's serverName.
                updateClass = new UpdateClass(server, strategy);                

                // auto dispose after completion
                updateClass.UpdatedEvent += updatedEvent;
                // updateState is set to InProgess after execute is called.
                updateClass.execute();

                // once after update class is initialized set the state as 'InProgress'
                strategy.updateState = StrategyItemsCollection.UpdateState.InProgess;

                Console.WriteLine("Trying {0} {1}", server.name, strategy.symbol);

                //
                // wait until the request is complete, or the timeout elapsed                
                //                
                bool success = lockHandle.WaitOne(StaticGlobals.updateStrategyTIMEOUT);
                // WaitOne gives false when updateStrategyTIMEOUT, 30 seconds as configured, passes
                // without a signal. The progress bar is then put into its error state.
                if (!success)
                {
                    MessageBoxWindow.ShowError(this, "timeout");
                    optionViewPage.setProgressBarError();
                }
            }
            catch(Exception ee)
            {
                // An exception is only written to the console, and the finally block still
                // releases the update object.
                Console.WriteLine(ee.Message);
            }
            finally
            {
                // updateClass is null if the constructor threw. Otherwise the handler is removed
                // before Dispose, so a late event cannot touch the UI.
                if (updateClass != null)
                {
                    updateClass.UpdatedEvent -= updatedEvent;
                    updateClass.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Open/close the strategy
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Lock_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // An empty strategy cannot be locked or unlocked.
            if (strategyItems.Count == 0)
                return;

            Image lock_img = sender as Image;
            lock_img.Focus();

            //
            // if strategy is unlocked lock it
            // else prompt warning "you are about to lose purchase value. are you sure?"
            //
            if (!strategyItems.IsLocked)
            {
                // An open strategy is closed without a prompt. Re-opening needs confirmation
                // because the purchase value is lost.
                strategyItems.CloseStrategy();
            }
            else
            {

                if (MessageBoxWindow.ShowWarning(this, "Re-opening a strategy", "The strategy purchase value will be lost!")== MessageBoxWindow.MessageBoxWindowResult.OK)                 
                {
                   strategyItems.OpenStrategy();
                }
            }
        }

        private void InitialValue_RequestEditingEvent(object sender, RequestEditingEventArgs e)
        {
            // Editing is denied by default. It is allowed only for a locked, non-empty strategy
            // whose currentValue is not double.MinValue, and only after the user presses OK.
            e.allow = false;

            // For example, an unlocked strategy returns here with allow still false.
            if (!strategyItems.IsLocked || strategyItems.Count==0)
                return;

            if (strategyItems.currentValue != double.MinValue)
            {
                MessageBoxWindow.MessageBoxWindowResult res = MessageBoxWindow.ShowWarning(this, "", "You are about to change the original strategy price!");
                if (res == MessageBoxWindow.MessageBoxWindowResult.OK)
                    e.allow = true;
                else
                    e.allow = false;
            }
        }

        //
        // commissions section
        //
        private void OpenCommissionButton_Click(object sender, RoutedEventArgs e)
        {
            // commission window is positioned on center
            commissionsWindow.Focus();
            // The window is centered with the same arithmetic as the upgrade window, e.g. Left 0,
            // Width 1080 and a child of 480 give Left 300.
            commissionsWindow.Left = this.Left + (this.Width - commissionsWindow.Width) / 2;
            commissionsWindow.Top = this.Top + (this.Height - commissionsWindow.Height) / 2;

            // An already visible window is only focused and moved. Its commissions are not
            // reloaded from the strategy.
            if (!commissionsWindow.IsVisible)
            {
                commissionsWindow.Visibility = Visibility.Visible;
                // The window starts from the current strategy's commissions.
                commissionsWindow.commissions = strategyItems.commissions;

                // update yes/no
                commissionsWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                // Show is non-modal and returns at once, so later edits reach the strategy through
                // the updateEvent handler set in the constructor.
                commissionsWindow.Show();

                // IsUpdated is read right after Show, before the user has interacted with this
                // showing.
                if (commissionsWindow.IsUpdated)
                {
                    strategyItems.commissions = commissionsWindow.commissions;
                }
            }
        }

        private void Zoom_Click(object sender, RoutedEventArgs e)
        {
            // The page is zoomed on the current strategy items.
            optionViewPage.zoom(strategyItems);
        }

        private void OpenUserGuidButton_Click(object sender, RoutedEventArgs e)
        {
        }


    }

    /// <summary>
    /// lock image according to strategy state
    /// </summary>
    public class ConvertLockToImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed as bool. true picks the closed-lock image and false the open
            // one.
            bool isLocked = (bool)value;
            if (isLocked)
            {
                return @"images\lock.png";
            }

            return @"images\lock_open.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way, so nothing is converted back.
            return null;
        }
    }
}
