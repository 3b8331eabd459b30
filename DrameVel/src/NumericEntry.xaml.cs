/*
 * Value is a dependency property bound two-way to the text box, and every text change clamps it to
 * MinValue..MaxValue and raises ValueChanged. Pressing a button captures the mouse and starts a
 * hold timer: releasing before HoldThreshold gives one step, while holding lets the timer tick and
 * step again and again, shortening its own interval as the hold count grows. That count also
 * chooses which of three step sizes applies, and a second timer clears the counts after 300 ms
 * with no step. Arrow and page keys call the same step methods, and losing focus with unparseable
 * text restores the value held when focus arrived.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DrameVel
{
    /// <summary>
    /// Interaction logic for NumericEntry.xaml
    /// </summary>
    public partial class NumericEntry : UserControl
    {
        /// <summary>
        /// Base interval in milliseconds between repeated steps while a button is held; the hold
        /// tick divides it as the hold goes on.
        /// </summary>
        public static readonly DependencyProperty RepeatSpeedProperty =
         DependencyProperty.Register("RepeatSpeed", typeof(int), typeof(NumericEntry), new PropertyMetadata(100));

        /// <summary>
        /// Milliseconds a button must stay down before the first repeated step; it is read again on
        /// every press.
        /// </summary>
        public static readonly DependencyProperty HoldThresholdProperty =
         DependencyProperty.Register("HoldThreshold", typeof(int), typeof(NumericEntry), new PropertyMetadata(500));

        /// <summary>
        /// No metadata is given, so the value starts at 0.0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
         DependencyProperty.Register("Value", typeof(double), typeof(NumericEntry));

        public static readonly DependencyProperty MaxValueProperty =
         DependencyProperty.Register("MaxValue", typeof(double), typeof(NumericEntry), new PropertyMetadata(100.0));

        public static readonly DependencyProperty MinValueProperty =
         DependencyProperty.Register("MinValue", typeof(double), typeof(NumericEntry), new PropertyMetadata(0.0));

        /// <summary>
        /// All three step sizes default to 1.0, so the tiers give the same step until a caller sets
        /// them.
        /// </summary>
        public static readonly DependencyProperty IncrementFirstProperty =
         DependencyProperty.Register("Increment_First", typeof(double), typeof(NumericEntry), new PropertyMetadata(1.0));

        public static readonly DependencyProperty IncrementSecondProperty =
         DependencyProperty.Register("Increment_Second", typeof(double), typeof(NumericEntry), new PropertyMetadata(1.0));

        public static readonly DependencyProperty IncrementThirdProperty =
         DependencyProperty.Register("Increment_Third", typeof(double), typeof(NumericEntry), new PropertyMetadata(1.0));

        /// <summary>
        /// The boundaries are compared with the integer hold counts: counts below 15 use
        /// Increment_First, counts below 50 use Increment_Second, and higher counts use
        /// Increment_Third.
        /// </summary>
        public static readonly DependencyProperty IncrementBoundaryFirstProperty =
         DependencyProperty.Register("IncrementBoundary_First", typeof(double), typeof(NumericEntry), new PropertyMetadata(15.0));

        public static readonly DependencyProperty IncrementBoundarySecondProperty =
         DependencyProperty.Register("IncrementBoundary_Second", typeof(double), typeof(NumericEntry), new PropertyMetadata(50.0));

        /// <summary>
        /// This is a direct event, so only handlers attached to this control through ValueChanged
        /// receive it.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(NumericEntry));

        public event RoutedEventHandler ValueChanged
        {
            add
            {
                AddHandler(ValueChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ValueChangedEvent, value);
            }
        }

        public int RepeatSpeed
        {
            get { return (int)GetValue(RepeatSpeedProperty); }
            set { SetValue(RepeatSpeedProperty, value); }
        }

        public int HoldThreshold
        {
            get { return (int)GetValue(HoldThresholdProperty); }
            set { SetValue(HoldThresholdProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }



        public double Increment_First
        {
            get { return (double)GetValue(IncrementFirstProperty); }
            set { SetValue(IncrementFirstProperty, value); }
        }
        public double IncrementBoundary_First
        {
            get { return (double)GetValue(IncrementBoundaryFirstProperty); }
            set { SetValue(IncrementBoundaryFirstProperty, value); }
        }
        public double Increment_Second
        {
            get { return (double)GetValue(IncrementSecondProperty); }
            set { SetValue(IncrementSecondProperty, value); }
        }
        public double IncrementBoundary_Second
        {
            get { return (double)GetValue(IncrementBoundarySecondProperty); }
            set { SetValue(IncrementBoundarySecondProperty, value); }
        }

        public double Increment_Third
        {
            get { return (double)GetValue(IncrementThirdProperty); }
            set { SetValue(IncrementThirdProperty, value); }
        }

        /// <summary>
        /// Drives repeated stepping while a button is held; its interval starts at HoldThreshold
        /// and then shrinks toward a 25 ms floor.
        /// </summary>
        private DispatcherTimer _timerButtonHold = new DispatcherTimer();
        /// <summary>
        /// Started after every successful step; if it fires, no step has happened for
        /// DefaultSimultaneousSpeed ms and the hold counts are cleared.
        /// </summary>
        private DispatcherTimer _timerSimultaneousChange = new DispatcherTimer();

        private const int DefaultSimultaneousSpeed = 300;

        /// <summary>
        /// Last good value, taken on focus and restored when typed text does not parse.
        /// </summary>
        private double _previousValue;
        /// <summary>
        /// Counts hold ticks in the current run of steps; it sets both the repeat speed and the
        /// step tier.
        /// </summary>
        private int SimultaneousIncrementCount;
        private int SimultaneousDecrementCount;
        /// <summary>
        /// Tells the shared hold timer tick which direction to step.
        /// </summary>
        private bool _isIncrementing;

        public NumericEntry()
        {
            this.InitializeComponent();
        }

        private void NumericControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again each time the control re-enters a window; attach the handlers once.
            this.Loaded -= NumericControl_Loaded;

            _textbox.PreviewTextInput += _textbox_PreviewTextInput;
            _textbox.PreviewKeyDown += _textbox_PreviewKeyDown;
            _textbox.GotFocus += _textbox_GotFocus;
            _textbox.LostFocus += _textbox_LostFocus;

            buttonIncrement.PreviewMouseLeftButtonDown += buttonIncrement_PreviewMouseLeftButtonDown;
            buttonIncrement.PreviewMouseLeftButtonUp += buttonIncrement_PreviewMouseLeftButtonUp;
            buttonDecrement.PreviewMouseLeftButtonDown += buttonDecrement_PreviewMouseLeftButtonDown;
            buttonDecrement.PreviewMouseLeftButtonUp += buttonDecrement_PreviewMouseLeftButtonUp;
            // Capture lost without a release, as when the window loses focus, ends the hold too.
            buttonIncrement.LostMouseCapture += (s, args) => _timerButtonHold.Stop();
            buttonDecrement.LostMouseCapture += (s, args) => _timerButtonHold.Stop();

            // Both are DispatcherTimers, so their ticks run on the UI thread and can touch Value
            // and the text box directly.
            _timerButtonHold.Interval = TimeSpan.FromMilliseconds(HoldThreshold);
            _timerButtonHold.Tick += new EventHandler(_timerButtonHold_Tick);

            _timerSimultaneousChange.Interval = TimeSpan.FromMilliseconds(DefaultSimultaneousSpeed);
            _timerSimultaneousChange.Tick += new EventHandler(_timerSimultaneousChange_Tick);
        }

        void _timerSimultaneousChange_Tick(object sender, EventArgs e)
        {
            _timerSimultaneousChange.Stop();

            SimultaneousIncrementCount = 0;
            SimultaneousDecrementCount = 0;

            // Puts the hold timer back to the base repeat speed after a pause.
            _timerButtonHold.Interval = TimeSpan.FromMilliseconds(RepeatSpeed);
        }

        /// <summary>
        /// The button's Click is not used: this handler and the matching mouse-up drive all
        /// stepping.
        /// </summary>
        void buttonIncrement_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SimultaneousIncrementCount = 0;

            // Capturing the mouse makes the release reach this button even when the pointer has
            // left it; losing the capture stops the hold timer as well.
            this.buttonIncrement.CaptureMouse();
            _timerButtonHold.Interval = TimeSpan.FromMilliseconds(HoldThreshold);
            _timerButtonHold.Start();

            _isIncrementing = true;

            // Marking the preview handled stops the Button's own press handling.
            e.Handled = true;
        }

        void buttonIncrement_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _timerButtonHold.Stop();
            this.buttonIncrement.ReleaseMouseCapture();

            // The release always applies one step, whether or not held repeats already happened.
            IncrementValue();

            e.Handled = true;
        }

        /// <summary>
        /// Mirrors the increment press, but clears the decrement count and sets the direction to
        /// down.
        /// </summary>
        void buttonDecrement_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SimultaneousDecrementCount = 0;

            this.buttonDecrement.CaptureMouse();
            _timerButtonHold.Interval = TimeSpan.FromMilliseconds(HoldThreshold);
            _timerButtonHold.Start();

            _isIncrementing = false;

            e.Handled = true;
        }

        /// <summary>
        /// Mirrors the increment release: it stops repeating, releases capture and applies one last
        /// down step.
        /// </summary>
        void buttonDecrement_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _timerButtonHold.Stop();
            this.buttonDecrement.ReleaseMouseCapture();

            DecrementValue();

            e.Handled = true;
        }
        //this guy is just the mouse button hold handler
        void _timerButtonHold_Tick(object sender, EventArgs e)
        {
            //set timer tick to the repeat speed
            double TempInterval = RepeatSpeed;

            //This is a helper to determine how much the change should brick in at time.
            //Example simultaneous count at higher numbers will mean that the speed change should happen
            //Faster.

            //MaxValue / 8 / (MaxValue / 100) works out to 100 / 8, which smooths the change out over quick presses.
            //Change the number to smooth it out more or make speed increment happen faster
            var speedChangeDivisor = MaxValue / 8 / (MaxValue / 100);
            // With the default RepeatSpeed of 100 and a divisor of 12.5, a count of 6 rounds to 0
            // and is raised to 1 (100 ms), 19 rounds to 2 (50 ms), 32 rounds to 3 (about 33 ms),
            // and 57 rounds to 5 (20 ms, raised to 25). A MaxValue of 0 gives a NaN divisor, and
            // the NaN check then keeps the speed at 1.
            double speedChange = 1;

            //Adjust down the inteval by the speed change value.
            if (_isIncrementing)
            {
                SimultaneousIncrementCount++;
                speedChange = Math.Round(SimultaneousIncrementCount / speedChangeDivisor);
            }
            else
            {
                SimultaneousDecrementCount++;
                speedChange = Math.Round(SimultaneousDecrementCount / speedChangeDivisor);

            }

            //Make sure speedChange/dividier transform is not less the one.
            //This will slow the values down.
            if (double.IsNaN(speedChange) || speedChange < 1)
                speedChange = 1;

            // The hold count grows by one per tick, so the interval only ever shrinks while the
            // button stays down.
            TempInterval = RepeatSpeed / speedChange;

            //If the speed gets to hyperdrive like 25ms or less lets slow it the fuck down
            if (TempInterval < 25)
                TempInterval = 25;

            if (_isIncrementing)
            {
                // At the limit the step returns false, and the interval is left as it is while the
                // timer keeps ticking until release.
                if (IncrementValue())
                    _timerButtonHold.Interval = TimeSpan.FromMilliseconds(TempInterval);
            }
            else
            {
                if (DecrementValue())
                    _timerButtonHold.Interval = TimeSpan.FromMilliseconds(TempInterval);
            }
        }

        void _textbox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Value is still in sync with the text at this point, so it serves as the fallback for
            // a bad entry.
            _previousValue = Value;

            // Selecting all text is queued at Input priority so that it runs after the current
            // focus or mouse handling, which would otherwise place the caret.
            _textbox.Dispatcher.BeginInvoke(new Action(() => _textbox.SelectAll()), DispatcherPriority.Input);
        }

        void _textbox_LostFocus(object sender, RoutedEventArgs e)
        {
            double result = 0;
            // Parsing uses the invariant culture, as the "." typed in the box does, and empty text
            // fails to parse, which restores the previous value.
            if (double.TryParse(_textbox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                if (result > MaxValue)
                {
                    result = MaxValue;
                }
                else if (result < MinValue)
                {
                    result = MinValue;
                }
            }
            else
            {
                result = _previousValue;
            }
            // The clamped or restored number is written back as text, which goes through the
            // text-change handler again.
            _textbox.Text = result.ToString(CultureInfo.InvariantCulture);
        }

        void _textbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each composed text piece must be all digits or exactly "."; minus signs and letters
            // are dropped, so negative numbers cannot be typed.
            if (e.Text != "." && IsNumericInput(e.Text) == false)
                e.Handled = true;
        }

        bool IsNumericInput(string text)
        {
            foreach (char c in text)
            {   //Here we weed out non digit entries so we can type only numbers and float. 
                if (Char.IsDigit(c) == false)
                    return false;
            }
            return true;
        }

        void _textbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // e.Handled is never set here, so the text box still handles each key, arrows
            // included, after any step.
            switch (e.Key)
            {
                case Key.Up:
                    IncrementValue();
                    break;
                case Key.Down:
                    DecrementValue();
                    break;
                case Key.PageUp:
                    // Speed 2 doubles the tier step, so with Increment_First at 1 PageUp adds 2.
                    IncrementValue(2);
                    break;
                case Key.PageDown:
                    DecrementValue(2);
                    break;
                case Key.Delete:
                    break;
                case Key.Back:
                    break;
                case Key.Home:
                    break;
                case Key.Left:
                    break;
                case Key.Right:
                    break;
                default:
                    break;
            }
        }

        bool IncrementValue()
        {
            return IncrementValue(1);
        }

        /// <summary>
        /// The step is chosen from the increment hold count, scaled by Speed, and rounded to one
        /// decimal place. Example: Value 99.5 with a step of 1 gives 100.5, which is clamped to
        /// MaxValue 100. It returns false at or above MaxValue, which the hold tick uses to keep
        /// its interval unchanged.
        /// </summary>
        bool IncrementValue(int Speed)
        {
            if (Value < MaxValue)
            {
                // Stopping and restarting the pause timer resets its 300 ms window, so steady
                // stepping never clears the counts.
                if (_timerSimultaneousChange.IsEnabled)
                    _timerSimultaneousChange.Stop();

                if (SimultaneousIncrementCount < IncrementBoundary_First)
                    Value += Math.Round(Increment_First * Speed, 1);
                else if (SimultaneousIncrementCount < IncrementBoundary_Second)
                    Value += Math.Round(Increment_Second * Speed, 1);
                else
                    Value += Math.Round(Increment_Third * Speed, 1);

                //Max value protection
                if (Value > MaxValue)
                    Value = MaxValue;
                // Rounding again removes floating-point drift built up over repeated tenths.
                Value = Math.Round(Value, 1);
                _timerSimultaneousChange.Start();
                return true;
            }
            else
            {
                return false;
            }
        }

        bool DecrementValue()
        {
            return DecrementValue(1);
        }

        /// <summary>
        /// Mirrors IncrementValue, using the decrement count and stopping at MinValue.
        /// </summary>
        bool DecrementValue(int Speed)
        {
            if (Value > MinValue)
            {
                if (_timerSimultaneousChange.IsEnabled)
                    _timerSimultaneousChange.Stop();

                if (SimultaneousDecrementCount < IncrementBoundary_First)
                    Value -= Math.Round(Increment_First * Speed, 1);
                else if (SimultaneousDecrementCount < IncrementBoundary_Second)
                    Value -= Math.Round(Increment_Second * Speed, 1);
                else
                    Value -= Math.Round(Increment_Third * Speed, 1);

                //Min value protection
                if (Value < MinValue)
                    Value = MinValue;
                Value = Math.Round(Value, 1);
                _timerSimultaneousChange.Start();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on every text change, including those caused by the Value binding, so each change
        /// to Value that reaches the text raises ValueChanged. A step that first overshoots and is
        /// then clamped or rounded can therefore raise the event more than once.
        /// </summary>
        private void _textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Value > MaxValue)
            {
                Value = MaxValue;
            }
            else if (Value < MinValue)
            {
                Value = MinValue;
            }
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
        }

        private void _textbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking into the box selects all of its text, deferred for the same reason as on
            // focus.
            _textbox.Dispatcher.BeginInvoke(new Action(() => _textbox.SelectAll()), DispatcherPriority.Input);
        }
    }
}
