/*
 * Hosts a WPF page that draws the profit curve of an option strategy and lets the user build that
 * strategy by dragging securities onto a chart. Option chains and progress reports arrive from the
 * bound server's events and become a MergedQuotes object plus a fitted view rectangle. Each
 * StrategyItem in strategyItems is paired one-to-one with a DisplayItem shape through
 * displayItemDictionary, and collection and property handlers on both sides keep the pair in step.
 * Changes to volatility, days, multiplier, amounts or quotes go through
 * updateAllDisplayBoundedShapes, which recomputes the Black-Scholes curves, markers and shape
 * positions on the UI thread.
 */
namespace Calnedex {
    using ControlsExtensions;
    using GeneralHelpers;
    using NetFinanceData.Servers;
    using Calnedex.Forms;
    using NetQuotes;
    using ReturnGraph;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    
    
    /// <summary>
    /// Interaction logic for OptionViewPage.xaml
    /// </summary>
    public partial class OptionViewPage : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Nothing in the code shown reads this constant.
        /// </summary>
        private const bool DispalyObjectsAtFinal = true;

        /// <summary>
        /// Days to the nearest option expiry in the strategy. Set it through
        /// closestOptionExpirationDays so the days slider's maximum follows it.
        /// </summary>
        private double closestOptionExpirationDays_;

        /// <summary>
        /// Set and read only through the draggedExpirationDate property, which only stores and
        /// returns it.
        /// </summary>
        private KeyValuePair<System.DateTime, int> draggedExpirationDate_;

        private Rect logicRect_;

        private Rect physicalRect_;

        private MergedQuotes quotes_;

        private System.Collections.ObjectModel.ObservableCollection<DisplayItem> displayItems_;

        /// <summary>
        /// Non-null only while the last-clicked display item defines a group that the mouse can
        /// move; cleared when the strategy is locked.
        /// </summary>
        private MovableGroup movableGroup;

        private DragDropElement ddElement;

        /// <summary>
        /// Last chart x value (a price) reported by the display, read by updateCursorLocations.
        /// </summary>
        private double xCursorPosition;

        private OptionEditor optionEditor;

        private OptionSelector optionSelector;

        public static readonly DependencyProperty serverProperty = DependencyProperty.Register("server", typeof(NetFinanceData.Servers.Server), typeof(OptionViewPage), new PropertyMetadata(new PropertyChangedCallback(OnServerChanged)));

        private static SolidColorBrush ProgressBarFailBrush = new SolidColorBrush(Colors.Red);

        private static SolidColorBrush ProgressBarOKBrush = new SolidColorBrush(Colors.Green);

        public NetFinanceData.Servers.Server server
        {
            get
            {
                return ((NetFinanceData.Servers.Server)(this.GetValue(OptionViewPage.serverProperty)));
            }
            set
            {
                this.SetValue(OptionViewPage.serverProperty, value);
            }
        }
        
        /// <summary>
        /// Moves the progress and option-chain subscriptions from the old server to the new one.
        /// The handlers are instance methods of the same page, so removing a freshly built delegate
        /// detaches the one added earlier.
        /// </summary>
        private static void OnServerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OptionViewPage me = d as OptionViewPage;
            NetFinanceData.Servers.Server server = e.NewValue as NetFinanceData.Servers.Server;
            if (server != null)
            {
                server.ProgressEvent += new EventHandler<ProgressArgs>(me.server_ProgressEvent);
                server.OptionChainEvent += new EventHandler<OptionChainEventArgs>(me.server_OptionChainEvent);
            }
            // Unsubscribe to events on the old object:
            NetFinanceData.Servers.Server oldServer = e.OldValue as NetFinanceData.Servers.Server;
            if (oldServer != null)
            {
                oldServer.ProgressEvent -= new EventHandler<ProgressArgs>(me.server_ProgressEvent);
                oldServer.OptionChainEvent -= new EventHandler<OptionChainEventArgs>(me.server_OptionChainEvent);
            }
        }
        
        /// <summary>
        /// The constructor binds this property and DaysValueProperty to the toolbox's volatility
        /// and days sliders, so moving a slider reaches these callbacks and redraws the chart.
        /// </summary>
        public static readonly DependencyProperty VolatilityPrecentProperty = DependencyProperty.Register("VolatilityPrecent", typeof(double), typeof(OptionViewPage), new PropertyMetadata(new PropertyChangedCallback(OnVolatilityPrecentChanged)));
        
        public static readonly DependencyProperty DaysValueProperty = DependencyProperty.Register("DaysValue", typeof(double), typeof(OptionViewPage), new PropertyMetadata(new PropertyChangedCallback(OnDaysValueChanged)));

        public double volatilityPrecent
        {
            get
            {
                return ((double)(this.GetValue(OptionViewPage.VolatilityPrecentProperty)));
            }
            set
            {
                this.SetValue(OptionViewPage.VolatilityPrecentProperty, value);
            }
        }
        
        private static void OnVolatilityPrecentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OptionViewPage me = d as OptionViewPage;
            me.updateAllDisplayBoundedShapes();
        }
        
        private static void OnDaysValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OptionViewPage me = d as OptionViewPage;
            me.updateAllDisplayBoundedShapes();
        }

        public double daysValue
        {
            get
            {
                return ((double)(this.GetValue(OptionViewPage.DaysValueProperty)));
            }
            set
            {
                this.SetValue(OptionViewPage.DaysValueProperty, value);
            }
        }
        
        /// <summary>
        /// Days used to place shapes and markers, which therefore sit on the curve for the nearest
        /// expiry rather than on the slider-days curve.
        /// </summary>
        private double displayItemsDaysToExpiration
        {
            get
            {
                return this.closestOptionExpirationDays;
            }
        }
        public static readonly DependencyProperty strategyItemsProperty = DependencyProperty.Register("strategyItems", typeof(StrategyItemsCollection), typeof(OptionViewPage), new PropertyMetadata(new PropertyChangedCallback(OnstrategyItemsChanged)));

        public StrategyItemsCollection strategyItems
        {
            get
            {
                return ((StrategyItemsCollection)(this.GetValue(OptionViewPage.strategyItemsProperty)));
            }
            set
            {
                this.SetValue(OptionViewPage.strategyItemsProperty, value);
            }
        }
        
        /// <summary>
        /// Runs when a new collection replaces the old one. The old collection is emptied while
        /// still subscribed, so each removal reaches OnStrategyItemsCollectionChanged and removes
        /// its shape; only then are its handlers detached.
        /// </summary>
        private static void OnstrategyItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OptionViewPage obj = d as OptionViewPage;
            StrategyItemsCollection oldCollection = e.OldValue as StrategyItemsCollection;
            if (oldCollection != null)
            {
                // Count removals of index 0 empty the collection one item at a time, each raising
                // a Remove notification with OldItems.
                for (int i = oldCollection.Count - 1; i >= 0; --i)
                {
                    oldCollection.RemoveAt(0);
                }
                oldCollection.CollectionChanged -= new NotifyCollectionChangedEventHandler(obj.OnStrategyItemsCollectionChanged);
                oldCollection.PropertyChanged -= new PropertyChangedEventHandler(obj.StrategyItems_PropertyChanged);
            }

            StrategyItemsCollection collection = e.NewValue as StrategyItemsCollection;
            if (collection != null)
            {
                // multiplier bindings
                Binding multiplierBinding = new Binding("multiplier");
                // At this point obj.strategyItems already returns the new collection, so the
                // multiplier box shows the new collection's multiplier, one-way.
                multiplierBinding.Source = obj.strategyItems;
                multiplierBinding.Mode = BindingMode.OneWay;
                obj.multiplierTextBox.SetBinding(TextBox.TextProperty, multiplierBinding);
                // Items already in the new collection are wired up the same way
                // OnStrategyItemsCollectionChanged wires added items: handler, shared multiplier,
                // then a shape.
                foreach (StrategyItem si in collection)
                {
                    si.PropertyChanged += new PropertyChangedEventHandler(obj.OnStrategyItemChanged);
                    si.multiplier = obj.strategyItems.multiplier;
                    obj.addDisplayItem(si);
                }
                collection.CollectionChanged += new NotifyCollectionChangedEventHandler(obj.OnStrategyItemsCollectionChanged);
                collection.PropertyChanged += new PropertyChangedEventHandler(obj.StrategyItems_PropertyChanged);
                obj.zoom(collection);
                obj.updateLock();
                obj.updateculture();
                if (collection.stockQuote != null)
                {
                    // Quotes are rebuilt from the collection's own stock quote with an empty
                    // option list, so no option chain is available until the server sends one.
                    obj.quotes = new MergedQuotes(collection.stockQuote, new List<OptionQuote>(), collection.optionLots);
                    obj.display.stockPrice = collection.stockQuote.last;
                }
                else
                {
                    obj.quotes = null;
                }
            }
        }
        
        /// <summary>
        /// Reacts to changes on the collection itself, as opposed to changes on its items, which go
        /// to OnStrategyItemChanged.
        /// </summary>
        private void StrategyItems_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsLocked":
                    {
                        this.updateLock();

                        break;
                    }
                case "initalValue":
                    {
                        this.updateAllDisplayBoundedShapes();

                        break;
                    }
                case "cultureStringName":
                    {
                        this.updateculture();

                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread, so it sets the UI thread's culture used for formatting
        /// numbers there.
        /// </summary>
        private void updateculture()
        {
            this.Dispatcher.Invoke(new Action(()=>
                {
                    
                    try
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(strategyItems.cultureStringName);
                    }
                    catch
                    {
                        var nfi = new NumberFormatInfo();
                        nfi.CurrencySymbol = "";
                        CultureInfo cinfo = new CultureInfo("en-US");
                        cinfo.NumberFormat = nfi;
                        Thread.CurrentThread.CurrentCulture = cinfo;
                    }
                }));
        }
        
        /// <summary>
        /// A locked strategy cannot have its multiplier edited; the drag, drop and right-click
        /// handlers check the same flag.
        /// </summary>
        private void updateLock()
        {
            multiplierTextBox.IsEnabled = !strategyItems.IsLocked;
        }
        
        /// <summary>
        /// Builds the snap markers for a drag or group move: one point per strike, its height taken
        /// from the nearest-expiry curve. No quotes clears the markers, a null strikes list gives
        /// an empty set, and a null strategy leaves them as they are.
        /// </summary>
        private void updateMarkers(List<double> strikes)
        {
            if (this.quotes == null)
            {
                display.markersPoints = null;
                return;
            }
            if (strategyItems == null)
            {
                return;
            }
            List<Point> points = new List<Point>();
            if ((strikes != null))
            {
                foreach (double strike in strikes)
                {
                    double y = StrategyMath.calcBlackScholesPoint(strategyItems, displayItemsDaysToExpiration, volatilityPrecent, strike);
                    points.Add(new Point(strike, y));
                }
            }
            display.markersPoints = points;
        }
        
        /// <summary>
        /// A currentPage of 0 means the total is not known yet, so the bar runs indeterminate;
        /// otherwise page 3 of 10 fills it to 30 percent. The brush is set back to green each time
        /// in case an earlier error turned it red.
        /// </summary>
        private void server_ProgressEvent(object sender, ProgressArgs e)
        {
            this.Dispatcher.Invoke(new Action(()=>{
                LoadProgressBar.Foreground = OptionViewPage.ProgressBarOKBrush;
                if (e.currentPage != 0) {
                    LoadProgressBar.IsIndeterminate = false;
                    LoadProgressBar.Maximum = e.totalPages;
                    LoadProgressBar.Minimum = 0;
                    LoadProgressBar.Value = e.currentPage;
                }
                else {
                    LoadProgressBar.IsIndeterminate = true;
                }
            }));
        }
        
        /// <summary>
        /// A missing stock, missing chain or zero lot counts as a failed request. The two abort
        /// messages are only written to the console; any other error is shown to the user and turns
        /// the progress bar red.
        /// </summary>
        private void server_OptionChainEvent(object sender, OptionChainEventArgs e)
        {
            if (e.underlyingStock == null | e.chain == null | e.lot == 0) {
                if ((e.error != "Thread was being aborted.") & (e.error != "Request aborted")) {
                    GeneralHelpers.windows.MessageBoxWindow.ShowError(this, e.error);
                    this.setProgressBarError();
                }
                Console.WriteLine(e.error);
            }
            else {
                // Walks backwards so removing an expired entry does not shift the entries still to
                // be checked.
                for (int i = (e.chain.Count - 1); (i >= 0); i--) {
                    if ((e.chain[i].daysToExpire < 0)) {
                        e.chain.Remove(e.chain[i]);
                    }
                }
                this.quotes = new MergedQuotes(e.underlyingStock, e.chain, e.lot);
                this.Dispatcher.Invoke(new Action(()=>
                            {
                                // A chain for a different symbol than the current strategy starts
                                // a new, empty strategy.
                                if (strategyItems.symbol != e.underlyingStock.symbol)
                                {
                                    clearStrategyItems();
                                }
                                strategyItems.updatedDate = System.DateTime.Now;
        
                                List<KeyValuePair<System.DateTime, int>> closestExpieryDates = e.chain.getOptionsDates();
                                double startStrike = 0;
                                double endStrike = e.underlyingStock.last;
                                // The initial view is the nearest expiry's strike span widened by
                                // a third on each side: strikes 90 to 130 give a range of 40 and a
                                // view from about 76.67 to 143.33. With no dates or fewer than two
                                // strikes it falls back to 0 up to the last stock price.
                                if ((closestExpieryDates.Count > 0)) {
                                    List<double> strikes = e.chain.selectOptionByDate(closestExpieryDates[0].Key).getOptionsStrikes();
                                    if ((strikes.Count > 1)) {
                                        double range = (strikes[(strikes.Count - 1)] - strikes[0]);
                                        startStrike = (strikes[0] - (range / 3));
                                        endStrike = (strikes[(strikes.Count - 1)] + (range / 3));
                                    }
                                }
                                this.display.stockPrice = e.underlyingStock.last;
                                this.zoom(startStrike, endStrike, e.lot);
                                this.strategyItems.symbol = e.underlyingStock.symbol;
                                this.strategyItems.cultureStringName = server.serverCulture.Name;
                            }));
            }
        }
        /// <summary>
        /// Setting either rectangle moves the shapes and recomputes both curves so they match the
        /// new mapping.
        /// </summary>
        public Rect physicalRect
        {
            get
            {
                return this.physicalRect_;
            }
            set
            {
                this.physicalRect_ = value;
                updateDisplayItemLocations();
                updateCurvePoints();
                this.OnPropertyChanged("physicalRect");
            }
        }
        
        public Rect logicRect
        {
            get
            {
                return this.logicRect_;
            }
            set
            {
                this.logicRect_ = value;
                updateDisplayItemLocations();
                updateCurvePoints();
                this.OnPropertyChanged("logicRect");
            }
        }
        
        public System.Collections.ObjectModel.ObservableCollection<DisplayItem> displayItems
        {
            get
            {
                return this.displayItems_;
            }
            // Only the new collection's CollectionChanged is hooked here.
            set
            {
                this.displayItems_ = value;
                this.displayItems_.CollectionChanged += new NotifyCollectionChangedEventHandler(OnDisplayItemsCollectionChanged);
                this.OnPropertyChanged("displayItems");
            }
        }
        
        public MergedQuotes quotes
        {
            get
            {
                return this.quotes_;
            }
            // A null value clears the price label and the display's stock price. A quote with a
            // non-zero last price also pushes the lot size and stock quote into the strategy and
            // shows the label as symbol and price, such as "XYZ: 42.5", on the UI thread.
            set
            {
                this.quotes_ = value;
                if ((this.quotes == null))
                {
                    this.priceBox.Content = "";
                    this.display.stockPrice = 0;
                }
                else
                {
                    if (this.quotes.stock != null && this.quotes.stock.last != 0)
                    {
                        this.Dispatcher.Invoke(
                            new System.Action(
                            delegate()
                            {
                                this.strategyItems.optionLots = this.quotes.lot;
                                this.strategyItems.stockQuote = this.quotes.stock;
                                this.priceBox.Content = string.Format("{0}: {1}", this.quotes.stock.symbol, this.quotes.stock.last);
                            }
                            )
                            );
                    }
                }
                this.OnPropertyChanged("quotes");
            }
        }
        
        public KeyValuePair<System.DateTime, int> draggedExpirationDate
        {
            get
            {
                return this.draggedExpirationDate_;
            }
            set
            {
                draggedExpirationDate_ = value;
            }
        }
        
        private double closestOptionExpirationDays
        {
            get
            {
                return this.closestOptionExpirationDays_;
            }
            // The days slider cannot go past the nearest expiry, so the slider-days curve never
            // runs beyond the final curve's date.
            set
            {
                this.closestOptionExpirationDays_ = value;
                this.dragAndDrop.DaysSlider.Slider.Maximum = this.closestOptionExpirationDays_;
            }
        }
        private GeneralHelpers.BiDictionaryOneToOne<StrategyItem, ReturnGraph.DisplayItem> displayItemDictionary = new GeneralHelpers.BiDictionaryOneToOne<StrategyItem, ReturnGraph.DisplayItem>();

        /// <summary>
        /// Builds a canvas overlay inside mygrid that holds the drag element, the option editor and
        /// the option selector, the last two hidden until a right-click opens them.
        /// </summary>
        public OptionViewPage()
        {
            this.InitializeComponent();
            Canvas c = new Canvas();
            mygrid.Children.Add(c);
            this.ddElement = new DragDropElement();
            c.Children.Add(ddElement);
            this.optionEditor = new OptionEditor();
            c.Children.Add(optionEditor);
            this.optionEditor.Visibility = Visibility.Collapsed;
            this.optionSelector = new OptionSelector();
            c.Children.Add(optionSelector);
            this.optionSelector.Visibility = Visibility.Collapsed;
            // Picking an item in the selector opens the editor at the position where the selector
            // was shown.
            this.optionSelector.SelectItemToEdit += delegate(object s, SelectItemToEditArgs ee)
                            {
                                this.openOptionEditorForm(ee.item, this.optionSelector.formCanvasLocation);
                            };
            // displayItems must exist before strategyItems is assigned, because items that join
            // the strategy are turned into shapes and added to this collection.
            this.displayItems = new System.Collections.ObjectModel.ObservableCollection<DisplayItem>();
            this.strategyItems = new StrategyItemsCollection();
            // logicRect and physicalRect are bound two-way, so the display and this page share one
            // mapping between prices and profit and pixels.
            Binding binding = new Binding("logicRect");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            this.display.SetBinding(Display.LogicRectProperty, binding);
            binding = new Binding("physicalRect");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            this.display.SetBinding(Display.PhysicalRectProperty, binding);
            binding = new Binding("quotes");
            binding.Source = this;
            this.dragAndDrop.SetBinding(DragDropToolbox.MergedQuotesProperty, binding);
            binding = new Binding("strategyItems");
            binding.Source = this;
            this.dragAndDrop.SetBinding(DragDropToolbox.strategyItemsProperty, binding);
            // Slider values flow into the volatility and days properties, whose change callbacks
            // redraw the chart.
            Binding aBinding = new Binding();
            aBinding.Path = new PropertyPath(RangeBase.ValueProperty);
            aBinding.Source = this.dragAndDrop.VolatilitySlider.Slider;
            BindingOperations.SetBinding(this, VolatilityPrecentProperty, aBinding);
            aBinding = new Binding();
            aBinding.Path = new PropertyPath(RangeBase.ValueProperty);
            aBinding.Source = this.dragAndDrop.DaysSlider.Slider;
            BindingOperations.SetBinding(this, DaysValueProperty, aBinding);
            // Sets a starting view until the first zoom replaces it.
            this.logicRect = new Rect(0, 200, 200, 20000);

            binding = new Binding("displayItems");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            this.display.SetBinding(Display.DisplayItemsProperty, binding);

            binding = new Binding("strategyItems");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            this.strategyTable.SetBinding(StrategyTable.StrategyItemsProperty, binding);
            this.Loaded += new RoutedEventHandler(this.OptionViewPage_Loaded);
            this.MouseMove += new MouseEventHandler(this.OptionViewPage_MouseMove);
            this.MouseUp += new MouseButtonEventHandler(this.OptionViewPage_MouseUp);
            this.MouseLeave += new MouseEventHandler(this.OptionViewPage_MouseLeave);
            this.MouseDoubleClick += new MouseButtonEventHandler(this.OptionViewPage_MouseDoubleClick);
            this.display.DisplayMouseMoveEvent += new EventHandler<DisplayMouseMoveArgs>(this.display_DisplayMouseMoveEvent);
            this.display.RightMouseClickEvent += new EventHandler<RightMouseClickArgs>(this.display_RightMouseClickEvent);
            this.display.PropertyChanged += new PropertyChangedEventHandler(this.display_PropertyChanged);
            this.dragAndDrop.StartDragEvent += new EventHandler<StartDragEventArgs>(this.dragAndDrop_StartDragEvent);
            // A newly built strategy is fitted to the view.
            this.dragAndDrop.NewStrategyEvent += delegate(object s, EventArgs e){
                this.zoom(this.strategyItems);
            };
        }
        
        /// <summary>
        /// Shows failure as a full red bar: value 10 of maximum 10, not indeterminate.
        /// </summary>
        public void setProgressBarError()
        {
            
            this.Dispatcher.Invoke(new Action(()=>
                        {
                            LoadProgressBar.Foreground = OptionViewPage.ProgressBarFailBrush;
                            LoadProgressBar.IsIndeterminate = false;
                            LoadProgressBar.Maximum = 10;
                            LoadProgressBar.Value = 10;
                        }));
        }
        
        /// <summary>
        /// Both cursor dots follow the mouse's chart x value, one on each curve.
        /// </summary>
        private void display_DisplayMouseMoveEvent(object sender, DisplayMouseMoveArgs e)
        {
            this.xCursorPosition = e.location.X;
            this.updateCursorLocations();
        }
        
        /// <summary>
        /// A double-click refits the view to the current strategy.
        /// </summary>
        private void OptionViewPage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
                this.zoom(this.strategyItems);
        }
        
        /// <summary>
        /// Items are removed one at a time from index 0 so each removal raises its own notification
        /// and its shape is removed; displayItems rejects a Reset by throwing.
        /// </summary>
        public void clearStrategyItems()
        {
            for (int i = (this.strategyItems.Count - 1); (i >= 0); i--) {
                this.strategyItems.RemoveAt(0);
            }
            // A cleared collection is a new strategy: unnamed and open.
            this.strategyItems.name = "";
            this.strategyItems.OpenStrategy();
            // The new strategy keeps the lot size of the loaded chain when one is loaded.
            if ((this.quotes != null))
            {
                this.strategyItems.optionLots = this.quotes.lot;
            }
            this.zoom(this.strategyItems);
        }
        
        private void OptionViewPage_Loaded(object sender, RoutedEventArgs e)
        {
        }
        
        private void TextBox_Multiplyer_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && e.Key == Key.Return)
            {
                this.setMultiplyerTextBoxValue(textBox);
            }
        }
        
        private void TextBox_Multiplyer_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                this.setMultiplyerTextBoxValue(textBox);
            }
        }
        
        /// <summary>
        /// Accepts only a positive integer; any other text is replaced with the current multiplier.
        /// The vertical bounds are scaled by new over old multiplier: going from 1 to 2 with top
        /// -100 and bottom 300 gives a centre of 100, a range of 400 and new bounds of -200 and
        /// 600, so the curve keeps its place on screen.
        /// </summary>
        private void setMultiplyerTextBoxValue(TextBox tb)
        {
            int num = 0;
            if (int.TryParse(tb.Text,out num) && (num > 0))
            {
                if (this.strategyItems.multiplier != num)
                {
                    Double ratio = num / this.strategyItems.multiplier;
                    Double yRange = this.display.logicRect.Bottom - this.display.logicRect.Top;
                    Double yCenter = this.display.logicRect.Top + yRange / 2;
                    Double botY = (yCenter + yRange / 2) * ratio;
                    Double topY = (yCenter - yRange / 2) * ratio;
                    this.display.logicRect = new Rect(this.display.logicRect.Left, topY, this.display.logicRect.Width, botY - topY);
                    this.strategyItems.multiplier = num;
                    this.updateAllDisplayBoundedShapes();
                }
            }
            else
            {
                tb.Text = this.strategyItems.multiplier.ToString();
            }
        }
        
        /// <summary>
        /// Does nothing while the strategy is locked. The editor or selector opens at the mouse
        /// position relative to this page.
        /// </summary>
        private void display_RightMouseClickEvent(object sender, RightMouseClickArgs e)
        {
            if (this.strategyItems.IsLocked)
            {
                return;
            }
            Point location = Mouse.GetPosition(this);
            // One item under the cursor, or exactly one selected, opens the editor on that item.
            // Several items open a selector to choose from.
            if ((e.items.Count == 1) || (e.items.getSelected().Count == 1))
            {
                StrategyItem si = null;
                // Chooses the only item under the cursor when there is one, otherwise the single
                // selected item, and maps that shape back to its strategy item.
                this.displayItemDictionary.TryGetBySecond((e.items.Count == 1) ? e.items[0] : e.items.getSelected()[0], out si);
                this.optionEditor.justOpened = true;
                this.openOptionEditorForm(si, location);
            }
            else
            {
                if (e.items.Count > 1)
                {
                    List<StrategyItem> sis = new List<StrategyItem>();
                    foreach (DisplayItem di in e.items)
                    {
                        StrategyItem tmp = null;
                        this.displayItemDictionary.TryGetBySecond(di, out tmp);
                        sis.Add(tmp);
                    }
                    this.optionSelector.justOpened = true;
                    this.openOptionSelectorForm(sis, location);
                }
            }
        }
        
        private void openOptionSelectorForm(List<StrategyItem> items, Point location)
        {
            this.optionSelector.items = items;
            this.optionSelector.formCanvasLocation = location;
            this.optionSelector.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Needs both an item and loaded quotes; without either the call does nothing. The
        /// expiry-date list is shown only for option items.
        /// </summary>
        private void openOptionEditorForm(StrategyItem si, Point location)
        {
            if ((si != null) && (this.quotes != null))
            {
                this.optionEditor.options = this.quotes.options;
                this.optionEditor.si = si;
                this.optionEditor.formCanvasLocation = location;
                if (!si.IsOption)
                {
                    this.optionEditor.DatesItemsControl.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.optionEditor.DatesItemsControl.Visibility = Visibility.Visible;
                }
                this.optionEditor.Visibility = Visibility.Visible;
            }
        }
        
        /// <summary>
        /// Ends a drag: removes the floating element, hides the snap markers and shows again the
        /// cursors that MouseMove hides.
        /// </summary>
        private void resetDragDrop()
        {
            if ((this.ddElement != null))
            {
                this.ddElement.remove();
            }
            this.display.markers.hideMarkers();
            this.display.showCursors();
        }
        
        private void OptionViewPage_MouseLeave(object sender, MouseEventArgs e)
        {
            this.resetDragDrop();
            warningPopup.IsOpen = false;
        }
        
        /// <summary>
        /// A drop counts only if a drag is in progress, the strategy is unlocked, and the mouse is
        /// over the chart and not over the toolbox. Whatever happens, the drag state is reset at
        /// the end.
        /// </summary>
        private void OptionViewPage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.warningPopup.IsOpen = false;
            if (this.ddElement.Exists && !this.strategyItems.IsLocked && this.display.testOntop() && !this.dragAndDrop.testOntop())
            {
                if (((this.ddElement.type == SecurityType.Call) || (this.ddElement.type == SecurityType.Put)))
                {
                    // Narrows the chain by strike, then type, then expiry; only a single exact
                    // match is added.
                    List<OptionQuote> options = this.quotes.options.selectOptionByStrike(this.ddElement.strike).selectOptionsByType(this.ddElement.type).selectOptionByDate(this.ddElement.expirationDate.Key);
                    if ((options.Count == 1))
                    {
                        StrategyItem tmpsi = new StrategyItem(options[0], this.ddElement.amount);
                        this.strategyItems.Add(tmpsi);
                    }
                }
                else
                {
                    // The strategy keeps at most one stock entry from a drop: an existing stock
                    // item gets the current quote and a new amount, and the amount is the dropped
                    // count times the lot size, so 2 lots of 100 give 200 shares.
                    if (this.ddElement.type == SecurityType.Stock)
                    {
                        List<StrategyItem> stocks = this.strategyItems.getStockItems();
                        if (stocks.Count > 0)
                        {
                            stocks[0].quote = this.quotes.stock;
                            stocks[0].amount = this.ddElement.amount * ((int)(this.quotes.lot));
                        }
                        else
                        {
                            StrategyItem tmpsi = new StrategyItem(this.quotes.stock, this.ddElement.amount * ((int)(this.quotes.lot)));
                            this.strategyItems.Add(tmpsi);
                        }
                    }
                }
            }
            this.resetDragDrop();
        }
        
        /// <summary>
        /// While dragging over the chart the element follows the mouse and its strike snaps to the
        /// X of the marker closest to the mouse; leaving the chart cancels the drag.
        /// </summary>
        private void OptionViewPage_MouseMove(object sender, MouseEventArgs e)
        {
            if (((this.ddElement != null) && this.ddElement.Exists) && !this.strategyItems.IsLocked)
            {
                this.display.hideCursors();
                if (this.display.testOntop())
                {
                    this.ddElement.moveTo(e.GetPosition(this));
                    Point highItem = this.display.highLightMarkerClosestToMouse();
                    this.ddElement.strike = highItem.X;
                }
                else
                {
                    this.resetDragDrop();
                }
            }
        }
        
        /// <summary>
        /// Ignored until quotes are loaded. An error from the toolbox is shown in the warning popup
        /// instead of starting a drag.
        /// </summary>
        private void dragAndDrop_StartDragEvent(object sender, StartDragEventArgs e)
        {
            if ((this.quotes == null))
            {
                return;
            }
            if ((e.error != null))
            {
                this.warningText.Text = e.error;
                this.warningPopup.IsOpen = true;
            }
            else
            {
                this.ddElement.setDragDropElement(e.type, e.amount, e.expirationDate, new SecurityShapeItem(e.type), Mouse.GetPosition(this));
                // Options show markers at every strike available for that type and expiry; a stock
                // drag shows none.
                if ((e.type == SecurityType.Call) || (e.type == SecurityType.Put))
                {
                    List<double> optionsStrikes = this.quotes.options.selectOptionsByType(e.type).selectOptionByDate(e.expirationDate.Key).getOptionsStrikes();
                    this.updateMarkers(optionsStrikes);
                    this.display.markers.showMarkers();
                }
            }
        }
        
        /// <summary>
        /// Moves the current group when the display reports a new mouse location for moving items.
        /// </summary>
        private void display_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "mouseLocaionForItemsMove") && (this.movableGroup != null))
            {
                this.movableGroup.moveGroup(this.display.mouseLocaionForItemsMove);
            }
        }
        
        /// <summary>
        /// Keeps the shape-to-item link from the shape side: new shapes get a change handler, and a
        /// removed shape removes its strategy item if the dictionary still maps it. A Reset carries
        /// no OldItems, so it is rejected by throwing.
        /// </summary>
        private void OnDisplayItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if ((e.Action == NotifyCollectionChangedAction.Reset))
            {
                throw new Exception();
            }
            if ((e.NewItems != null))
            {
                foreach (DisplayItem item in e.NewItems)
                {
                    item.PropertyChanged += new PropertyChangedEventHandler(this.OnDisplayItemChanged);
                }
            }
            if ((e.OldItems != null))
            {
                foreach (DisplayItem item in e.OldItems)
                {
                    item.PropertyChanged -= new PropertyChangedEventHandler(this.OnDisplayItemChanged);
                    StrategyItem si = null;
                    if (this.displayItemDictionary.TryGetBySecond(item, out si))
                    {
                        this.strategyItems.Remove(si);
                    }
                }
            }
        }
        
        /// <summary>
        /// Mirrors strategy changes onto the chart: each added item gets the collection's
        /// multiplier and a shape, and each removed item loses its shape. The nearest expiry is
        /// recomputed from the remaining quotes; with no options left the previous value is kept.
        /// </summary>
        private void OnStrategyItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            StrategyItemsCollection si = sender as StrategyItemsCollection;
            if ((e.NewItems != null))
            {
                foreach (StrategyItem item in e.NewItems)
                {
                    item.PropertyChanged += new PropertyChangedEventHandler(this.OnStrategyItemChanged);
                    item.multiplier = si.multiplier;
                    this.addDisplayItem(item);
                }
            }
            if ((e.OldItems != null))
            {
                foreach (StrategyItem item in e.OldItems)
                {
                    item.PropertyChanged -= new PropertyChangedEventHandler(this.OnStrategyItemChanged);
                    this.removeDisplayItem(item);
                }
            }
            List<KeyValuePair<System.DateTime, int>> closestExpieryDates = si.getQuotes().getOptionsDates();
            if ((closestExpieryDates.Count > 0))
            {
                this.closestOptionExpirationDays = closestExpieryDates[0].Value;
            }
            this.updateAllDisplayBoundedShapes();
        }
        
        /// <summary>
        /// Marshals to the UI thread before touching shapes. Selection is copied to the shape, a
        /// new quote changes the shape's type and may change the nearest expiry, and a change of
        /// quote or amount redraws the curves.
        /// </summary>
        private void OnStrategyItemChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(()=>
                        {
                            StrategyItem si = ((StrategyItem)(sender));
                            DisplayItem di = null;
                            this.displayItemDictionary.TryGetByFirst(si, out di);
                            if ((e.PropertyName == "IsSelected"))
                            {
                                di.IsSelected = si.IsSelected;
                            }
                            if ((e.PropertyName == "quote"))
                            {
                                SecurityShapeItem shape = di as SecurityShapeItem;
                                if ((shape != null) && (si != null))
                                {
                                    shape.setType(si.quote.type);
                                }
                                List<KeyValuePair<System.DateTime, int>> closestExpieryDates = this.strategyItems.getQuotes().getOptionsDates();
                                if ((closestExpieryDates.Count > 0))
                                {
                                    this.closestOptionExpirationDays = closestExpieryDates[0].Value;
                                }
                                this.updateAllDisplayBoundedShapes();
                            }
                            if ((e.PropertyName == "amount"))
                            {
                                this.updateAllDisplayBoundedShapes();
                            }

                            if ((e.PropertyName == "IsOwned"))
                            {
                                this.updateOwnership(si, di);
                            }
                        }));
        }
        
        /// <summary>
        /// Owned items cannot be edited on the chart.
        /// </summary>
        private void updateOwnership(StrategyItem si, DisplayItem di)
        {
            di.isEditable = !si.IsOwned;
        }
        
        /// <summary>
        /// Copies the shape's selection back to its strategy item. When a shape becomes the last
        /// clicked, the selected option items and the last-clicked ones form the group that can be
        /// moved together, and markers show its allowed strikes.
        /// </summary>
        private void OnDisplayItemChanged(object sender, PropertyChangedEventArgs e)
        {
            DisplayItem item = ((DisplayItem)(sender));
            if ((e.PropertyName == "IsSelected"))
            {
                StrategyItem si = null;
                this.displayItemDictionary.TryGetBySecond(item, out si);
                si.IsSelected = item.IsSelected;
            }
            if ((e.PropertyName == "isLastClicked") && item.isLastClicked && this.quotes != null)
            {
                List<StrategyItem> selectedStrategyItems = this.strategyItems.getOnlySelectedOptionStrategyItems();

                ObservableCollection<DisplayItem> displayItems = this.displayItems.getLastClicked();
                List<StrategyItem> lastClickedStrategyItems = this.getStrategyItemsByDisplayItems(displayItems).getOnlySelectedOptionStrategyItems();
                if (!this.strategyItems.IsLocked)
                {
                    this.movableGroup = new MovableGroup(this.quotes.options, selectedStrategyItems, lastClickedStrategyItems);
                    this.updateMarkers(this.movableGroup.allowedStrikes);
                }
                else
                {
                    this.movableGroup = null;
                    this.display.markersPoints = null;
                }
            }
        }
        
        /// <summary>
        /// Runs through the dispatcher so any thread can call it. Returns early while no strategy
        /// is set; otherwise refreshes group markers, then both curves, then shape positions.
        /// </summary>
        public void updateAllDisplayBoundedShapes()
        {
            this.Dispatcher.Invoke(new Action(
                delegate (){
                    if (this.strategyItems == null)
                    {
                        return;
                    }
                    if (this.movableGroup != null)
                    {
                        this.updateMarkers(this.movableGroup.allowedStrikes);
                    }
                    this.updateCurvePoints();
                    this.updateDisplayItemLocations();
            }));
        }
        
        /// <summary>
        /// Draws two curves over the visible price span: the final one at the nearest-expiry days
        /// and the other at the days slider value, both with the slider's volatility.
        /// </summary>
        private void updateCurvePoints()
        {
            this.display.finalPointCollection = StrategyMath.calcBlackScholesLine(strategyItems, logicRect.Left, logicRect.Right, closestOptionExpirationDays, volatilityPrecent);
            this.display.blackScholesPointCollection = StrategyMath.calcBlackScholesLine(strategyItems, logicRect.Left, logicRect.Right, daysValue, volatilityPrecent);
        }
        
        private void updateDisplayItemLocations()
        {
            if ((this.strategyItems != null))
            {
                foreach (StrategyItem si in this.strategyItems)
                {
                    this.updateDisplayItemLocations(si);
                }
            }
        }
        
        /// <summary>
        /// Options sit at their strike and the stock at its last price, each at the height of the
        /// nearest-expiry curve. Items of any other type, or with no shape, are left as they are.
        /// </summary>
        private void updateDisplayItemLocations(StrategyItem si)
        {
            DisplayItem di;
            if (displayItemDictionary.TryGetByFirst(si,out di))
            {
                if (si.IsOption)
                {
                    double y = StrategyMath.calcBlackScholesPoint(strategyItems, displayItemsDaysToExpiration, volatilityPrecent, si.optionQuote.strike);
                    di.position = new Point(si.optionQuote.strike, y);
                }
                else if(si.type == SecurityType.Stock)
                {
                    double y = StrategyMath.calcBlackScholesPoint(strategyItems, displayItemsDaysToExpiration, volatilityPrecent, si.quote.last);
                    di.position = new Point(si.quote.last, y);
                }
            }
        }
        
        /// <summary>
        /// The same x value gives two cursor points, one per curve, matching the two lines drawn by
        /// updateCurvePoints.
        /// </summary>
        private void updateCursorLocations()
        {
            this.display.finalCursorLoction = new Point(xCursorPosition, StrategyMath.calcBlackScholesPoint(strategyItems, closestOptionExpirationDays, volatilityPrecent, xCursorPosition));
            this.display.bsCursorLoction = new Point(xCursorPosition, StrategyMath.calcBlackScholesPoint(strategyItems, daysValue, volatilityPrecent, xCursorPosition));
        }
        
        /// <summary>
        /// Ownership is applied before the shape is shown, and the dictionary entry is added first
        /// so the shape is mapped as soon as it joins displayItems.
        /// </summary>
        private void addDisplayItem(StrategyItem si)
        {
            DisplayItem di = new SecurityShapeItem(si.securityType);
            this.updateOwnership(si, di);
            this.displayItemDictionary.Add(si, di);
            this.displayItems.Add(di);
            this.updateDisplayItemLocations(si);
        }
        
        /// <summary>
        /// The dictionary entry is removed before the shape leaves displayItems, so
        /// OnDisplayItemsCollectionChanged finds no mapping and does not try to remove the strategy
        /// item a second time.
        /// </summary>
        private void removeDisplayItem(StrategyItem si)
        {
            DisplayItem di = null;
            this.displayItemDictionary.TryGetByFirst(si, out di);
            this.displayItemDictionary.RemoveByFirst(si);
            this.displayItems.Remove(di);
        }
        
        /// <summary>
        /// Shapes with no mapped strategy item are skipped, so the result can be shorter than the
        /// input.
        /// </summary>
        private List<StrategyItem> getStrategyItemsByDisplayItems(ICollection<DisplayItem> displayItems)
        {
            List<StrategyItem> sis = new List<StrategyItem>();
            StrategyItem tmp;
            foreach (DisplayItem di in displayItems)
            {
                if (this.displayItemDictionary.TryGetBySecond(di, out tmp))
                {
                    sis.Add(tmp);
                }
            }
            return sis;
        }

        /// <summary>
        /// Builds a view centred on zero profit with a height of lot times strike span times the
        /// pixel aspect ratio times the multiplier. Strikes 80 to 120, lot 100 and a 400 by 800
        /// display with multiplier 1 give a ratio of 0.5, a height of 2000, and a rect from 80
        /// spanning 40 wide with top at -1000.
        /// </summary>
        private void zoom(double startStrike, double endStrike, double lotSize)
        {
            double ratio = (this.display.physicalRect.Height / this.display.physicalRect.Width) * strategyItems.multiplier;
            double minX = startStrike;
            double xRange = endStrike - startStrike;
            double yRange = -(lotSize * (endStrike - startStrike) * ratio)/2;
            double maxY = lotSize * (endStrike - startStrike) * ratio;
            this.display.logicRect = new Rect(minX, yRange, xRange, maxY);
        }
        
        /// <summary>
        /// Fits the view to the strategy: the profit span of the option items on the nearest-expiry
        /// curve and the strike span of the quotes, each widened by 1.5, then one is enlarged so
        /// the ratio matches the display. Strikes 100 and 110 with profits -500 and 500, lot 100
        /// and ratio 0.5 give a height of 1500 and a width of 30, so the rect runs from 90 wide 30
        /// with top at -750.
        /// </summary>
        public void zoom(StrategyItemsCollection items)
        {
            double yZoomPrecent = 1.5;
            List<double> strikes = items.getQuotes().getOptionsStrikes();
            double yMax = double.MinValue;
            double yMin = double.MaxValue;
            foreach (StrategyItem si in items)
            {
                if (si.IsOption)
                {
                    double y = StrategyMath.calcBlackScholesPoint(items, displayItemsDaysToExpiration, volatilityPrecent, si.optionQuote.strike);
                    if ((y < yMin))
                    {
                        yMin = y;
                    }
                    if ((y > yMax))
                    {
                        yMax = y;
                    }
                }
            }
            double strikeZero = 0;
            // With no option items, yMax - yMin overflows to negative infinity. The infinity test
            // below then sizes the height from the x range.
            if (yMax == yMin | yMin == double.MaxValue | yMax == double.MinValue) {
                foreach (StrategyItem si in items) {
                    if (si.IsOption) {
                        strikeZero = si.optionQuote.strike;
                    }
                    else {
                        strikeZero = si.quote.last;
                    }
                }
            }
            // An empty strategy falls back to the stock's last price.
            if ((this.quotes != null && strikeZero == 0))
            {
                strikeZero = this.quotes.stock.last;
            }
            double startStrike = 0;
            double endStrike = 0;
            if (strikes.Count > 0) {
                startStrike = strikes[0];
                endStrike = strikes[(strikes.Count - 1)];
            }
            // No strikes or a single strike gives a zero span, so the span becomes 67 to 133
            // percent of the reference price: 100 gives 67 to 133.
            if (startStrike == endStrike) {
                startStrike = (strikeZero * 0.67);
                endStrike = (strikeZero * 1.33);
            }

            double yRange = (yMax - yMin) * yZoomPrecent;
            double xRange = (endStrike - startStrike) * yZoomPrecent;
            // With no option point the view centres on zero profit.
            double xCenter = (yMin == double.MaxValue) ? 0 : ((yMax - yMin) / 2) + yMin;
            // The names are used crosswise: yCenter holds the middle strike for the rect's left
            // edge, and xCenter holds the middle profit for its top.
            double yCenter = ((endStrike - startStrike) / 2) + startStrike;
            double ratio = (this.display.physicalRect.Height / this.display.physicalRect.Width) * this.strategyItems.multiplier;
            if ((yRange == 0 || double.IsInfinity(yRange)))
            {
                yRange = (xRange * items.optionLots);
            }
            // Whichever span is too small for the display's ratio is enlarged, so the fit never
            // crops the other one.
            if ((yRange < (xRange * (items.optionLots * ratio))))
            {
                yRange = (xRange * (items.optionLots * ratio));
            }
            else
            {
                xRange = (yRange / (items.optionLots * ratio));
            }
            // Leaves the view unchanged if the sizes still cannot be computed, for example with a
            // zero lot size or an empty display.
            if ((double.IsNaN(yRange) || double.IsNaN(xRange) || double.IsInfinity(yRange) || double.IsInfinity(xRange)))
            {
                return;
            }
            this.display.logicRect = new Rect((yCenter - (xRange / 2)), (xCenter - (yRange / 2)), xRange, yRange);
        }
        
        #region INotify
        private PropertyChangedEventHandler propertyChanged;
        
        /// <summary>
        /// Adds and removes handlers without a lock: the new combined delegate is stored only if
        /// the field still holds the delegate it was built from, otherwise the loop reads again and
        /// retries.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler targetHandler;
                do
                {
                    oldHandler = this.propertyChanged;
                    targetHandler = ((PropertyChangedEventHandler)(Delegate.Combine(oldHandler, value)));
                }
                while ((System.Object)(Interlocked.CompareExchange(ref this.propertyChanged, targetHandler, oldHandler)) != (System.Object)(oldHandler));

            }
            remove
            {
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler targetHandler;
                do
                {
                    oldHandler = this.propertyChanged;
                    targetHandler = ((PropertyChangedEventHandler)(Delegate.Remove(oldHandler, value)));
                }
                while ((System.Object)(Interlocked.CompareExchange(ref this.propertyChanged, targetHandler, oldHandler)) != (System.Object)(oldHandler));
            }
        }

        
        /// <summary>
        /// Reads the field once for the null test and once for the call.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if ((this.propertyChanged != null))
            {
                this.propertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
        /// <summary>
        /// Enter sends a new chain request for the typed ticker after cancelling any pending
        /// requests. The box is disabled until the timer fires; the Interval of 3000 set before
        /// enabling replaces the constructor value, so this happens after 3 seconds. The timer
        /// turns itself off in its handler, and the box is re-enabled through BeginInvoke because
        /// Elapsed runs off the UI thread.
        /// </summary>
        private void TextBox_Ticker_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (e.Key == Key.Return && this.server != null)
            {
                this.TickerTextBox.IsEnabled = false;
                var timer = new System.Timers.Timer(100000);
                timer.Elapsed += (s, ee) =>
                    {
                        timer.Enabled = false;
                        this.Dispatcher.BeginInvoke(new Action(()=>{this.TickerTextBox.IsEnabled = true;}));
                    };
                timer.Interval = 3000;
                timer.Enabled = true;
                this.server.cancelAllrequests();
                GoogleAnalytics.trackNewTicker(tb.Text, this.server.name);
                this.server.requestOptionChain(tb.Text);
            }
            

        }
    }
}
