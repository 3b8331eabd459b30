/*
 * A picker control that shows a list, a busy spinner over it and a Continue button, all driven
 * through dependency properties so a host can bind the items, the spinner state and the continue
 * action. Changing SpinnerRunning starts or stops the spinner at once, and the Loaded handler
 * applies the current value again. Continue clicks can be handled either through ContinueCommand
 * or the ContinueClicked event.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AgdSpinner;

namespace Livewire316.UserControls {
    /// <summary>
    /// Interaction logic for UserControlBluetoothSelector.xaml
    /// </summary>
    public partial class BluetoothSelector : UserControl {
        public static readonly DependencyProperty ListSourceProperty = DependencyProperty.Register("ListSource",
            typeof(System.Collections.IEnumerable), typeof(BluetoothSelector), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SpinnerRunningProperty = DependencyProperty.Register("SpinnerRunning",
            typeof(bool), typeof(BluetoothSelector), new UIPropertyMetadata(false, OnSpinnerRunningPropertyChanged));

        public static readonly DependencyProperty ContinueCommandProperty = DependencyProperty.Register("ContinueCommand",
            typeof(System.Windows.Input.ICommand), typeof(BluetoothSelector), new UIPropertyMetadata(null));

        public BluetoothSelector() {
            InitializeComponent();
        }

        /// <summary>
        /// Re-applying SpinnerRunning here covers a change made while spinnerSearching was still
        /// null, which the change callback skips; with the default false the spinner is stopped.
        /// </summary>
        private void BluetoothSelectionControl_Loaded(object sender, RoutedEventArgs e) {
            if (spinnerSearching != null) {
                if (this.SpinnerRunning == true) {
                    spinnerSearching.Start();
                } else {
                    spinnerSearching.Stop();
                }
            }
        }

        public System.Collections.IEnumerable ListSource {
            get { return (System.Collections.IEnumerable)GetValue(ListSourceProperty); }
            set { SetValue(ListSourceProperty, value); }
        }

        public bool SpinnerRunning {
            get { return (bool)GetValue(SpinnerRunningProperty); }
            set { SetValue(SpinnerRunningProperty, value); }
        }

        /// <summary>
        /// Handlers are attached straight to the Continue button's Click, so they run alongside
        /// ContinueCommand.
        /// </summary>
        public event RoutedEventHandler ContinueClicked {
            add { buttonContinue.Click += value; }
            remove { buttonContinue.Click -= value; }
        }

        public System.Windows.Input.ICommand ContinueCommand {
            get { return (System.Windows.Input.ICommand)GetValue(ContinueCommandProperty); }
            set { SetValue(ContinueCommandProperty, value); }
        }

        /// <summary>
        /// Runs only when the value actually changes, so leaving a fresh control at false never
        /// calls it and Loaded handles that case.
        /// </summary>
        private static void OnSpinnerRunningPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            BluetoothSelector ctrl = (BluetoothSelector)d;

            if (ctrl.spinnerSearching != null) {
                if (ctrl.SpinnerRunning == true) {
                    ctrl.spinnerSearching.Start();
                } else {
                    ctrl.spinnerSearching.Stop();
                }
            }
        }
    }
}
