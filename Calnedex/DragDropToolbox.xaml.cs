/*
 * A WPF toolbox for building option strategies. Each new quotes value rebuilds a grid of
 * expiration-date buttons, and the clicked button becomes the current date. Pressing a buy/sell
 * call, put or stock tile raises StartDragEvent carrying the security type, direction and that
 * date. The control follows the strategy items' IsLocked change to enable or disable its inputs,
 * and while locked, drag and date-move attempts raise a message event instead. The move-dates box
 * previews a shift of grouped positions on hover, commits it on selection and restores the
 * committed date when the popup is left.
 */
namespace Calnedex {
    using ControlsExtensions;
    using NetQuotes;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Having a lot of event breaks this metric")]
    public partial class DragDropToolbox : UserControl, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Registered under the name "MergedQuotes" while the CLR wrapper is quotes; every value
        /// change goes through the callback and rebuilds the date grid.
        /// </summary>
        public static readonly DependencyProperty MergedQuotesProperty =
            DependencyProperty.Register("MergedQuotes",
                typeof(MergedQuotes), typeof(DragDropToolbox),
                new UIPropertyMetadata(new PropertyChangedCallback(MergedQuotesPropertyChanged)));

        /// <summary>
        /// Senders of other types are ignored, and a null new value still rebuilds the grid, then
        /// with placeholder buttons only.
        /// </summary>
        private static void MergedQuotesPropertyChanged(object sender, DependencyPropertyChangedEventArgs e) {
            DragDropToolbox d = sender as DragDropToolbox;
            if (d == null)
                return;

            d.updateDateButtons((MergedQuotes)e.NewValue);
        }

        public MergedQuotes quotes {
            get { return (MergedQuotes)GetValue(MergedQuotesProperty); }
            set { SetValue(MergedQuotesProperty, value); }
        }

        public event EventHandler<StartDragEventArgs> StartDragEvent;

        public event EventHandler<EventArgs> NewStrategyEvent;

        public static readonly DependencyProperty strategyItemsProperty =
            DependencyProperty.Register("strategyItems",
                typeof(StrategyItemsCollection), typeof(DragDropToolbox), new PropertyMetadata(strategyItemsChanged));

        /// <summary>
        /// Moves the PropertyChanged subscription from the old collection to the new one, so only
        /// the current collection's lock changes reach updateLock; the lock state is applied at
        /// once on assignment, and a null new value only unsubscribes the old one.
        /// </summary>
        private static void strategyItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            DragDropToolbox _this = d as DragDropToolbox;
            StrategyItemsCollection newStrategyItems = e.NewValue as StrategyItemsCollection;
            if (newStrategyItems != null) {
                newStrategyItems.PropertyChanged += _this.strategyItems_PropertyChanged;
                _this.updateLock();
            }

            StrategyItemsCollection oldStrategyItems = e.OldValue as StrategyItemsCollection;
            if (oldStrategyItems != null) {
                oldStrategyItems.PropertyChanged -= _this.strategyItems_PropertyChanged;
            }
        }

        public StrategyItemsCollection strategyItems {
            get { return (StrategyItemsCollection)GetValue(strategyItemsProperty); }
            set { SetValue(strategyItemsProperty, value); }
        }

        /// <summary>
        /// The key is the selected expiration date and the value is the number shown on its button;
        /// in this control it is set by selectButtonDate.
        /// </summary>
        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register("Date",
                typeof(KeyValuePair<DateTime, int>), typeof(DragDropToolbox));

        public KeyValuePair<DateTime, int> date {
            get { return (KeyValuePair<DateTime, int>)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        /// <summary>
        /// The constructor sets the slider maximum to 200 and starts it at 100, the value
        /// ResetVolatility restores.
        /// </summary>
        public double VolatilityPrecent {
            get {
                return VolatilitySlider.Slider.Value;
            }

            set {
                VolatilitySlider.Slider.Value = value;
            }
        }

        /// <summary>
        /// The reset button returns this slider to 0.
        /// </summary>
        public double DaysValue {
            get {
                return DaysSlider.Slider.Value;
            }

            set {
                DaysSlider.Slider.Value = value;
            }
        }

        private bool isLocked_;

        public bool isLocked {
            get {
                return isLocked_;
            }

            set {
                isLocked_ = value;
            }
        }

        /// <summary>
        /// Rebuilt on every updateDateButtons call; selectButtonDate walks it so exactly one button
        /// is highlighted.
        /// </summary>
        private Border[] dateButtons;

        private Strategies strategies;

        /// <summary>
        /// Holds the date groups computed when the move-dates popup opens; its originalDate is the
        /// committed date that hover previews return to.
        /// </summary>
        public MovableGroup timeGroups;

        /// <summary>
        /// Last hovered date, so repeated hover events on the same item do not move the groups
        /// again; DateTime.MinValue means the next hover always moves.
        /// </summary>
        private DateTime prvDateTime = DateTime.MinValue;

        public DragDropToolbox() {
            this.InitializeComponent();

            timeGroups = new MovableGroup();
            // Editing and staying open on edit, together with the hover and popup-leave handlers,
            // let dates be previewed before one is chosen.
            moveDatesBox.IsEditable = moveDatesBox.StaysOpenOnEdit = true;
            moveDatesBox.PopupLeave += moveDatesBox_PopupLeave;
            moveDatesBox.ItemHover += moveDatesBox_ItemHover;

            this.Loaded += DragDropToolbox_Loaded;
            VolatilitySlider.Suffix = "%";
            VolatilitySlider.Slider.Maximum = 200;
            VolatilitySlider.Slider.Value = 100;
            ResetVolatility.Click += ResetVolatility_Click;
            ResetDaysToExpiration.Click += ResetDaysToExpiration_Click;

            strategies = new Strategies();

            StrategiesBox.ItemsSource = strategies;
            // The initial selection is set before the handler below is attached, so it does not
            // clear any counters.
            StrategiesBox.SelectedIndex = 0;
            StrategiesBox.SelectionChanged += (s, e) => {
                strategies.clearStrategyCounter();
                strategyItems.clearAutoStrategy();
            };
        }

        private void strategyItems_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "IsLocked") {
                updateLock();
            }
        }

        /// <summary>
        /// Needs strategyItems to be set; it is only reached after a non-null collection is
        /// assigned or from that collection's own change event.
        /// </summary>
        private void updateLock() {
            moveDatesBox.IsEnabled = !strategyItems.IsLocked;
            newStrategyButton.IsEnabled = !strategyItems.IsLocked;
            StrategiesBox.IsEnabled = !strategyItems.IsLocked;
            draggableWindow.IsEnabled = !strategyItems.IsLocked;
        }

        private void DragDropToolbox_Loaded(object sender, RoutedEventArgs e) {
            // This builds the grid from the quotes already bound; without them it holds
            // placeholder buttons only, and real dates appear when MergedQuotes changes.
            this.updateDateButtons(this.quotes);
        }

        /// <summary>
        /// Nothing happens without quotes; otherwise the chosen strategy type, the selected date
        /// key and the current items go to getNextValidStrategy, and listeners are then told with
        /// null event args.
        /// </summary>
        private void SelectStrategy_Click(object sender, RoutedEventArgs e) {
            if (quotes == null)
                return;

            strategies.getNextValidStrategy(quotes, (StrategyType)StrategiesBox.SelectedItem, 
                date.Key, strategyItems);

            if (NewStrategyEvent != null)
                NewStrategyEvent(this, null);
        }

        private void ResetVolatility_Click(object sender, RoutedEventArgs e) {
            VolatilitySlider.Slider.Value = 100;
        }

        private void ResetDaysToExpiration_Click(object sender, RoutedEventArgs e) {
            DaysSlider.Slider.Value = 0;
        }

        /// <summary>
        /// Undoes any hover preview by moving the groups back to originalDate; after a committed
        /// selection originalDate already holds the new date, so leaving keeps it.
        /// </summary>
        private void moveDatesBox_PopupLeave(object sender, EventArgs e) {
            timeGroups.moveGroupTime(timeGroups.originalDate);
            prvDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// Groups are recomputed on every open from the options and the to-open items, so earlier
        /// moves are reflected.
        /// </summary>
        private void moveDatesDropDownOpened(object sender, EventArgs e) {
            if (quotes == null)
                return;

            if (strategyItems.IsLocked) {
                if (StartDragEvent != null)
                    StartDragEvent(this, new StartDragEventArgs("Strategy Is Locked"));
                return;
            }

            timeGroups.calcDateGroups(
                quotes.options,
                strategyItems.getOnlyToOpenOptionStrategyItems());

            // Clearing ItemsSource first makes the box reload even when allowedDates is the same
            // collection instance; defaultIndex becomes -1 if originalDate is not listed.
            moveDatesBox.ItemsSource = null;
            moveDatesBox.ItemsSource = timeGroups.allowedDates;
            moveDatesBox.defaultIndex = moveDatesBox.Items.IndexOf(timeGroups.originalDate);
            prvDateTime = DateTime.MinValue;
        }

        private void moveDatesBox_GotFocus(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Only a single added DateTime commits a move, and updating originalDate makes later
        /// popup-leave restores keep this date.
        /// </summary>
        private void moveDatesBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count == 1 && e.AddedItems[0] is DateTime) {
                DateTime newDate = (DateTime)e.AddedItems[0];
                timeGroups.moveGroupTime(newDate);
                timeGroups.originalDate = newDate;
            }
        }

        private void moveDatesBox_ItemHover(object sender, EventArgs e) {
            ComboBoxItemEx item = sender as ComboBoxItemEx;
            if (item == null)
                return;
            // Item content is expected to be a DateTime; the groups move only when the hovered
            // date differs from the last one.
            DateTime newDate = (DateTime)item.Content;
            if (item != null && prvDateTime != newDate) {
                timeGroups.moveGroupTime(newDate);
                prvDateTime = newDate;
            }
        }

        public void itemHover(object sender, MouseEventArgs e) {
        }

        /// <summary>
        /// true while the mouse is over the toolbox
        /// </summary>
        public bool testOntop() {
            // The position is relative to this control and the bounds are inclusive, so with
            // ActualWidth 200 a point at X = 200 still counts as over it.
            Point p = Mouse.GetPosition(this);
            return p.X >= 0 && p.Y >= 0 && p.X <= ActualWidth && p.Y <= ActualHeight;
        }

        /// <summary>
        /// The dragged tile is identified only by its Border name, so renaming tiles in XAML
        /// changes what is dragged.
        /// </summary>
        private void startDragging(object sender, MouseButtonEventArgs e) {
            if (strategyItems.IsLocked) {
                if (StartDragEvent != null)
                    StartDragEvent(this, new StartDragEventArgs("Strategy Is Locked"));
                return;
            }

            Border border = sender as Border;
            if (border == null)
                return;

            // Lower-casing makes the substring checks below case-insensitive.
            string name = border.Name.ToLower();

            // Call is the default; "put" is tested before "stock", so a name with neither gives
            // Call, e.g. "sellPut" gives Put with -1 and "buyStock" gives Stock with 1.
            SecurityType type = SecurityType.Call;

            if (name.IndexOf("put") != -1) {
                type = SecurityType.Put;
            } else if (name.IndexOf("stock") != -1) { 
                type = SecurityType.Stock;
            }

            // Any name without "buy" counts as a sell (-1).
            int buySell = (name.IndexOf("buy")  != -1) ? 1 : -1;

            if (StartDragEvent != null) {
                StartDragEvent(this, new StartDragEventArgs(type, buySell, this.date));
            }
        }

        /// <summary>
        /// Without quotes the date list stays empty and all buttons become placeholders.
        /// </summary>
        private void updateDateButtons(MergedQuotes quotes) {
            List<KeyValuePair<DateTime, int>> dates = new List<KeyValuePair<DateTime, int>>();
            if (quotes != null)
                dates = quotes.options.getOptionsDates();

            datesGrid.Children.Clear();
            datesGrid.RowDefinitions.Clear();
            datesGrid.ColumnDefinitions.Clear();

            // At least nine buttons are always built so the grid keeps its shape; placeholders
            // show "-" and have a null Tag.
            int buttons = Math.Max(dates.Count, 9);

            for (int i=0; i < 3; i++) {
                ColumnDefinition col = new ColumnDefinition();
                datesGrid.ColumnDefinitions.Add(col);
            }

            // (buttons + 2) / 3 rounds the row count up, e.g. 10 dates give 10 buttons in 4 rows,
            // the last row holding one button in column 0.
            for (int i = 0; i < (buttons + 2) / 3; i++) {
                RowDefinition row = new RowDefinition();
                datesGrid.RowDefinitions.Add(row);
            }

            dateButtons = new Border[buttons];

            for (int i = 0; i < buttons; i++) {
                Border bord = new Border();
                bord.MouseLeftButtonDown += b_MouseLeftButtonDown;
                Grid.SetRow(bord, i / 3);
                Grid.SetColumn(bord, i % 3);

                Label label = new Label();
                bord.Child = label;

                if (i < dates.Count) {
                    label.Content = dates[i].Value;
                    bord.Tag = dates[i];
                } else {
                    label.Content = "-";
                    bord.Tag = null;
                }

                // The top row is drawn without a top border.
                if (i / 3 == 0) {
                    bord.BorderThickness = new Thickness(1, 0, 1, 1);
                }
                dateButtons[i] = bord;
                datesGrid.Children.Add(bord);
            }

            // buttons is at least 9, so dateButtons[0] exists; when it is a placeholder it is
            // highlighted but date keeps its previous value.
            if (dateButtons.Length >= 0) {
                this.selectButtonDate(dateButtons[0]);
            }
        }

        /// <summary>
        /// Clicks on placeholder buttons, whose Tag is null, are ignored.
        /// </summary>
        private void b_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            Border b = sender as Border;
            if (b.Tag != null) {
                this.selectButtonDate(b);
            }
        }

        private void dehighlightDate(Border b) {
            Label l = b.Child as Label;
            // These brushes are looked up in the control's own Resources by key, and the cast
            // requires SolidColorBrush entries.
            b.Background = (SolidColorBrush)Resources["DateBackground"];
            l.Foreground = (SolidColorBrush)Resources["deHighLightDate"];
        }

        private void highlightDate(Border b) {
            Label l = b.Child as Label;
            b.Background = (SolidColorBrush)Resources["DateSelectedBackground"];
            l.Foreground = (SolidColorBrush)Resources["highLightDate"];
        }

        /// <summary>
        /// Highlights the given button and resets all others; date changes only when the button
        /// carries a date tag.
        /// </summary>
        private void selectButtonDate(Border b) {
            foreach (Border bord in dateButtons) {
                if (bord == b) {
                    highlightDate(bord);
                } else {
                    dehighlightDate(bord);
                }
            }
            if (b.Tag != null) {
                date = (KeyValuePair<DateTime, int>)b.Tag;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when there are subscribers.
        /// </summary>
        private void OnPropertyChanged(string property) {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
    }
}
