/*
 * Shows the saved strategies in a data grid and lets the user rename a strategy by editing its
 * Name cell, delete one with the Delete key, or double-click a row to pass a cloned copy out
 * through CopyStrategytoOptionViewPageEvent. Update All groups the strategies by server and queues
 * one pool work item per server. Each worker then updates one symbol at a time, waiting for the
 * update's result, a timeout or a shared stop signal. stopUpdating raises that signal and pumps
 * the UI until every worker has exited. Closing the window stops the updates and then saves each
 * strategy whose update succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

using NetQuotes;
using NetFinanceData;
using NetFinanceData.Servers;

using GeneralHelpers;
using GeneralHelpers.windows;

using ControlsExtensions;


namespace Calnedex.windows
{
    /// <summary>
    /// Linear-scan filters used by the update path to split strategies by server, then by symbol,
    /// then by update state; each returns a new list or array in input order and leaves the input
    /// untouched.
    /// </summary>
    public static class StrategyItemsCollectionExtensions
    {
        /// <summary>
        /// Keeps every strategy whose state is not Ok, so Bad and InProgess strategies are picked
        /// up again on the next update run.
        /// </summary>
        public static List<StrategyItemsCollection> selectByNotUpdated(this IList<StrategyItemsCollection> strategies)
        {
            var lst = new List<StrategyItemsCollection>();
            foreach (var strategy in strategies)
            {
                if (strategy.updateState != StrategyItemsCollection.UpdateState.Ok)
                    lst.Add(strategy);
            }
            return lst;
        }
        /// <summary>
        /// Uses string ==, so matching is ordinal and case-sensitive.
        /// </summary>
        public static List<StrategyItemsCollection> getSameSymbolStrategies(this IList<StrategyItemsCollection> strategies,
                                                                            string symbol)
        {
            var lst = new List<StrategyItemsCollection>();
            foreach (var strategy in strategies)
            {
                if (strategy.symbol == symbol)
                    lst.Add(strategy);
            }
            return lst;
        }
        /// <summary>
        /// Names stay aligned by position with the collection; the Name cell edit handler uses them
        /// to reject duplicate names.
        /// </summary>
        public static string[] getStrategyNames(this IList<StrategyItemsCollection> collection)
        {
            var names = new string[collection.Count];
            for (int i = 0; i < collection.Count; i++)
            {
                names[i] = collection[i].name;
            }
            return names;
        }
        
        public static List<StrategyItemsCollection> getStrategiesByServerName(this IList<StrategyItemsCollection> strategies, 
                                                                    string serverName)
        {
            var lst = new List<StrategyItemsCollection>();
            foreach (var strategy in strategies)
            {
                if (strategy.serverName == serverName)
                    lst.Add(strategy);
            }
            return lst;
        }

        
        /// <summary>
        /// Returns distinct server names in first-seen order; for example, strategies on servers A,
        /// B, A give [A, B].
        /// </summary>
        public static string[] getServerNames(this IList<StrategyItemsCollection> strategies)
        {
            var lst = new List<string>();
            foreach (var strategy in strategies)
            {
                if (!lst.Contains(strategy.serverName))
                    lst.Add(strategy.serverName);
            }
            return lst.ToArray();
        }
        /// <summary>
        /// Uses the same first-seen dedup for symbols; in updateStrategies the input already
        /// belongs to one server, so each symbol returned becomes one update batch.
        /// </summary>
        public static string[] getSymbols(this IList<StrategyItemsCollection> strategies)
        {
            var lst = new List<string>();
            foreach (var strategy in strategies)
            {
                if (!lst.Contains(strategy.symbol))
                    lst.Add(strategy.symbol);
            }
            return lst.ToArray();
        }
    }
    /// <summary>
    /// In this window the strategy carried here is the clone made by getStrategyItem, so a
    /// subscriber can change it without touching the grid row.
    /// </summary>
    public class OverwriteStrategyEventArgs : EventArgs
    {
        public StrategyItemsCollection newStrategy;
        public OverwriteStrategyEventArgs(StrategyItemsCollection newStrategy)
        {
            this.newStrategy = newStrategy;
        }
    }
    
    /// <summary>
    /// Interaction logic for StrategyLoader.xaml
    /// </summary>
    public partial class StrategyLoader : Window
    {
        /// <summary>
        /// Raised on a row double-click; with no subscriber the double-click is still marked
        /// handled but has no other effect.
        /// </summary>
        public event EventHandler<OverwriteStrategyEventArgs> CopyStrategytoOptionViewPageEvent;

        /// <summary>
        /// Runs the per-server updateStrategies work items; stopUpdating polls its runningThreads
        /// and threads members to find out when the workers have finished.
        /// </summary>
        private ThreadPoolEx threadPoolEx;
        /// <summary>
        /// Used inside Dispatcher.Invoke to look up servers by name; file reads and writes go
        /// through static StrategiesManager members instead.
        /// </summary>
        private StrategiesManager sm;

        public static readonly DependencyProperty strategyItemsProperty =
            DependencyProperty.Register("strategyItems", typeof(StrategyItemsCollection), typeof(StrategyLoader));

        public StrategyItemsCollection strategyItems
        {
            get { return (StrategyItemsCollection)GetValue(strategyItemsProperty); }
            set { SetValue(strategyItemsProperty, value); }
        }
        

        /// <summary>
        /// Bound to the grid and replaced as a whole by updateDataGrid; it is null until the Loaded
        /// handler runs.
        /// </summary>
        public ObservableCollection<StrategyItemsCollection> strategyRecordes  {get;set;}
        /// <summary>
        /// Manual-reset, so once set it stays set and wakes every worker waiting in WaitAny at the
        /// same time; UpdateAll_Click resets it before queuing new work.
        /// </summary>
        private ManualResetEvent releaseHandle = new ManualResetEvent(false);
        /// <summary>
        /// Serializes starting and stopping updates; UpdateAll_Click takes it and then calls
        /// stopUpdating, which takes it again on the same thread, and that works because lock is
        /// reentrant.
        /// </summary>
        private Object stopUpdatingLock = new Object();

        public StrategyLoader()
        {
            
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(StrategyFiles_Loaded);
            datagrid.MouseDoubleClick += datagrid_MouseDoubleClick;
            datagrid.MouseDown += datagrid_MouseDown;
            datagrid.CellEditEnding += datagrid_CellEditEnding;
            datagrid.PreviewKeyDown += datagrid_PreviewKeyDown;
            threadPoolEx = new ThreadPoolEx();

            sm = new StrategiesManager();
            
        }
        /// <summary>
        /// Workers are stopped first so no state changes during the save loop; one exception from
        /// saving ends the loop, so later strategies are not saved, and only one error is shown.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            stopUpdating();
            try
            {
                foreach (var t in strategyRecordes)
                {
                    if (t.updateState == StrategyItemsCollection.UpdateState.Ok)
                        StrategiesManager.saveStrategyFile(t);
                }
            }
            catch
            {
                MessageBoxWindow.ShowError(this, "error saving updated strategies");
            }

            base.OnClosed(e);
        }
        /// <summary>
        /// Acts only when exactly one row is selected and the user confirms; the row is removed
        /// from the bound collection first, then its file is deleted by name.
        /// </summary>
        void datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DataGrid datagridInstance = (DataGrid)sender;
            if (Key.Delete == e.Key && datagridInstance.SelectedItems.Count == 1)
            {
                var rowItem = datagridInstance.SelectedItems[0] as StrategyItemsCollection;
                if (rowItem != null)
                {
                    MessageBoxWindow.MessageBoxWindowResult res = MessageBoxWindow.ShowWarning(this, "Delete strategy",
                                                   String.Format("You are about to delete: {0}", rowItem.name));
                    if(res == MessageBoxWindow.MessageBoxWindowResult.OK)
                    {
                        strategyRecordes.Remove(rowItem);
                        StrategiesManager.removeStrategyFile(rowItem.name);
                    }
                }
            }
        }
        /// <summary>
        /// Reloads every record from storage and rebinds the grid, so in-memory changes that were
        /// never saved are dropped.
        /// </summary>
        public void updateDataGrid()
        {
            strategyRecordes = StrategiesManager.getStrategyRecords();
            datagrid.ItemsSource = strategyRecordes;
            return;
        }
        /// <summary>
        /// Handles only committed edits of the column whose header is the string "Name". The name
        /// list is taken before the edit is applied, so the edited row's current name is still in
        /// it.
        /// </summary>
        void datagrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // A cancelled edit (Escape) keeps the saved name and file.
            if (strategyRecordes != null && (string)e.Column.Header == "Name" && e.EditAction == DataGridEditAction.Commit)
            {
                var names = strategyRecordes.getStrategyNames();

                // For example, "  Iron condor " is checked as "Iron condor"; the trimmed text is
                // what gets compared and saved.
                string text = ((TextBox)e.EditingElement).Text;
                text = text.Trim();
                
                //backspace is a special case
                text = text.Replace("\b", "");

                var currentStrategy = e.EditingElement.DataContext as StrategyItemsCollection;
                // Clearing the name, or leaving only spaces, puts savedName back into the editor
                // and leaves the file as it was.
                if (text == "")
                {
                    ((TextBox)e.EditingElement).Text = currentStrategy.savedName; //the text was valid at the beginning of the editing
                    return;
                }

                // Committing the same name as savedName does nothing; any other name that is
                // already in the list is refused, and the editor text is reset.
                if (text != currentStrategy.savedName)
                {
                    if (names.Contains(text))
                    {
                        MessageBoxWindow.ShowError(this, "Name already used");
                        ((TextBox)e.EditingElement).Text = currentStrategy.savedName;
                        return;
                    }

                    // Strategy files are keyed by name, so the file under the current name is
                    // removed before the strategy is renamed and saved under the new one.
                    var strategy = (StrategyItemsCollection)e.Row.Item;
                    StrategiesManager.removeStrategyFile(strategy.name);
                    strategy.name = text;
                    StrategiesManager.saveStrategyFile(strategy);
                    
                }
            }
        }
        /// <summary>
        /// Refuses a null or empty strategy and a missing name before asking to confirm; on OK the
        /// same-named file is replaced and the grid is reloaded, and on cancel nothing changes.
        /// </summary>
        public void overwriteStrategyFile(StrategyItemsCollection strategy)
        {
            if (strategy == null || strategy.Count == 0)
            {
                
                MessageBoxWindow.ShowError(this, "strategy empty!");
                return;
            }
            if (strategy.name == null || strategy.name == "")
            {
                MessageBoxWindow.ShowError(this, "strategy has no name!");
                return;
            }

            MessageBoxWindow.MessageBoxWindowResult res = MessageBoxWindow.ShowWarning(this, "Overwrite Strategy",
                                        "You are about to overwrite a strategy file. Are you sure?");
            if (res == MessageBoxWindow.MessageBoxWindowResult.OK)
            {
                StrategiesManager.removeStrategyFile(strategy.name);
                StrategiesManager.saveStrategyFile(strategy);
                updateDataGrid();
            }
            

        }
        void datagrid_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            var obj = (DependencyObject)e.OriginalSource;
            DataGridRow row = VisualTreeHelper2.GetVisualParent<DataGridRow>(obj);
        }
        /// <summary>
        /// Passes out a clone of the clicked row's strategy; clicks that don't land inside a row
        /// raise nothing.
        /// </summary>
        void datagrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            StrategyItemsCollection strategy = getStrategyItem(e.OriginalSource);
            if (strategy != null && CopyStrategytoOptionViewPageEvent != null)
            {
                CopyStrategytoOptionViewPageEvent(this, new OverwriteStrategyEventArgs(strategy));
            }
            e.Handled = true;
        }

        /// <summary>
        /// Walks up from the clicked element to its DataGridRow; headers and empty grid space have
        /// no row and give null. Cloning keeps the grid's own object separate from the one handed
        /// to subscribers.
        /// </summary>
        private StrategyItemsCollection getStrategyItem(object source)
        {
            var obj = source as DependencyObject;
            DataGridRow row = VisualTreeHelper2.GetVisualParent<DataGridRow>(obj);
            
            if (row == null)
                return null;

            if (row.Item is StrategyItemsCollection)
            {
                var strategy = (StrategyItemsCollection)row.Item;
                return Serializer.Clone(strategy);
            }
            else
                return null;
        }

        void StrategyFiles_Loaded(object sender, RoutedEventArgs e)
        {
            updateDataGrid();
        }
        /// <summary>
        /// Example: strategies s1 on A, s2 on B and s3 on A queue two work items, [s1, s3] for A
        /// and [s2] for B. Reset has to come after stopUpdating, because stopUpdating sets the
        /// handle and a set handle would make new workers stop at once.
        /// </summary>
        private void UpdateAll_Click(object sender, RoutedEventArgs e)
        {
            updateButton.IsEnabled = false;
            
            lock (stopUpdatingLock)
            {
                stopUpdating();

                releaseHandle.Reset();
                var serverNames = strategyRecordes.getServerNames();
                foreach (var item in serverNames)
                {
                    var sts = strategyRecordes.getStrategiesByServerName(item);
                    threadPoolEx.QueueUserWorkItem( updateStrategies, sts);
                }
            }
            
        }

        /// <summary>
        /// Setting the handle makes each worker leave its WaitAny and break out of its symbol loop.
        /// </summary>
        public void stopUpdating()
        {
            lock (stopUpdatingLock)
            {
                releaseHandle.Set();

                // Polls every 100 ms until all pool threads exit. The caller is the UI thread (from
                // OnClosed or UpdateAll_Click), so its pending work runs on each poll: a worker
                // waiting in Dispatcher.Invoke can then finish.
                while (threadPoolEx.runningThreads != 0)
                {
                    // Each work item's state is the per-server list queued by UpdateAll_Click, so
                    // its first entry names that server.
                    var items = threadPoolEx.threads.Keys.ToArray();
                    foreach (var item in items)
                    {
                        var state = item.State as List<StrategyItemsCollection>;
                        Console.WriteLine("[strategyLoader] Waiting for: {0} to close", state[0].serverName);
                    }
                    DispatcherHelper.DoEvents();
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread for one server's strategies; each symbol batch that still needs
        /// updating is logged in, executed and then waited on. WaitAny returns 0 when the stop
        /// signal fires, which ends the loop; 1 means UpdatedEvent has handled the batch; a timeout
        /// moves on to the next symbol, and any strategy left short of Ok is retried on the next
        /// run.
        /// </summary>
        public void updateStrategies(object state)
        {
            
            // Auto-reset, so each Set by the handler releases exactly one wait and then clears,
            // which lets the same handle serve every symbol in turn.
            var lockHandle = new AutoResetEvent(false);
            EventHandler<UpdatedEventArgs> handler = null;

            EventHandler<UpdatedEventArgs> function = null;
            
            var strategies = state as List<StrategyItemsCollection>;
            var symbols = strategies.getSymbols();
            foreach (var symbol in symbols)
            {
                
                var symbolStrategies = strategies.getSameSymbolStrategies(symbol).selectByNotUpdated();

                if (symbolStrategies.Count > 0)
                {
                    Console.WriteLine("[StrategyLoader] updating server {0} {1}", symbolStrategies[0].serverName, symbolStrategies[0].symbol);
                    UpdateClass update = null;
                    try
                    {
                        if (handler == null)
                        {
                            // Built once per worker and reused for every symbol. A strategy counts
                            // as updated only if the error string is empty and badItems is
                            // non-null and empty; anything else marks it Bad.
                            handler = delegate(object s, UpdatedEventArgs e)
                            {


                                foreach (var strategy in e.items)
                                {
                                    if (e.optionChainEventArgs.error == "" && strategy.badItems != null && strategy.badItems.Count==0)
                                    {
                                        Console.WriteLine("[StrategyLoader] updated {0}", e.items[0].symbol);
                                        strategy.updateState = StrategyItemsCollection.UpdateState.Ok;
                                        strategy.updatedDate = DateTime.Now;
                                        strategy.updateStateRemarks = "";
                                        
                                    }
                                    else
                                    {
                                        Console.WriteLine("[StrategyLoader] failed to update {0} : {1}", e.items[0].symbol, e.optionChainEventArgs.error);
                                        strategy.updateState = StrategyItemsCollection.UpdateState.Bad;
                                        if (strategy.badItems!=null && strategy.badItems.Count > 0)
                                        {
                                            // Example: bad quotes X and Y give "Could not
                                            // update:\nX\nY", because the trailing newline is
                                            // removed below.
                                            String notUpdated = "Could not update:\n";
                                            foreach (var item in strategy.badItems)
                                            {
                                                notUpdated += item.quote.readableSymbol + "\n";
                                            }
                                            notUpdated = notUpdated.Remove(notUpdated.Length - 1, 1);
                                            strategy.updateStateRemarks = notUpdated;
                                        }
                                        // A null badItems means the server gave no per-quote
                                        // result, so a generic remark is used instead.
                                        if(strategy.badItems==null)
                                            strategy.updateStateRemarks = "Server reply error";
                                    }
                                }
                                lockHandle.Set();
                            };
                            
                        }
                        function = handler;
                        Server server = null;
                        // Server lookup and login run on the UI thread and block this worker until
                        // they finish; this is why stopUpdating pumps the dispatcher while it
                        // waits.
                        Dispatcher.Invoke((Action)(() =>
                        {
                            server = sm.getServerByName(symbolStrategies[0].serverName);
                            server.login();
                            if(symbolStrategies.Count>0)
                                GoogleAnalytics.trackUpdateTicker(symbolStrategies[0].symbol, server.name);
                            return;
                        }));
                        
                        
                        update = new UpdateClass(server, symbolStrategies);
                        update.UpdatedEvent += function;
                        update.ProgressEvent += updateClass_ProgressEvents;

                        // States are set to InProgess before execute starts, so a fast
                        // UpdatedEvent sets Ok or Bad after it.
                        foreach (var item in symbolStrategies)
                        {
                            item.updateState = StrategyItemsCollection.UpdateState.InProgess;
                        }
                        update.execute();

                        // Index 0 is releaseHandle and 1 is lockHandle, which matches the ret == 0
                        // test below.
                        var ret = WaitHandle.WaitAny(new WaitHandle[] {
                                                                releaseHandle,
                                                                lockHandle},
                                                                StaticGlobals.updateStrategyTIMEOUT);
                        if (ret == 0)
                            break;
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine(e.Message);
                        foreach (var item in symbolStrategies)
                        {
                            item.updateState = StrategyItemsCollection.UpdateState.Bad;
                            item.updateStateRemarks = e.Message;
                        }
                    }
                    finally
                    {
                        // Runs on break as well; the handlers are removed before Dispose so the
                        // disposed update no longer refers to this window.
                        if (update != null)
                        {
                            update.UpdatedEvent -= function;
                            update.ProgressEvent -= updateClass_ProgressEvents;
                            update.Dispose();
                        }
                        Console.WriteLine("[updateClass] exit server {0}",strategies[0].serverName);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the page counts onto every strategy in the sending update; for example, page 3 of
        /// 10 sets barValue 3 and barMaximum 10.
        /// </summary>
        void updateClass_ProgressEvents(object sender, ProgressArgs e)
        {
            var update = (UpdateClass)sender;
            foreach (var st in update.items)
            {
                st.barValue = e.currentPage;
                st.barMaximum = e.totalPages;
                Console.WriteLine("{0} {1} {2}", st.symbol, st.barValue, st.barMaximum);
            }
            
        }
    }
}
