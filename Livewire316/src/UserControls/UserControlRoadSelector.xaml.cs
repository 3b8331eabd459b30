/*
 * Drives a six-tab wizard that the technician can only move through with Continue, or return to
 * the start of with Reset. It then turns the final radio-button choices into the dependency
 * properties that callers bind to. Continue finds its own tab from the visual tree and picks the
 * next tab, skipping steps that the lane and detection choices make pointless. On the last tab,
 * SetRoadType and SetArrows read all the radio buttons at once and publish SelectedRoad, BinMode,
 * RightHandTraffic, ArrowOne, ArrowTwo and StoplineDistance. Every time the control is shown it is
 * reset, so each visit starts from the first tab with default outputs.
 */
using Livewire316.Utilities;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static Livewire316.UserControls.RoadView;

namespace Livewire316.UserControls
{
    /// <summary>
    /// Interaction logic for UserControlRoadSelector.xaml
    /// </summary>
    public partial class RoadSelector : UserControl
    {
        
        #region Dependency Properties
        /// <summary>
        /// Detection mode result. Only SetRoadType writes it, and only on the multiple-lane path.
        /// Reset does not restore it, so a single-lane run leaves the last value in place.
        /// </summary>
        public static DependencyProperty BinModeProperty =
            DependencyProperty.Register("BinMode", typeof(DetectionModes), typeof(RoadSelector),
                 new PropertyMetadata(DetectionModes.SingleLane));

        public DetectionModes BinMode
        {
            get
            {
                return (DetectionModes)GetValue(BinModeProperty);
            }
            set
            {
                SetValue(BinModeProperty, value);
            }
        }

        /// <summary>
        /// Road layout result; it defaults to Single and goes back to Single whenever the control
        /// is reset.
        /// </summary>
        public static DependencyProperty SelectedRoadProperty =
             DependencyProperty.Register("SelectedRoad", typeof(RoadTypes), typeof(RoadSelector),
                 new PropertyMetadata(RoadTypes.Single));

        public RoadTypes SelectedRoad
        {
            get
            {
                return (RoadTypes)GetValue(SelectedRoadProperty);
            }
            set
            {
                SetValue(SelectedRoadProperty, value);
            }
        }

        /// <summary>
        /// Copied from the right-hand traffic radio button when the last step completes; Reset sets
        /// it back to false.
        /// </summary>
        public static DependencyProperty RightHandTrafficProperty =
             DependencyProperty.Register("RightHandTraffic", typeof(bool), typeof(RoadSelector),
                 new PropertyMetadata(false));

        public bool RightHandTraffic
        {
            get
            {
                return (bool)GetValue(RightHandTrafficProperty);
            }
            set
            {
                SetValue(RightHandTrafficProperty, value);
            }
        }

        public static DependencyProperty DualLaneDetectionAvailableProperty =
             DependencyProperty.Register("DualLaneDetectionAvailable", typeof(bool), typeof(RoadSelector),
                 new PropertyMetadata(false));

        public bool DualLaneDetectionAvailable
        {
            get
            {
                return (bool)GetValue(DualLaneDetectionAvailableProperty);
            }
            set
            {
                SetValue(DualLaneDetectionAvailableProperty, value);
            }
        }

        /// <summary>
        /// Taken from the numeric entry only when Continue is pressed on the last tab, so a value
        /// typed earlier is not published until then.
        /// </summary>
        public static DependencyProperty StoplineDistanceProperty =
             DependencyProperty.Register("StoplineDistance", typeof(double), typeof(RoadSelector),
                 new PropertyMetadata(1.0));

        public double StoplineDistance
        {
            get
            {
                return (double)GetValue(StoplineDistanceProperty);
            }
            set
            {
                SetValue(StoplineDistanceProperty, value);
            }
        }

        /// <summary>
        /// Arrow for the first lane. SetArrows derives it together with ArrowTwo. Reset restores
        /// the pair to Straight and None, which is the same pair a single-lane road gets.
        /// </summary>
        public static DependencyProperty ArrowOneProperty =
             DependencyProperty.Register("ArrowOne", typeof(ArrowTypes), typeof(RoadSelector),
                 new PropertyMetadata(ArrowTypes.Straight));

        public ArrowTypes ArrowOne
        {
            get
            {
                return (ArrowTypes)GetValue(ArrowOneProperty);
            }
            set
            {
                SetValue(ArrowOneProperty, value);
            }
        }

        public static DependencyProperty ArrowTwoProperty =
             DependencyProperty.Register("ArrowTwo", typeof(ArrowTypes), typeof(RoadSelector),
                 new PropertyMetadata(ArrowTypes.None));

        public ArrowTypes ArrowTwo
        {
            get
            {
                return (ArrowTypes)GetValue(ArrowTwoProperty);
            }
            set
            {
                SetValue(ArrowTwoProperty, value);
            }
        }

        public static readonly DependencyProperty RoadSelectedCommandProperty =
        DependencyProperty.Register("RoadSelectedCommand", typeof(ICommand), typeof(RoadSelector), new UIPropertyMetadata(null));

        public ICommand RoadSelectedCommand
        {
            get
            {
                return (ICommand)GetValue(RoadSelectedCommandProperty);
            }
            set
            {
                SetValue(RoadSelectedCommandProperty, value);
            }
        }
        #endregion


        public RoadSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when focus arrives anywhere inside a tab. All six headers are greyed first, then
        /// the sender's header gets the highlight brush, so exactly one header stands out. Every
        /// header must stay a TextBlock, as in the markup, for the casts to work.
        /// </summary>
        private void tabItem_GotFocus(object sender, RoutedEventArgs e)
        {
            TabItem ti = sender as TabItem;
            TextBlock tb = ti.Header as TextBlock;

            TextBlock tb1 = tabItem1.Header as TextBlock;
            TextBlock tb2 = tabItem2.Header as TextBlock;
            TextBlock tb3 = tabItem3.Header as TextBlock;
            TextBlock tb4 = tabItem4.Header as TextBlock;
            TextBlock tb5 = tabItem5.Header as TextBlock;
            TextBlock tb6 = tabItem6.Header as TextBlock;

            tb1.Foreground = Brushes.LightGray;
            tb2.Foreground = Brushes.LightGray;
            tb3.Foreground = Brushes.LightGray;
            tb4.Foreground = Brushes.LightGray;
            tb5.Foreground = Brushes.LightGray;
            tb6.Foreground = Brushes.LightGray;
            tb.Foreground = (Brush)new BrushConverter().ConvertFromString("#FF727272");

        }

        /// <summary>
        /// Finds the tab that owns the pressed button by walking from Button to Grid to TabItem.
        /// Each Continue button must therefore stay a direct child of the Grid that forms the tab's
        /// content. Tab indices run from 0 to 5, and index 5 is the advanced stop line step.
        /// </summary>
        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            TabItem ti = (TabItem)((Grid)b.Parent).Parent;
            switch (ti.Name)
            {
                case "tabItem1":
                    {
                        tabControlProcess.SelectedIndex = tabControlProcess.SelectedIndex + 1;
                        break;
                    }
                case "tabItem2":
                    {
                        tabControlProcess.SelectedIndex = tabControlProcess.SelectedIndex + 1;
                        break;
                    }
                case "tabItem3":
                    {
                        // A single lane needs no detection mode or filter choice, so it jumps
                        // straight to index 5, the advanced stop line tab.
                        if (radioButtonLanesSingle.IsChecked == true)
                        {
                            tabControlProcess.SelectedIndex = 5;
                        }
                        else
                        {
                            tabControlProcess.SelectedIndex = tabControlProcess.SelectedIndex + 1;
                        }
                        break;
                    }
                case "tabItem4":
                    {
                        // Dual lane detection skips the filter tab and goes to index 5. Any other
                        // state, including no choice at all, moves on to the filter tab at index
                        // 4.
                        if (radioButtonModeDual.IsChecked == true)
                        {
                            tabControlProcess.SelectedIndex = 5;
                        }
                        else
                        {
                            tabControlProcess.SelectedIndex = tabControlProcess.SelectedIndex + 1;
                        }
                        break;
                    }
                case "tabItem5":
                    {
                        // In right-hand traffic the left and right filter choices are swapped
                        // before moving on, so SetArrows sees the mirrored choice. For example,
                        // Left filter with right-hand traffic becomes Right filter and yields
                        // Straight and TurnRight. No filter and Both filters are untouched by the
                        // swap.
                        if (radioButtonFlowRightHand.IsChecked == true)
                        {
                            if (radioButtonFilterLeft.IsChecked == true)
                            {
                                radioButtonFilterLeft.IsChecked = false;
                                radioButtonFilterRight.IsChecked = true;
                            }
                            else if (radioButtonFilterRight.IsChecked == true)
                            {
                                radioButtonFilterRight.IsChecked = false;
                                radioButtonFilterLeft.IsChecked = true;
                            }
                        }

                        tabControlProcess.SelectedIndex = tabControlProcess.SelectedIndex + 1;
                        break;
                    }
                case "tabItem6":
                    {
                        // This is the only place where the results are published. Nothing here
                        // changes the tab index, so the control stays on the last tab. The
                        // command runs once the results have reached the bound properties.
                        SetRoadType();
                        SetArrows();
                        StoplineDistance = numericEntryDistance.Value;
                        if (RoadSelectedCommand != null)
                        {
                            RoadSelectedCommand.Execute(null);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Clears every choice, returns to the first tab, and restores the default road, arrows,
        /// traffic side and a distance of 1. The header colours are set here directly, with the
        /// first header highlighted, rather than left to the focus handler.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // reset everything
            radioButtonFlowLeftHand.IsChecked = false;
            radioButtonFlowRightHand.IsChecked = false;
            radioButtonLanesSingle.IsChecked = false;
            radioButtonLanesMultiple.IsChecked = false;
            radioButtonModeSingle.IsChecked = false;
            radioButtonModeDual.IsChecked = false;
            radioButtonFilterNo.IsChecked = false;
            radioButtonFilterLeft.IsChecked = false;
            radioButtonFilterRight.IsChecked = false;
            radioButtonFilterBoth.IsChecked = false;
            radioButtonASLNo.IsChecked = false;
            radioButtonASLYes.IsChecked = false;
            tabControlProcess.SelectedIndex = 0;
            SelectedRoad = RoadTypes.Single;
            ArrowOne = ArrowTypes.Straight;
            ArrowTwo = ArrowTypes.None;
            RightHandTraffic = false;
            numericEntryDistance.Value = 1;
            StoplineDistance = 1;

            TextBlock tb1 = tabItem1.Header as TextBlock;
            TextBlock tb2 = tabItem2.Header as TextBlock;
            TextBlock tb3 = tabItem3.Header as TextBlock;
            TextBlock tb4 = tabItem4.Header as TextBlock;
            TextBlock tb5 = tabItem5.Header as TextBlock;
            TextBlock tb6 = tabItem6.Header as TextBlock;

            tb1.Foreground = (Brush)new BrushConverter().ConvertFromString("#FF727272");
            tb2.Foreground = Brushes.LightGray;
            tb3.Foreground = Brushes.LightGray;
            tb4.Foreground = Brushes.LightGray;
            tb5.Foreground = Brushes.LightGray;
            tb6.Foreground = Brushes.LightGray;
        }

        /// <summary>
        /// Marks a press on a header's text as handled, so a click there does not select that tab.
        /// The steps can then only be walked with the Continue and Reset buttons.
        /// </summary>
        private void tabItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #region Private Method
        /// <summary>
        /// Maps the lane, detection mode and advanced stop line choices to a road type. Any state
        /// other than No advanced stop line being checked, including neither option checked, gives
        /// a WithCycle road. Example: Multiple lanes, Dual lane detection and Advanced stop line
        /// give BinMode DualLane and SelectedRoad MultipleWithCycle.
        /// </summary>
        private void SetRoadType()
        {
            RightHandTraffic = (bool)radioButtonFlowRightHand.IsChecked;

            if (radioButtonLanesSingle.IsChecked == true)
            {
                if (radioButtonASLNo.IsChecked == true)
                {
                    SelectedRoad = RoadTypes.Single;
                }
                else
                {
                    SelectedRoad = RoadTypes.SingleWithCycle;
                }
            }
            else
            {
                // On the multiple-lane path, the mode choice decides BinMode only. Anything other
                // than Single lane detection being checked counts as dual, and the road type
                // depends only on the stop line choice.
                if (radioButtonModeSingle.IsChecked == true)
                {
                    BinMode = DetectionModes.SingleLane;
                    if (radioButtonASLNo.IsChecked == true)
                    {
                        SelectedRoad = RoadTypes.Multiple;
                    }
                    else
                    {
                        SelectedRoad = RoadTypes.MultipleWithCycle;
                    }
                }
                else
                {
                    BinMode = DetectionModes.DualLane;
                    if (radioButtonASLNo.IsChecked == true)
                    {
                        SelectedRoad = RoadTypes.Multiple;
                    }
                    else
                    {
                        SelectedRoad = RoadTypes.MultipleWithCycle;
                    }
                }
            }
        }

        /// <summary>
        /// Derives the two lane arrows. A single lane gets Straight and None, and dual detection
        /// gets None for both. Single detection on multiple lanes takes the filter choice after the
        /// right-hand swap, and Both, or no filter checked, falls through to TurnLeft and
        /// TurnRight.
        /// </summary>
        private void SetArrows()
        {
            if (radioButtonLanesSingle.IsChecked == true)
            {
                ArrowOne = ArrowTypes.Straight;
                ArrowTwo = ArrowTypes.None;
            }
            else
            {
                if (radioButtonModeSingle.IsChecked == true)
                {
                    if (radioButtonFilterNo.IsChecked == true)
                    {
                        ArrowOne = ArrowTypes.Straight;
                        ArrowTwo = ArrowTypes.Straight;

                    }
                    else if (radioButtonFilterRight.IsChecked == true)
                    {
                        ArrowOne = ArrowTypes.Straight;
                        ArrowTwo = ArrowTypes.TurnRight;

                    }
                    else if (radioButtonFilterLeft.IsChecked == true)
                    {
                        ArrowOne = ArrowTypes.TurnLeft;
                        ArrowTwo = ArrowTypes.Straight;
                    }
                    else
                    {
                        ArrowOne = ArrowTypes.TurnLeft;
                        ArrowTwo = ArrowTypes.TurnRight;
                    }
                }
                else
                {
                    ArrowOne = ArrowTypes.None;
                    ArrowTwo = ArrowTypes.None;
                }
            }
        }
        #endregion

        /// <summary>
        /// Calls the reset whenever the control becomes visible, so a panel shown again starts at
        /// the first tab with default outputs; being hidden, by itself or a parent, keeps them.
        /// ResetButton_Click reads neither of its arguments, so the null event arguments are not
        /// used.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                ResetButton_Click(sender, null);
            }
        }
    }
}
