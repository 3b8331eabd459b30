/*
 * Draws a road approach with a row of nine detection bins, and lets the user edit a detection zone
 * and a loop position on those bins. Dependency properties hold the configuration, and nearly
 * every change goes through a static callback to UpdateRoadLayout. That method repaints pavement,
 * markings and arrows, moves the bin strip to the right rows, recolours the BinSource items, sets
 * each bin's cursor, label and enabled state, and then places the loop marker through MoveLoop.
 * Nothing is drawn until the Loaded event sets ControlLoaded. Zone editing is a drag:
 * PreviewMouseDown on a zone end starts it, DragEnter on each bin moves that end and carries the
 * loop along, and Drop ends it, while loop editing is a click on a bin inside the zone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

namespace Livewire316.UserControls
{
    /// <summary>
    /// Interaction logic for RoadView.xaml
    /// </summary>
    public partial class RoadView : UserControl
    {
        /*******************************************************************/
        /* SHARED Enumerations                                             */
        /*******************************************************************/
        #region SHARED Enumerations

        public enum RoadTypes
        {
            /// <summary>
            /// Selects the markings and pavement brushes. The WithCycle values draw the same
            /// markings plus a green strip, and for the Multiple values the rows the bin strip
            /// covers depend on BinMode and Lane.
            /// </summary>
            Single = 0,
            SingleWithCycle = 1,
            Multiple = 2,
            MultipleWithCycle = 3
        }

        /// <summary>
        /// Chooses the arrow drawn in each lane. Both turn values share the ArrowFilter brush, None
        /// leaves the rectangle transparent, and a turn value also makes isFilterLane report that
        /// lane as a filter lane.
        /// </summary>
        public enum ArrowTypes
        {
            TurnLeft = 0,
            Straight = 1,
            TurnRight = 2,
            None = 3
        }

        /// <summary>
        /// Lane1 pairs with ArrowOne and the lower road rows, and Lane2 with ArrowTwo and the upper
        /// rows. The rows only matter for the Multiple road types in SingleLane bin mode.
        /// </summary>
        public enum Lanes
        {
            Lane1 = 0,
            Lane2 = 1
        }

        /// <summary>
        /// On a Multiple road, DualLane makes the bin strip span all five road rows instead of one
        /// lane's two.
        /// </summary>
        public enum DetectionModes
        {
            SingleLane = 0,
            DualLane = 1
        }

        /// <summary>
        /// Records which end of the zone the current drag grabbed. StartAndEnd means both ends sit
        /// on the same bin, and the direction of the first move decides which end it becomes.
        /// Unknown is only the initial value.
        /// </summary>
        private enum ZoneBinType
        {
            Start = 0,
            End = 1,
            StartAndEnd = 2,
            Unknown = 3
        }

        #endregion

        /*******************************************************************/
        /* SHARED Properties                                               */
        /*******************************************************************/
        #region SHARED Properties

        public string BannerText
        {
            get { return (string)GetValue(BannerTextProperty); }
            set { SetValue(BannerTextProperty, value); }
        }

        public static DependencyProperty BannerTextProperty = DependencyProperty.Register("BannerText", typeof(string), typeof(RoadView), new PropertyMetadata("[Insert Title Here]"));

        /// <summary>
        /// The banner row is Auto height, so collapsing the banner gives its space to the five road
        /// rows.
        /// </summary>
        public Visibility BannerVisibility
        {
            get { return (Visibility)GetValue(BannerVisibilityProperty); }
            set { SetValue(BannerVisibilityProperty, value); }
        }

        public static DependencyProperty BannerVisibilityProperty = DependencyProperty.Register("BannerVisibility", typeof(Visibility), typeof(RoadView), new PropertyMetadata(Visibility.Visible));

        public ObservableCollection<CustomTypes.Bin> BinSource
        {
            get { return (ObservableCollection<CustomTypes.Bin>)GetValue(BinSourceProperty); }
            set { SetValue(BinSourceProperty, value); }
        }

        /// <summary>
        /// No default value is given, so this collection is null until it is set. UpdateRoadLayout
        /// writes BinSource[0] to [8], and the XAML binds each progress bar's colour to the same
        /// index, so the collection must hold nine items before the first redraw.
        /// </summary>
        public static DependencyProperty BinSourceProperty = DependencyProperty.Register("BinSource", typeof(ObservableCollection<CustomTypes.Bin>), typeof(RoadView), new UIPropertyMetadata());

        public Visibility QueueIconVisibility
        {
            get { return (Visibility)GetValue(QueueIconVisibilityProperty); }
            set { SetValue(QueueIconVisibilityProperty, value); }
        }

        public static DependencyProperty QueueIconVisibilityProperty = DependencyProperty.Register("QueueIconVisibility", typeof(Visibility), typeof(RoadView), new PropertyMetadata(Visibility.Collapsed));

        public Visibility GraphVisibility
        {
            get { return (Visibility)GetValue(GraphVisibilityProperty); }
            set { SetValue(GraphVisibilityProperty, value); }
        }

        /// <summary>
        /// Shows or hides every bin's progress bar at once; the buttons and their labels are
        /// unaffected.
        /// </summary>
        public static DependencyProperty GraphVisibilityProperty = DependencyProperty.Register("GraphVisibility", typeof(Visibility), typeof(RoadView), new PropertyMetadata(Visibility.Visible));


        public RoadTypes RoadType
        {
            get { return (RoadTypes)GetValue(RoadTypeProperty); }
            set { SetValue(RoadTypeProperty, value); }
        }

        /// <summary>
        /// This property and most of those below redraw the whole layout through
        /// OnRoadConfigurationChanged, but only after the control has loaded.
        /// </summary>
        public static DependencyProperty RoadTypeProperty = DependencyProperty.Register("RoadType", typeof(RoadTypes), typeof(RoadView), new PropertyMetadata(new PropertyChangedCallback(OnRoadConfigurationChanged)));

        public ArrowTypes ArrowOne
        {
            get { return (ArrowTypes)GetValue(ArrowOneProperty); }
            set { SetValue(ArrowOneProperty, value); }
        }

        public static DependencyProperty ArrowOneProperty = DependencyProperty.Register("ArrowOne", typeof(ArrowTypes), typeof(RoadView), new PropertyMetadata(ArrowTypes.TurnRight, new PropertyChangedCallback(OnRoadConfigurationChanged)));

        public ArrowTypes ArrowTwo
        {
            get { return (ArrowTypes)GetValue(ArrowTwoProperty); }
            set { SetValue(ArrowTwoProperty, value); }
        }

        public static DependencyProperty ArrowTwoProperty = DependencyProperty.Register("ArrowTwo", typeof(ArrowTypes), typeof(RoadView), new PropertyMetadata(ArrowTypes.Straight, new PropertyChangedCallback(OnRoadConfigurationChanged)));

        public Lanes Lane
        {
            get { return (Lanes)GetValue(LaneProperty); }
            set { SetValue(LaneProperty, value); }
        }

        /// <summary>
        /// Uses its own callback so that switching to a filter lane can re-enable a disabled loop
        /// before the redraw.
        /// </summary>
        public static DependencyProperty LaneProperty = DependencyProperty.Register("Lane", typeof(Lanes), typeof(RoadView), new PropertyMetadata(new PropertyChangedCallback(OnLaneChanged)));

        public double StoplineDistance
        {
            get { return (double)GetValue(StoplineDistanceProperty); }
            set { SetValue(StoplineDistanceProperty, value); }
        }

        public static DependencyProperty StoplineDistanceProperty = DependencyProperty.Register("StoplineDistance", typeof(double), typeof(RoadView), new PropertyMetadata(1.000));

        public bool RightHandTraffic
        {
            get { return (bool)GetValue(RightHandTrafficProperty); }
            set { SetValue(RightHandTrafficProperty, value); }
        }

        public static DependencyProperty RightHandTrafficProperty = DependencyProperty.Register("RightHandTraffic", typeof(bool), typeof(RoadView), new PropertyMetadata(false, new PropertyChangedCallback(OnRoadConfigurationChanged)));

        public DetectionModes BinMode
        {
            get { return (DetectionModes)GetValue(BinModeProperty); }
            set { SetValue(BinModeProperty, value); }
        }

        public static DependencyProperty BinModeProperty = DependencyProperty.Register("BinMode", typeof(DetectionModes), typeof(RoadView), new PropertyMetadata(DetectionModes.SingleLane, new PropertyChangedCallback(OnRoadConfigurationChanged)));

        public int LoopBin
        {
            get { return (int)GetValue(LoopBinProperty); }
            set { SetValue(LoopBinProperty, value); }
        }

        /// <summary>
        /// Bin number, 2 to 10, that carries the loop marker. 0 means no loop, and MoveLoop hides
        /// the marker for any value of 1 or less.
        /// </summary>
        public static DependencyProperty LoopBinProperty = DependencyProperty.Register("LoopBin", typeof(int), typeof(RoadView), new PropertyMetadata(2, new PropertyChangedCallback(OnRoadConfigurationChanged)));

        public int ZoneStartBin
        {
            get { return (int)GetValue(ZoneStartBinProperty); }
            set { SetValue(ZoneStartBinProperty, value); }
        }

        /// <summary>
        /// First bin of the detection zone, on the same 2 to 10 scale. The drag handlers keep it no
        /// greater than ZoneEndBin.
        /// </summary>
        public static DependencyProperty ZoneStartBinProperty = DependencyProperty.Register("ZoneStartBin", typeof(int), typeof(RoadView), new PropertyMetadata(2, new PropertyChangedCallback(OnRoadConfigurationChanged)));

        public int ZoneEndBin
        {
            get { return (int)GetValue(ZoneEndBinProperty); }
            set { SetValue(ZoneEndBinProperty, value); }
        }

        /// <summary>
        /// Last bin of the zone. With the defaults the zone covers bins 2 to 8, seven of the nine
        /// bins.
        /// </summary>
        public static DependencyProperty ZoneEndBinProperty = DependencyProperty.Register("ZoneEndBin", typeof(int), typeof(RoadView), new PropertyMetadata(8, new PropertyChangedCallback(OnRoadConfigurationChanged)));

        public System.Windows.Media.Color ZoneColour
        {
            get { return (System.Windows.Media.Color)GetValue(ZoneColourProperty); }
            set { SetValue(ZoneColourProperty, value); }
        }

        /// <summary>
        /// Written into every BinSource item inside the zone on each redraw, while items outside
        /// the zone get BinColour.
        /// </summary>
        public static DependencyProperty ZoneColourProperty = DependencyProperty.Register("ZoneColour", typeof(System.Windows.Media.Color), typeof(RoadView), new PropertyMetadata(CustomTypes.Bin.BinColours.DefaultZone, new PropertyChangedCallback(OnRoadConfigurationChanged)));

        public System.Windows.Media.Color BinColour
        {
            get { return (System.Windows.Media.Color)GetValue(BinColourProperty); }
            set { SetValue(BinColourProperty, value); }
        }

        public static DependencyProperty BinColourProperty = DependencyProperty.Register("BinColour", typeof(System.Windows.Media.Color), typeof(RoadView), new PropertyMetadata(CustomTypes.Bin.BinColours.DefaultBin, new PropertyChangedCallback(OnRoadConfigurationChanged)));

        public bool EditZone
        {
            get { return (bool)GetValue(EditZoneProperty); }
            set { SetValue(EditZoneProperty, value); }
        }

        /// <summary>
        /// Turning this on shows the &lt; and &gt; handles on the zone ends and makes those ends
        /// draggable. EditZone and EditLoop are independent, and when both are true the zone rules
        /// in UpdateRoadLayout take precedence.
        /// </summary>
        public static DependencyProperty EditZoneProperty = DependencyProperty.Register("EditZone", typeof(bool), typeof(RoadView), new PropertyMetadata(new PropertyChangedCallback(OnEditZonePropertyChanged)));

        public bool EditLoop
        {
            get { return (bool)GetValue(EditLoopProperty); }
            set { SetValue(EditLoopProperty, value); }
        }

        /// <summary>
        /// Turning this on resumes the spinning loop animation and enables the zone's bins so they
        /// can be clicked.
        /// </summary>
        public static DependencyProperty EditLoopProperty = DependencyProperty.Register("EditLoop", typeof(bool), typeof(RoadView), new PropertyMetadata(new PropertyChangedCallback(OnEditLoopPropertyChanged)));

        public Visibility InfoBalloonVisibility
        {
            get { return (Visibility)GetValue(InfoBalloonVisibilityProperty); }
            set { SetValue(InfoBalloonVisibilityProperty, value); }
        }

        public static DependencyProperty InfoBalloonVisibilityProperty = DependencyProperty.Register("InfoBalloonVisibility", typeof(Visibility), typeof(RoadView), new PropertyMetadata(Visibility.Collapsed));

        public string InfoBalloonText
        {
            get { return (string)GetValue(InfoBalloonTextProperty); }
            set { SetValue(InfoBalloonTextProperty, value); }
        }

        public static DependencyProperty InfoBalloonTextProperty = DependencyProperty.Register("InfoBalloonText", typeof(string), typeof(RoadView), new PropertyMetadata(""));

        #endregion

        /// <summary>
        /// Maps bin numbers to buttons: Bins[n - 2] is buttonBinN, so index 0 is bin 2 and index 8
        /// is bin 10. BinSource is indexed the same way.
        /// </summary>
        Button[] Bins = new Button[9];

        #region Private Declarations
        /// <summary>
        /// True from a mouse press in zone edit mode until the drag ends. While it is set,
        /// UpdateRoadLayout keeps every bin enabled so the drag can enter any of them.
        /// </summary>
        private bool Dragging = false;
        /// <summary>
        /// Gates UpdateRoadLayout. Property callbacks that fire during XAML initialisation or
        /// before Loaded draw nothing, and Loaded does the first full draw.
        /// </summary>
        private bool ControlLoaded = false;
        /// <summary>
        /// Set on mouse press and read by DragEnter to decide whether the entered bin moves the
        /// start, the end, or whichever one the first move chooses.
        /// </summary>
        private ZoneBinType AdjustingBinType = ZoneBinType.Unknown;
        #endregion

        public RoadView()
        {
            InitializeComponent();
            // The XAML button names start at 2 to match the bin numbers used by the zone and loop
            // properties, so the array is filled in that order.
            Bins[0] = buttonBin2;
            Bins[1] = buttonBin3;
            Bins[2] = buttonBin4;
            Bins[3] = buttonBin5;
            Bins[4] = buttonBin6;
            Bins[5] = buttonBin7;
            Bins[6] = buttonBin8;
            Bins[7] = buttonBin9;
            Bins[8] = buttonBin10;
            // The storyboard is begun and paused at once so that the later Resume and Pause calls
            // act on a live clock. A Storyboard that was never begun ignores Resume.
            Storyboard storyboard = (Storyboard)this.FindResource("StoryboardLoopSpin");
            storyboard.Begin();
            storyboard.Pause();
        }

        /*******************************************************************/
        /* Event Handlers                                                  */
        /*******************************************************************/
        #region Event Handlers

        private void roadViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag must be set first, or UpdateRoadLayout returns without drawing.
            ControlLoaded = true;
            UpdateRoadLayout();
        }

        private static void OnEditZonePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callbacks are static, so the instance is taken from the sender before redrawing.
            RoadView view = (RoadView)d;
            view.UpdateRoadLayout();
        }

        private static void OnEditLoopPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RoadView view = (RoadView)d;

            // This is the same resource the constructor began. Only its pause state is toggled
            // here, so the marker keeps its angle while paused and continues from there.
            Storyboard storyboard = (Storyboard)view.FindResource("StoryboardLoopSpin");
            if (view.EditLoop)
                storyboard.Resume();
            else
                storyboard.Pause();

            view.UpdateRoadLayout();
        }

        /// <summary>
        /// Set Road controls to display the current junction configuration.
        /// </summary>
        private static void OnRoadConfigurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RoadView view = (RoadView)d;
            view.UpdateRoadLayout();
        }

        /// <summary>
        /// Set Road controls to display the current junction configuration.
        /// </summary>
        private static void OnLaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
             RoadView view = (RoadView)d;

            // Example: with ArrowOne set to TurnRight and LoopBin at 0, switching Lane to Lane1
            // sets LoopBin to ZoneStartBin, say 2. That assignment fires its own redraw before the
            // one below.
            if ((view.isFilterLane(view.Lane)) && (view.LoopBin == 0))
                view.LoopBin = view.ZoneStartBin;

             view.UpdateRoadLayout();
        }

        /// <summary>
        /// Draw the road layout using explicit commands.
        /// </summary>
        private void UpdateRoadLayout()
        {
            if (ControlLoaded)
            {
                // FindResource throws if a key is missing from the control's resources, so these
                // keys must match the XAML.
                DrawingBrush arrowStraight = this.FindResource("ArrowStraight") as DrawingBrush;
                DrawingBrush arrowFilter = this.FindResource("ArrowFilter") as DrawingBrush;
                DrawingBrush pavementSingle = this.FindResource("PavementSingle") as DrawingBrush;
                DrawingBrush pavementMultiple = this.FindResource("PavementMultiple") as DrawingBrush;
                DrawingBrush markingsSingle = this.FindResource("MarkingsSingle") as DrawingBrush;
                DrawingBrush markingsSingleCycle = this.FindResource("MarkingsSingleCycle") as DrawingBrush;
                DrawingBrush markingsMultiple = this.FindResource("MarkingsMultiple") as DrawingBrush;
                DrawingBrush markingsMultipleCycle = this.FindResource("MarkingsMultipleCycle") as DrawingBrush;

                #region Set BG Brush and Bin Sizings

                // Row 0 holds the banner and rows 1 to 5 the road. Single roads put arrow 1 and
                // the bins over the middle rows 2 to 4, where the single pavement band is drawn.
                // Multiple roads give each lane two outer rows, and rectangleArrow2 keeps rows 1
                // and 2 from the XAML.
                switch (RoadType)
                {
                    case RoadTypes.Single:
                        this.rectangleMarkings.Fill = markingsSingle;

                        this.rectangleBackground.Fill = pavementSingle;

                        Grid.SetRow(this.rectangleArrow1, 2);
                        Grid.SetRowSpan(this.rectangleArrow1, 3);

                        this.gridBins.SetValue(Grid.RowProperty, 2);
                        this.gridBins.SetValue(Grid.RowSpanProperty, 3);

                        break;
                    case RoadTypes.SingleWithCycle:
                        this.rectangleMarkings.Fill = markingsSingleCycle;

                        this.rectangleBackground.Fill = pavementSingle;

                        Grid.SetRow(this.rectangleArrow1, 2);
                        Grid.SetRowSpan(this.rectangleArrow1, 3);

                        this.gridBins.SetValue(Grid.RowProperty, 2);
                        this.gridBins.SetValue(Grid.RowSpanProperty, 3);

                        break;
                    case RoadTypes.Multiple:
                        this.rectangleMarkings.Fill = markingsMultiple;

                        this.rectangleBackground.Fill = pavementMultiple;

                        Grid.SetRow(this.rectangleArrow1, 4);
                        Grid.SetRowSpan(this.rectangleArrow1, 2);

                        // In SingleLane mode the bins cover only the selected lane: Lane1 uses
                        // rows 4 and 5 under rectangleArrow1, and Lane2 uses rows 1 and 2 under
                        // rectangleArrow2. DualLane stretches them over all five rows.
                        if (BinMode == DetectionModes.SingleLane)
                        {
                            if (Lane == Lanes.Lane1)
                            {
                                this.gridBins.SetValue(Grid.RowProperty, 4);
                                this.gridBins.SetValue(Grid.RowSpanProperty, 2);
                            }
                            else
                            {
                                this.gridBins.SetValue(Grid.RowProperty, 1);
                                this.gridBins.SetValue(Grid.RowSpanProperty, 2);
                            }
                        }
                        else
                        {
                            this.gridBins.SetValue(Grid.RowProperty, 1);
                            this.gridBins.SetValue(Grid.RowSpanProperty, 5);
                        }

                        break;
                    // Same row placement as Multiple; only the markings brush differs, adding the
                    // cycle strip.
                    case RoadTypes.MultipleWithCycle:
                        this.rectangleMarkings.Fill = markingsMultipleCycle;

                        this.rectangleBackground.Fill = pavementMultiple;

                        Grid.SetRow(this.rectangleArrow1, 4);
                        Grid.SetRowSpan(this.rectangleArrow1, 2);

                        if (BinMode == DetectionModes.SingleLane)
                        {
                            if (Lane == Lanes.Lane1)
                            {
                                this.gridBins.SetValue(Grid.RowProperty, 4);
                                this.gridBins.SetValue(Grid.RowSpanProperty, 2);
                            }
                            else
                            {
                                this.gridBins.SetValue(Grid.RowProperty, 1);
                                this.gridBins.SetValue(Grid.RowSpanProperty, 2);
                            }
                        }
                        else
                        {
                            this.gridBins.SetValue(Grid.RowProperty, 1);
                            this.gridBins.SetValue(Grid.RowSpanProperty, 5);
                        }

                        break;
                }

                #endregion

                #region Draw Arrows

                // Both turn values use the ArrowFilter brush. A value outside these cases leaves
                // the previous fill in place.
                switch (ArrowOne)
                {
                    case ArrowTypes.Straight:
                        this.rectangleArrow1.Fill = arrowStraight;
                        break;
                    case ArrowTypes.TurnLeft:
                        this.rectangleArrow1.Fill = arrowFilter;
                        break;
                    case ArrowTypes.TurnRight:
                        this.rectangleArrow1.Fill = arrowFilter;
                        break;
                    case ArrowTypes.None:
                        this.rectangleArrow1.Fill = Brushes.Transparent;
                        break;
                        
                }

                switch (ArrowTwo)
                {
                    case ArrowTypes.Straight:
                        this.rectangleArrow2.Fill = arrowStraight;
                        break;
                    case ArrowTypes.TurnLeft:
                        this.rectangleArrow2.Fill = arrowFilter;
                        break;
                    case ArrowTypes.TurnRight:
                        this.rectangleArrow2.Fill = arrowFilter;
                        break;
                    case ArrowTypes.None:
                        this.rectangleArrow2.Fill = Brushes.Transparent;
                        break;

                }

                #endregion

                #region Configure Zones and Loops

                // Walks bin numbers 2 to 10, where each bin's button is Bins[i - 2] and its item
                // is BinSource[i - 2]. Example with a zone of 3 to 6, EditZone on and no drag: bin
                // 3 shows < and bin 6 shows >, both enabled. Bins 4 and 5 get the zone colour but
                // are disabled, and bins 2 and 7 to 10 get BinColour and are disabled.
                for (int i = 2; i <= 10; i++)
                {
                    if ((i >= ZoneStartBin) && (i <= ZoneEndBin))
                    {
                        // When start and end are the same bin this branch wins, so only < is
                        // shown, yet PreviewMouseDown still treats that bin as both ends.
                        if ((i == ZoneStartBin) && (EditZone))
                        {
                            Bins[i - 2].Cursor = Cursors.ScrollWE;
                            // Children[1] depends on the XAML order inside each button: the
                            // progress bar is child 0 and the label is child 1.
                            TextBlock textblock = (((Grid)Bins[i - 2].Content).Children[1] as TextBlock);
                            textblock.Text = "<";
                            textblock.Visibility = Visibility.Visible;
                            Bins[i - 2].IsEnabled = true;
                        }
                        else if ((i == ZoneEndBin) && (EditZone))
                        {
                            Bins[i - 2].Cursor = Cursors.ScrollWE;
                            TextBlock textblock = (((Grid)Bins[i - 2].Content).Children[1] as TextBlock);
                            textblock.Text = ">";
                            textblock.Visibility = Visibility.Visible;
                            Bins[i - 2].IsEnabled = true;
                        }
                        else
                        {
                            Bins[i - 2].Cursor = Cursors.Arrow;
                            TextBlock textblock = (((Grid)Bins[i - 2].Content).Children[1] as TextBlock);
                            textblock.Visibility = Visibility.Hidden;

                            // Interior bins are enabled during a zone drag so the drag can pass
                            // over them, and in loop mode so a click can place the loop. Otherwise
                            // they stay inert.
                            if (EditZone)
                            {
                                if (Dragging)
                                    Bins[i - 2].IsEnabled = true;
                                else
                                    Bins[i - 2].IsEnabled = false;
                            }
                            else if (EditLoop)
                            {
                                Bins[i - 2].IsEnabled = true;
                            }
                            else
                                Bins[i - 2].IsEnabled = false;
                        }
                        // The XAML binds each progress bar's foreground to this item's BinColour.
                        BinSource[i - 2].BinColour = ZoneColour;
                    }
                    else
                    {
                        BinSource[i - 2].BinColour = BinColour;
                        Bins[i - 2].Cursor = Cursors.Arrow;
                        // Bins outside the zone are enabled only mid-drag, so a zone end can be
                        // dragged out over them. In loop mode they stay disabled, which keeps loop
                        // clicks inside the zone.
                        if (Dragging)
                            Bins[i - 2].IsEnabled = true;
                        else
                            Bins[i - 2].IsEnabled = false;

                        TextBlock textblock = (((Grid)Bins[i - 2].Content).Children[1] as TextBlock);
                        textblock.Visibility = Visibility.Hidden;
                    }
                }

                // MoveLoop checks LoopBin against the same zone bounds used above.
                MoveLoop(LoopBin);

                #endregion
            }
        }

        #endregion

        /// <summary>
        /// A lane counts as a filter lane when its arrow is a turn. Lane1 reads ArrowOne and Lane2
        /// reads ArrowTwo, and Straight or None gives false.
        /// </summary>
        private bool isFilterLane(Lanes SpecifiedLane)
        {
            bool result = false;

            if (SpecifiedLane == Lanes.Lane1)
            {
                if ((ArrowOne == ArrowTypes.TurnLeft) || (ArrowOne == ArrowTypes.TurnRight))
                {
                    result = true;
                }
            }

            if (SpecifiedLane == Lanes.Lane2)
            {
                if ((ArrowTwo == ArrowTypes.TurnLeft) || (ArrowTwo == ArrowTypes.TurnRight))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Acts only in loop mode. The bin number comes from the button's name, so buttonBin7 gives
        /// 7, and the XAML names must keep the buttonBinN form.
        /// </summary>
        private void buttonBin_Click(object sender, RoutedEventArgs e)
        {
            Button myButton = (sender as Button);

            int newBinNo = 0;
            if (int.TryParse(myButton.Name.Replace("buttonBin", ""), out newBinNo))
                if (EditLoop)
                {
                    // Clicking a different bin moves the loop there only if that bin lies inside
                    // the zone. Clicking the loop's current bin turns the loop off by setting it
                    // to 0.
                    if (newBinNo != LoopBin)
                    {
                        if ((newBinNo >= ZoneStartBin) && (newBinNo <= ZoneEndBin))
                            SetValue(LoopBinProperty, newBinNo);
                    }
                    else
                    {
                        // On a filter lane, removing the loop needs a Yes in the dialog. No,
                        // Cancel or closing the dialog keeps the loop.
                        if (!isFilterLane(Lane))
                            SetValue(LoopBinProperty, 0);
                        else
                        {
                            MessageBoxResult response = MessageBox.Show("The loop function usual remains enabled on filter lanes to extend the green time.\r\r" +
                                                          "Are you sure you would like to disable this feature?", "316 Livewire - Information Box", MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
                            if (response == MessageBoxResult.Yes)
                            {
                                SetValue(LoopBinProperty, 0);
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Converts a bin number to the grid column of its button. Buttons sit in the odd columns
        /// 1, 3 and so on up to 17, between narrow spacer columns, so the column is 2 * bin - 3.
        /// Example: bin 2 gives offset 1 and position 1, and bin 10 gives offset 9 and position 17.
        /// </summary>
        private void MoveLoop(int BinNumber)
        {
            int offset = (BinNumber - 1);

            int position = (BinNumber + offset) - 2;

            // Values of 1 or less, including the 0 used for no loop, hide the marker. A value
            // outside the zone shows the marker but leaves it in its previous column.
            if (BinNumber > 1)
            {
                this.rectangleLoop.Visibility = Visibility.Visible;

                if ((BinNumber >= ZoneStartBin) && (BinNumber <= ZoneEndBin))
                {
                    Grid.SetColumn(this.rectangleLoop, position);
                }
            }
            else
            {
                this.rectangleLoop.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// This is a tunnelling preview event, so it runs before the button's own click handling.
        /// In zone mode it marks a drag as started, enables every bin as a drop target, and records
        /// which zone end was pressed.
        /// </summary>
        private void buttonBin_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (EditZone)
            {
                Button myButton = (sender as Button);

                Dragging = true;

                for (int i = 0; i < Bins.Length; i++)
                    Bins[i].IsEnabled = true;

                int newBinNo = 0;
                if (int.TryParse(myButton.Name.Replace("buttonBin", ""), out newBinNo))
                {
                    // Example: with a zone of 4 to 4, pressing bin 4 gives StartAndEnd, and with a
                    // zone of 4 to 7, pressing bin 7 gives End. Pressing an interior or outside
                    // bin starts no drag.
                    if ((newBinNo == ZoneStartBin) || (newBinNo == ZoneEndBin))
                    {
                        if (newBinNo == ZoneStartBin)
                        {
                            if (newBinNo == ZoneEndBin)
                                AdjustingBinType = ZoneBinType.StartAndEnd;
                            else
                                AdjustingBinType = ZoneBinType.Start;
                        }
                        else
                            AdjustingBinType = ZoneBinType.End;

                        if ((myButton != null) && (e.LeftButton == MouseButtonState.Pressed))
                        {
                            // DoDragDrop blocks until the drag ends in a drop or a cancel, so the
                            // cursor call after it runs only then. The handlers here never read
                            // the dragged data.
                            DragDrop.DoDragDrop(myButton, myButton, DragDropEffects.Move);
                            Mouse.SetCursor(Cursors.ScrollWE);
                        }
                    }
                }

                // The drag, if any, is over: dropped, cancelled, or never started.
                Dragging = false;
                UpdateRoadLayout();
            }
        }

        /// <summary>
        /// Ends the drag. Dragging is cleared before the redraw so that UpdateRoadLayout disables
        /// the bins outside the zone again.
        /// </summary>
        private void buttonBin_PreviewDrop(object sender, DragEventArgs e)
        {
            if (EditZone)
            {
                Dragging = false;

                UpdateRoadLayout();
            }
        }

        /// <summary>
        /// Moves the grabbed zone end to each bin the drag enters, so the zone updates live. Every
        /// assignment to ZoneStartBin, ZoneEndBin or LoopBin fires a full redraw.
        /// </summary>
        private void buttonBin_PreviewDragEnter(object sender, DragEventArgs e)
        {
            if (EditZone)
            {
                Button myButton = (sender as Button);

                int newBinNo = 0;
                if (int.TryParse(myButton.Name.Replace("buttonBin", ""), out newBinNo))
                {

                    // Start end: the new start is clamped to the current end, and an enabled loop
                    // is pushed forward if the new start passes it. Example: with a zone of 2 to 8
                    // and the loop at 4, entering bin 6 moves the loop to 6 and the zone becomes 6
                    // to 8; entering bin 9 is clamped to 8.
                    if (AdjustingBinType == ZoneBinType.Start)
                    {
                        if (newBinNo > ZoneEndBin)
                            newBinNo = ZoneEndBin;

                        if ((LoopBin != 0) && (newBinNo > LoopBin))
                            LoopBin = newBinNo;

                        ZoneStartBin = newBinNo;
                    }
                    else if (AdjustingBinType == ZoneBinType.End)
                    {
                        // End end: the new end is clamped to the current start, and the loop is
                        // pulled back if the new end falls below it. Example: with a zone of 2 to
                        // 8 and the loop at 6, entering bin 4 gives a loop of 4 and a zone of 2 to
                        // 4. A disabled loop of 0 is never above a bin number, so it stays off.
                        if (newBinNo < ZoneStartBin)
                            newBinNo = ZoneStartBin;

                        if ((newBinNo < LoopBin))
                            LoopBin = (newBinNo);

                        ZoneEndBin = newBinNo;

                    }
                    else if (AdjustingBinType == ZoneBinType.StartAndEnd)
                    {
                        /* if new bin less than start bin, make this the start bin */
                        if (newBinNo < ZoneStartBin)
                        {
                            // Example: with a zone of 5 to 5, entering bin 3 makes this a Start
                            // drag and the zone becomes 3 to 5, while entering bin 7 instead makes
                            // it an End drag with a zone of 5 to 7. Re-entering bin 5 changes
                            // nothing.
                            AdjustingBinType = ZoneBinType.Start;   //Occurs if we move past the start bin and through the end bin without releasing the mouse button
                            if ((LoopBin != 0) && (newBinNo > LoopBin))
                                LoopBin = newBinNo;
                            ZoneStartBin = newBinNo;
                        }
                        /* if new bin greater than end bin, make this the end bin */
                        else if (newBinNo > ZoneEndBin)
                        {
                            AdjustingBinType = ZoneBinType.End;   //Occurs if we move past the end bin and through the start bin without releasing the mouse button

                            if (newBinNo < LoopBin)
                                LoopBin = (newBinNo);

                            ZoneEndBin = newBinNo;
                        }
                    }
                }

                // Reports Move to the drag source so this bin is shown as accepting the drop.
                e.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Marking the event handled stops WPF from applying its default drag cursors, so the
        /// ScrollWE cursor set here stays in place.
        /// </summary>
        private void buttonBin_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (EditZone)
            {
                // Set special cursor, only on those items that the user can drag to change the zone
                e.Handled = true;
                Mouse.SetCursor(Cursors.ScrollWE);
            }

        }
    }
}
