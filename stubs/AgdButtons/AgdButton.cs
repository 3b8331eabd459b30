/*
 * Stand-in for the AgdButtons library's toolbar button, which cannot be had here: a plain WPF
 * Button (label, Command, CommandParameter and IsEnabled come from Button) that also raises the
 * routed event OnClicked when it is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace AgdButtons
{
    public class AgdButton : Button
    {
        public static readonly RoutedEvent OnClickedEvent = EventManager.RegisterRoutedEvent("OnClicked",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AgdButton));

        public event RoutedEventHandler OnClicked
        {
            add { AddHandler(OnClickedEvent, value); }
            remove { RemoveHandler(OnClickedEvent, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RoutedEventArgs(OnClickedEvent, this));
        }
    }
}
