using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;
using ReturnGraph.DisplayComponents;
using System;
using System.Collections.ObjectModel;
using ReturnGraph.Helpers;
using GeneralHelpers;
using System.Collections.Specialized;
using System.Linq;

namespace ReturnGraph
{
    /// <summary>
    /// Interaction logic for Display.xaml
    /// </summary>
    public partial class Display : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Notifies when items on the canvas are right clicked.
        /// </summary>
        public event EventHandler<RightMouseClickArgs> RightMouseClickEvent;

        /// <summary>
        /// Notifies when the position on the canvas is changed.
        /// </summary>
        public event EventHandler<DisplayMouseMoveArgs> DisplayMouseMoveEvent;                 

        /// <summary>
        /// The logic rectangle (the region of the financial functuin or signal that is displayed at the time)
        /// </summary>
        public static readonly DependencyProperty LogicRectProperty;

        /// <summary>
        /// The physical rectangle (the borders of the canvas)
        /// </summary>
        public static readonly DependencyProperty PhysicalRectProperty;

        /// <summary>
        /// Items to be displayed on the canvas 
        /// </summary>
        public static readonly DependencyProperty DisplayItemsProperty;        

        /// <summary>
        /// The markers shown on the display
        /// </summary>
        public Markers markers;

        private double stockPrice_;
        private double mouseLocaionForItemsMove_;
        private List<Point> markerPoints_;
        private PointCollection finalPointCollection_;
        private PointCollection blackScholesPointCollection_;
        private Point finalCursorLoction_;
        private Point bsCursorLoction_;
        private XAxis xaxis;
        private YAxis yaxis;
        private ViewGrid xgrid;
        private ViewGrid ygrid;
        private Pointer bsCursor;
        private Pointer finalCursor;
        private Polyline finalLine;
        private Polyline blackShcolesLine;
        private Rectangle selectionRectangle;

        /// <summary>
        /// The financial logic rectangle 
        /// </summary>
        public Rect logicRect
        {
            get { return (Rect)GetValue(LogicRectProperty); }
            set { SetValue(LogicRectProperty, value); }
        }

        /// <summary>
        /// The physical borders of the canvas
        /// </summary>
        public Rect physicalRect
        {
            get { return (Rect)GetValue(PhysicalRectProperty); }
            set { SetValue(PhysicalRectProperty, value);  }
        }

        /// <summary>
        /// Items to be displayed on the canvas
        /// </summary>
        public ObservableCollection<DisplayItem> displayItems
        {
            get { return (ObservableCollection<DisplayItem>)GetValue(DisplayItemsProperty); }
            set { SetValue(DisplayItemsProperty, value); }
        }

        /// <summary>
        /// The graphic of the financial function or signal
        /// </summary>        
        public PointCollection finalPointCollection
        {
            get { return finalPointCollection_; }
            set
            {
                finalPointCollection_ = value;
                // Points are converted with the current scales; null clears the line, and later
                // zooms or resizes convert again from the stored values.
                finalLine.Points = convertPointCollectionToScreen(finalPointCollection_);
            }
        }

        /// <summary>
        /// Comparison graphic of the financial function or signal
        /// </summary>        
        public PointCollection blackScholesPointCollection
        {
            get { return blackScholesPointCollection_; }
            set 
            {
                blackScholesPointCollection_ = value;
                blackShcolesLine.Points = convertPointCollectionToScreen(blackScholesPointCollection_);
            }
        }

        /// <summary>
        /// The final cursor
        /// </summary>        
        public Point finalCursorLoction
        {
            get { return finalCursorLoction_; }
            // Both cursors are redrawn because each one's label placement depends on the other
            // cursor's value.
            set { finalCursorLoction_ = value; updateCursors(); }
        }

        /// <summary>
        /// The Black-Scholes cursor
        /// </summary>        
        public Point bsCursorLoction
        {
            get { return bsCursorLoction_; }
            set { bsCursorLoction_ = value; updateCursors(); }            
        }

        /// <summary>
        /// The stock price receibed fron the market data view model
        /// </summary>
        public double stockPrice
        {
            get { return stockPrice_; }
            set
            {
                stockPrice_ = value;
                // Only the in-the-money rectangle depends on the stock price, so nothing else is
                // redrawn.
                updateIntheMoneyRectangle();
            }
        }                      

        /// <summary>
        /// The moust location on the display. Used by items to update their location accordingly
        /// </summary>        
        public double mouseLocaionForItemsMove
        {
            get { return mouseLocaionForItemsMove_; }
            private set
            {
                mouseLocaionForItemsMove_ = value;
                OnPropertyChanged("mouseLocaionForItemsMove");
            }
        }

        /// <summary>
        /// Markers on the marker line (the red line under the canvas)
        /// </summary>
        public List<Point> markersPoints
        {
            get { return markerPoints_; }
            set
            {
                markerPoints_ = value;
                // Raising the event feeds the Markers binding set up in the constructor.
                OnPropertyChanged("markersPoints");
                updateAllShapesOnScreen();
            }
        }
        /// <summary>
        /// The state of the display's canvas
        /// </summary>
        ViewerState displayState = new ViewerState();

        /// <summary>
        /// Static constructor for the dependency properties
        /// </summary>
        static Display()
        {
            // Create the dependency property for display's logic rectangle
            LogicRectProperty = DependencyProperty.Register("LogicRect", typeof(Rect), typeof(Display),
            new UIPropertyMetadata(new PropertyChangedCallback(OnLogicRectBehaviour)));

            // Create the dependency property for display's rectangle borders
            PhysicalRectProperty = DependencyProperty.Register("PhysicalRect", typeof(Rect), typeof(Display),
            new UIPropertyMetadata(new PropertyChangedCallback(OnPhysicalRectBehaviour)));

            // Create the dependency property for the items used by the display
            DisplayItemsProperty = DependencyProperty.Register("DisplayItems", typeof(ObservableCollection<DisplayItem>), typeof(Display),
            new UIPropertyMetadata(new PropertyChangedCallback(OnDisplayItemsBehaviour)));
        }

        /// <summary>
        /// Logic rectangle behaviour  - called when the logic rectangle is changed
        /// </summary>
        private static void OnLogicRectBehaviour(object sender, DependencyPropertyChangedEventArgs e)
        {
            Display display = sender as Display;
            Rect rect = (Rect)e.NewValue;

            if (rect.X < 0)
            {
                // Dont go below Oy
                rect.X = 0;
                // Writing the clamped rectangle back re-enters this callback with X at 0, and that
                // second pass updates the axes, so the axes and shapes are never set from a
                // rectangle with a negative left edge.
                display.SetValue(LogicRectProperty, rect);
            }
            else
            {
                // Set for axis
                display.yaxis.scale.valueMax = rect.Top;
                display.yaxis.scale.valueMin = rect.Bottom;
                display.xaxis.scale.valueMax = rect.Right;
                display.xaxis.scale.valueMin = rect.Left;
                display.xaxis.update();
                display.yaxis.update();

                display.updateAllShapesOnScreen();
            }
        }

        /// <summary>
        /// Physical rectangle behaviour  - called when the physical rectangle is changed
        /// </summary>
        private static void OnPhysicalRectBehaviour(object sender, DependencyPropertyChangedEventArgs e)
        {
            Display display = sender as Display;
            // Skips changes raised before the constructor has created the axes.
            if (display != null && display.xaxis != null)
            {
                Rect rect = (Rect)e.NewValue;

                // maxX and minY are taken before the pixel range and update() below change the
                // scales, so they use the slope in effect before the resize and the new logic
                // rectangle keeps the old ratio of pixels to values. For example, valueMin 10,
                // slope 2 and a new right edge of 400 give maxX = 10 + 400 / 2 = 210.
                double maxX = display.xaxis.scale.valueMin + rect.Right * 1 / display.xaxis.scale.slope;
                double minY = -rect.Bottom * 1 / display.yaxis.scale.slope;

                display.yaxis.scale.pixelMax = rect.Bottom;
                display.yaxis.scale.pixelMin = rect.Top;

                display.xaxis.scale.pixelMax = rect.Right;
                display.xaxis.scale.pixelMin = rect.Left;

                display.xaxis.update();
                display.yaxis.update();

                display.ygrid.update(rect);
                display.xgrid.update(rect);

                display.updateAllShapesOnScreen();

                // A zero slope makes the divisions above infinite; in that case the logic
                // rectangle is left unchanged.
                if (!double.IsInfinity(maxX) && !double.IsInfinity(minY))
                {
                    display.logicRect = new Rect(display.logicRect.X,
                                                 display.logicRect.Y,
                                                 maxX - display.logicRect.X,
                                                 minY);
                }

                // The cursor bindings use the path "physicalRect", the wrapper name, not the
                // registered name "PhysicalRect", so they see changes only through this
                // PropertyChanged event; without it the cursors keep a stale rectangle.
                display.OnPropertyChanged("physicalRect");
            }
        }

        /// <summary>
        /// display items behaviour  - called when the display items collection is changed
        /// </summary>
        private static void OnDisplayItemsBehaviour(object sender, DependencyPropertyChangedEventArgs e)
        {
            Display display = (Display)sender;

            //first remove all watch of the old collection
            if (e.OldValue is ObservableCollection<DisplayItem> oldCollection)
            {
                // Unsubscribing first keeps a replaced collection from still adding items to this
                // canvas.
                oldCollection.CollectionChanged -= display.OnDisplayItemsChanged;
            }

            //untile it has been removed, add the watch for the new collection
            if (e.NewValue is ObservableCollection<DisplayItem> newCollection)
            {
                newCollection.CollectionChanged += display.OnDisplayItemsChanged;
            }
        }

        /// <summary>
        /// Display constructor
        /// </summary>
        public Display()
        {
            // Load xmal
            InitializeComponent();

            //update the dpi
            Crisp.updateDpiFactor();

            //Focus on the display 
            this.Focusable = true;
            
            // Get the resources
            SolidColorBrush axisBrush = (SolidColorBrush)Resources["axisBrush"];
            SolidColorBrush gridBrush = (SolidColorBrush)Resources["gridBrush"];
            SolidColorBrush finalBrush = (SolidColorBrush)Resources["finalBrush"];
            SolidColorBrush blackShcolesBrush = (SolidColorBrush)Resources["blackShcolesBrush"];
            SolidColorBrush rectangleSelectionBrush = (SolidColorBrush)Resources["rectangleSelectionBrush"];
            SolidColorBrush markerBrush = (SolidColorBrush)Resources["markerBrush"];

            //create manualy the display border to make a crisp border
            viewBorder.BorderThickness = new Thickness(Crisp.dpiFactor);

            // Create the markers
            markers = new Markers();
            markers.createMarkers(markerBrush, new PropertyChangedEventHandler(OnDisplayItemChanged));
            markers.SetBinding(Markers.markersPointsProperty, new Binding("markersPoints") { Source = this });
            // Assigning null pushes a value through the binding made just above; the refresh it
            // triggers returns at once because displayItems is still null, which matters because
            // the axes do not exist yet at this point.
            markersPoints = null;

            // Create the axis
            xaxis = new XAxis(axisBrush);
            // The -dpiFactor offset equals the border thickness set above.
            Canvas.SetLeft(xaxis, -Crisp.dpiFactor);
            // The x axis follows the wrapper's height so it stays at the bottom edge after
            // resizing.
            BindHelpers.bindProperty(xaxis, Canvas.TopProperty, viewWrapper, "ActualHeight");
            BindHelpers.bindProperty(xaxis, XAxis.WidthProperty, viewBorder, "ActualWidth");

            yaxis = new YAxis(axisBrush);
            Canvas.SetTop(yaxis, -Crisp.dpiFactor);
            BindHelpers.bindProperty(yaxis, YAxis.HeightProperty, viewBorder, "ActualHeight");

            xgrid = new ViewGrid(yaxis, gridBrush);
            Canvas.SetTop(xgrid, -Crisp.dpiFactor);
            BindHelpers.bindProperty(xgrid, ViewGrid.TicksProperty, yaxis, "ticks");           

            ygrid = new ViewGrid(xaxis, gridBrush);
            Canvas.SetLeft(ygrid, -Crisp.dpiFactor);
            BindHelpers.bindProperty(ygrid, ViewGrid.TicksProperty, xaxis, "ticks");

            // Make sure grids are pixel aligned
            Crisp.setElementCrisp(ygrid);
            Crisp.setElementCrisp(xgrid);
            Crisp.setElementCrisp(yaxis);
            Crisp.setElementCrisp(xaxis);

            // Create the final line
            finalLine = new Polyline();
            finalLine.Stroke = finalBrush;
            finalLine.StrokeThickness = 2;

            // Create the Black-Scholes line
            blackShcolesLine = new Polyline();
            blackShcolesLine.Stroke = blackShcolesBrush;
            blackShcolesLine.StrokeThickness = 2;

            selectionRectangle = new Rectangle();
            selectionRectangle.Fill = rectangleSelectionBrush;
            selectionRectangle.Width = 0;
            selectionRectangle.Height = 0;

            // Add all elements to the canvas
            viewWrapper.Children.Add(xaxis);
            viewWrapper.Children.Add(yaxis);
            viewCanvas.Children.Add(xgrid);
            viewCanvas.Children.Add(ygrid);            
            viewCanvas.Children.Add(finalLine);
            viewCanvas.Children.Add(blackShcolesLine);
            viewCanvas.Children.Add(markers);
            viewCanvas.Children.Add(selectionRectangle);

            // Create the fiinal and the Black-Scholes cursors
            finalCursor = new Pointer(finalBrush, viewCanvas);
            bsCursor = new Pointer(blackShcolesBrush, viewCanvas);
            finalCursor.SetBinding(Pointer.PhysicalRectProperty, new Binding("physicalRect") { Source = this });
            bsCursor.SetBinding(Pointer.PhysicalRectProperty, new Binding("physicalRect") { Source = this });
                                  
            // Handle user interactions            
            viewBorder.SizeChanged += new SizeChangedEventHandler(viewBorder_SizeChanged);
            MouseDown += new MouseButtonEventHandler(Display_MouseDown);
            MouseUp += new MouseButtonEventHandler(Display_MouseUp);
            MouseMove += new MouseEventHandler(Display_MouseMove);
            MouseWheel += new MouseWheelEventHandler(Display_MouseWheel);

            //even if it is handeled we want to handle the key ourselfs
            this.AddHandler(KeyDownEvent, new KeyEventHandler(HandleHandledKeyDown), true);
        }

        /// <summary>
        /// showes the cursors on display.
        /// </summary>
        public void showCursors()
        {
            finalCursor.Visibility = Visibility.Visible;
            bsCursor.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// true while the mouse is level with the display (within its height), which includes the
        /// toolbox beside it in the same row
        /// </summary>
        public bool testOntop()
        {
            Point p = Mouse.GetPosition(this);
            return p.Y >= 0 && p.Y <= ActualHeight;
        }

        /// <summary>
        /// hide the cursors from the display
        /// </summary>
        public void hideCursors()
        {
            finalCursor.Visibility = Visibility.Collapsed;
            bsCursor.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Notifies the display when a new display item was added, removed or modified, to display it and watch it plot it
        /// </summary>
        private void OnDisplayItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {                
                default:

                    // A reset (a cleared collection) carries no old items, so every display item on
                    // the canvas is taken off.
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        foreach (DisplayItem item in viewCanvas.Children.OfType<DisplayItem>().ToList())
                        {
                            item.PropertyChanged -= new PropertyChangedEventHandler(OnDisplayItemChanged);
                            viewCanvas.Children.Remove(item);
                        }
                    }

                    // check the new data sent
                    if (e.NewItems != null)
                    {
                        foreach (DisplayItem item in e.NewItems)
                        {
                            item.PropertyChanged += new PropertyChangedEventHandler(OnDisplayItemChanged);
                            // put the new item on the canvas
                            viewCanvas.Children.Add(item);
                            updateDisplayItemPosition(item);
                        }
                    }

                    // check the old item removed
                    if (e.OldItems != null)
                    {
                        foreach (DisplayItem item in e.OldItems)
                        {
                            // A new delegate to the same method and target compares equal, so this
                            // removes the handler added above.
                            item.PropertyChanged -= new PropertyChangedEventHandler(OnDisplayItemChanged);
                            viewCanvas.Children.Remove(item);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Called when a display item was changed
        /// </summary>        
        private void OnDisplayItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "position")
            {
                updateAllShapesOnScreen();
            }
        }

        /// <summary>
        /// Handele key down - that were already handeled
        /// </summary>
        private void HandleHandledKeyDown(object sender, KeyEventArgs e)
        {
            //for zoom
            double ratio = 1 - GlobalConsts.zoomStep;

            // With a positive zoomStep, ratio is below 1: PageDown multiplies the visible width
            // and height by ratio (zoom in), PageUp by 1 / ratio (zoom out). With zoomStep 0.1
            // these factors are 0.9 and about 1.11.
            switch (e.Key)
            {
                case Key.Prior:                                        
                    zoomLogicCanvas(1 / ratio);
                    break;

                case Key.Next:
                    zoomLogicCanvas(ratio);
                    break;

                case Key.Delete:
                    displayItems.removeSelectedItems();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Responed to mouse wheel changes
        /// </summary>
        private void Display_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //for zoom
            double ratio = 1 - GlobalConsts.zoomStep;

            // Wheel forward (positive delta) zooms out, backward zooms in.
            if (e.Delta > 0)
            {
                zoomLogicCanvas(1 / ratio);
            }
            else
            {
                zoomLogicCanvas(ratio);
            }
        }

        /// <summary>
        /// Respones to mouse down on the display or on one of the dispaly items
        /// </summary>
        private void Display_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //focus on the (over) display
            this.Focus();

            //save mouse position for the display            
            Point screenMouseLocation = Mouse.GetPosition(viewCanvas);
            // The press position and the logic rectangle at that moment are kept so panning is
            // measured from the start of the drag, not accumulated move by move.
            displayState.saveLocation(screenMouseLocation, logicRect);

            //figure out which items are clicked, if any
            ObservableCollection<DisplayItem> itemsToBeMoved = displayItems.getItemsAtLocation(screenMouseLocation);

            // If not clicked 
            if (itemsToBeMoved.Count == 0)
            {
                // Only the left Ctrl key starts a group selection or extends the selection.
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    //group selection
                    Canvas.SetLeft(selectionRectangle, screenMouseLocation.X);
                    Canvas.SetTop(selectionRectangle, screenMouseLocation.Y);

                    displayState.state = ViewerState.State.ItemsGroupSelection;
                }
                else
                {                    
                    displayItems.deHighLight();//remove selection from previous items

                    // Clicked outside of any item
                    displayState.state = ViewerState.State.CanvasMove;
                }
            }
            else
            {
                // A right press on items only raises the event; the selection and the state are
                // left unchanged.
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    // Send right mouse click event
                    if (RightMouseClickEvent != null)
                    {
                        RightMouseClickEvent(this, new RightMouseClickArgs(itemsToBeMoved));
                    }
                }
                else
                {                    
                    // Clicked inside item 
                    markers.showSlowMarkers();

                    // Ctrl adds the clicked items unless all of them are already selected; in that
                    // case, as when any clicked item is selected, the existing selection is kept
                    // for the move that follows.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) && !DisplayItemExtenstion.AreAllSelected(itemsToBeMoved))
                    {
                        displayItems.addToSelection(itemsToBeMoved);
                    }
                    else if (DisplayItemExtenstion.IsAnyAlreadySelected(itemsToBeMoved))
                    {
                        displayItems.addToSelection(itemsToBeMoved.getSelected());
                    }
                    else
                    {
                        displayItems.selectAndClearRest(itemsToBeMoved);//select only one item                        
                    }

                    // Clicked inside item (move)
                    displayState.state = ViewerState.State.ItemsMove;
                }
            }
        }

        /// <summary>
        /// Responds to mouse release events
        /// </summary>
        void Display_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Retore state
            displayState.state = ViewerState.State.None;

            // Hide the selection rectangle
            selectionRectangle.Width = 0;
            selectionRectangle.Height = 0;

            // Hides the markers shown when an item was pressed; this runs on every release.
            markers.hideMarkers();
        }

        /// <summary>
        /// Responds to mouse move events
        /// </summary>
        void Display_MouseMove(object sender, MouseEventArgs e)
        {
            Point screenPoint = Mouse.GetPosition(viewBorder);
            // Outside the border's area the cursors are hidden; the mouse-move event below is
            // still raised with the converted position.
            if (screenPoint.X < 0 || screenPoint.Y < 0 || 
                screenPoint.X > viewBorder.ActualWidth || screenPoint.Y > viewBorder.ActualHeight)
            {
                hideCursors();
            }
            else
            {
                showCursors();
            }

            //raise display mouse move event
            if (DisplayMouseMoveEvent != null)
            {
                DisplayMouseMoveEvent(this, new DisplayMouseMoveArgs(convertScreenToPoint(e.GetPosition(viewCanvas))));
            }

            switch (displayState.state)
            {                
                case ViewerState.State.CanvasMove:                                        
                    // Setting logicRect goes through OnLogicRectBehaviour, so panning stops with
                    // the left edge at 0.
                    logicRect = displayState.getMovedRect(Mouse.GetPosition(viewCanvas),
                                                          xaxis.scale.invSlope,
                                                          yaxis.scale.invSlope);
                    break;

                case ViewerState.State.ItemsMove:
                    //trigger observer 
                    mouseLocaionForItemsMove = convertScreenToPoint(Mouse.GetPosition(viewCanvas)).X;
                    break;

                case ViewerState.State.ItemsGroupSelection:
                    Rect groupRect = displayState.getSelectionRect(Mouse.GetPosition(viewCanvas));                                                        
                    selectionRectangle.Width = groupRect.Width;
                    selectionRectangle.Height = groupRect.Height;
                    Canvas.SetTop(selectionRectangle, groupRect.Y);
                    Canvas.SetLeft(selectionRectangle, groupRect.X);

                    displayItems.addToSelection(displayItems.getInRect(groupRect)); 
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Responses to border size change
        /// </summary>
        void viewBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;            

            // viewBorder always refers to the original size of the display - do not want to substract twice written bug
            physicalRect = new Rect(0, 0, element.ActualWidth - Crisp.dpiFactor, element.ActualHeight - Crisp.dpiFactor);

            // The canvas is clipped to the wrapper so lines and items whose positions fall beyond
            // the view are not drawn outside it.
            RectangleGeometry clip = new RectangleGeometry();
            clip.Rect = new Rect(0, 0, viewWrapper.ActualWidth, viewWrapper.ActualHeight);
            viewCanvas.Clip = clip;            
        }

        /// <summary>
        /// convert point from the mathematical point value (you know, x & y) to display point - (screen values)
        /// </summary>
        private Point convertPointToScreen(Point p)
        {
            return new Point(xaxis.scale.convertValToPixel(p.X), yaxis.scale.convertValToPixel(p.Y));
        }

        /// <summary>
        /// convert point from display (screen values) to the mathematical point value (you know, x & y)
        /// </summary>
        private Point convertScreenToPoint(Point p)
        {
            return new Point(xaxis.scale.convertPixelToVal(p.X), yaxis.scale.convertPixelToVal(p.Y));
        }

        /// <summary>
        /// convert a list of points from the mathematical point values (you know, x & y) to a list of display points - (screen values)
        /// </summary>
        private PointCollection convertPointCollectionToScreen(PointCollection pc)
        {
            if (pc == null)
            {
                return null;
            }
            PointCollection displayPC = new PointCollection();
            for (int i = 0; i < pc.Count; i++)
            {
                displayPC.Add(convertPointToScreen(pc[i]));
            }
            return displayPC;
        }

        /// <summary>
        /// updates the position of all the objects on the display (under their parameters of course)
        /// </summary>
        private void updateAllShapesOnScreen()
        {
            //make sure that the displayItems already exists
            if (displayItems == null)
            {
                // Without a displayItems collection nothing is refreshed: the lines, cursors,
                // in-the-money rectangle and markers keep their old screen positions.
                return;
            }

            foreach (DisplayItem item in displayItems)
            {
                updateDisplayItemPosition(item);
            }

            finalLine.Points = convertPointCollectionToScreen(finalPointCollection);
            blackShcolesLine.Points = convertPointCollectionToScreen(blackScholesPointCollection);
            updateCursors();
            updateIntheMoneyRectangle();

            foreach (DisplayItem marker in markers.items)
            {
                updateDisplayItemPosition(marker);
            }
        }

        /// <summary>
        /// update the postion of the cursors on the display
        /// </summary>
        private void updateCursors()
        {
            finalCursor.location = convertPointToScreen(finalCursorLoction);
            bsCursor.location = convertPointToScreen(bsCursorLoction);

            // The two flags are always opposite; when the values are equal the Black-Scholes
            // cursor gets true. Only the final cursor shows a horizontal label.
            bool isFinalAboveCursor = finalCursorLoction.Y > bsCursorLoction.Y;
            finalCursor.setVerticalText(finalCursorLoction.Y, isFinalAboveCursor);
            bsCursor.setVerticalText(bsCursorLoction.Y, !isFinalAboveCursor);

            finalCursor.setHrizontalText(finalCursorLoction.X, true);
        }

        /// <summary>
        /// update the postion of an item on the display under its new parameters
        /// </summary>
        private void updateDisplayItemPosition(DisplayItem item)
        {
            // Hidden items are not moved; they keep their last position until a refresh runs while
            // they are visible.
            if (item.Visibility == Visibility.Visible)
            {
                // Subtracting half the size centres the item on its position.
                Canvas.SetTop(item, yaxis.scale.convertValToPixel(item.position.Y) - item.Height / 2);
                Canvas.SetLeft(item, xaxis.scale.convertValToPixel(item.position.X) - item.Width / 2);
            }
        }

        /// <summary>
        /// update the size of the in the money rectangle according to the stock price
        /// </summary>
        private void updateIntheMoneyRectangle()
        {
            // calculate the position of the stock price on the display
            double stockPriceLocation = xaxis.scale.convertValToPixel(stockPrice);
            // A Width cannot be negative, so a stock price left of the view gives an empty
            // rectangle; there is no upper limit, and the clip hides any overflow.
            if (stockPriceLocation < 0)
            {
                stockPriceLocation = 0;
            }

            //fix the rectagle to the base of the display - so it would look like we set its location
            Canvas.SetLeft(inTheMoneyRectangle, 0);
            Canvas.SetTop(inTheMoneyRectangle, 0);

            inTheMoneyRectangle.Width = stockPriceLocation;
            // The default physical rectangle has zero height, so Max keeps the height from going
            // to -1.
            inTheMoneyRectangle.Height = Math.Max(physicalRect.Height - 1, 0);
        }

        /// <summary>
        /// Zoom the logic rectangle
        /// </summary>
        private void zoomLogicCanvas(double ratio)
        {
            // Scales about the centre: Left 0, Width 100 and ratio 0.5 give Left 25 and Width 50,
            // the centre staying at 50. Zooming out near zero can give a negative Left, which
            // OnLogicRectBehaviour clamps to 0, shifting the centre.
            logicRect = new Rect (logicRect.Left + logicRect.Width * (1 - ratio) / 2,
                                  logicRect.Top + logicRect.Height * (1 - ratio) / 2,
                                  logicRect.Width * ratio,
                                  logicRect.Height * ratio);
        }

        /// <summary>
        /// highlight the marker closest to the mouse location
        /// </summary>
        /// <returns>the location of the marker closest to the mouse location</returns>
        public Point highLightMarkerClosestToMouse()
        {
            Marker markerClosestToMouse = markers.highLightClosesetMarker(convertScreenToPoint(Mouse.GetPosition(viewCanvas)));
            // (-1, -1) means no marker was found; callers must check for it instead of null.
            return (markerClosestToMouse == null) ? new Point(-1,-1) : markerClosestToMouse.position;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Project the property changed event message.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
