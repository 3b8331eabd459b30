/*
 * A password prompt: when the typed text matches RequiredPassword, it hides itself and runs
 * ValidPasswordCommand with ValidPasswordCommandParameter, and a wrong entry shows a message box
 * and clears the field. Each matched password is remembered for this instance. If the control is
 * made visible again with the same RequiredPassword, it hides and runs the command at once without
 * prompting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Livewire316.UserControls
{
	/// <summary>
	/// Interaction logic for UserControlAuthenticationBox.xaml
	/// </summary>
	public partial class AuthenticationBox : UserControl
	{
		public static DependencyProperty RequiredPasswordProperty =
			DependencyProperty.Register("RequiredPassword", typeof(System.String),
			typeof(AuthenticationBox), new PropertyMetadata(String.Empty));
		public String RequiredPassword
		{
			get { return (String)GetValue(RequiredPasswordProperty); }
			set { SetValue(RequiredPasswordProperty, value); }
		}

		public static DependencyProperty ValidPasswordCommandParameterProperty =
			DependencyProperty.Register("ValidPasswordCommandParameter", typeof(System.String),
			typeof(AuthenticationBox), new PropertyMetadata(String.Empty));
		public String ValidPasswordCommandParameter
		{
			get { return (String)GetValue(ValidPasswordCommandParameterProperty); }
			set { SetValue(ValidPasswordCommandParameterProperty, value); }
		}

		public static readonly DependencyProperty ValidPasswordCommandProperty =
			DependencyProperty.Register("ValidPasswordCommand", typeof(ICommand),
			typeof(AuthenticationBox), new UIPropertyMetadata(null));
		public ICommand ValidPasswordCommand
		{
			get { return (ICommand)GetValue(ValidPasswordCommandProperty); }
			set { SetValue(ValidPasswordCommandProperty, value); }
		}

		/// <summary>
		/// Gains one entry per successful match and is never cleared, so an accepted password stays
		/// accepted for the life of this control instance.
		/// </summary>
		private List<string> ValidPasswordEntered = new List<string>();
 
		public AuthenticationBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Keeps OK disabled while the box is empty, which also blocks the Return shortcut in
		/// passwordBoxEntry_KeyDown.
		/// </summary>
		private void passwordBoxEntry_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (passwordBoxEntry.Password.Length > 0)
			{
				this.buttonOK.IsEnabled = true;
			}
			else
			{
				this.buttonOK.IsEnabled = false;
			}
		}

		private void passwordBoxEntry_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return && buttonOK.IsEnabled)
			{
				buttonOK_Click(sender, null);
			}
		}
		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			// This is an exact, case-sensitive string comparison.
			if (passwordBoxEntry.Password == RequiredPassword)
			{
				ValidPasswordEntered.Add(RequiredPassword);

				// The prompt hides before the command runs, so it is already gone when the command
				// executes; Cancel hides it without running the command.
				this.Visibility = Visibility.Collapsed;

				if (ValidPasswordCommand != null)
				{
					ValidPasswordCommand.Execute(ValidPasswordCommandParameter);
				}
			}
			else
			{
				MessageBox.Show("    Invalid Password.  Please try again...",
					"316 Livewire - Information Box", MessageBoxButton.OK, MessageBoxImage.Exclamation);

				passwordBoxEntry.Password = String.Empty;
			}
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Fires on both showing and hiding. Only the Visible case is acted on, but focus is
		/// requested either way.
		/// </summary>
		private void AuthenticationBoxControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.Visibility == Visibility.Visible)
			{
				if (ValidPasswordEntered.Contains(RequiredPassword))
				{
					this.Visibility = Visibility.Collapsed;     //To Command doesn't refire when menu item clicked again.

					if (ValidPasswordCommand != null)
					{
						ValidPasswordCommand.Execute(ValidPasswordCommandParameter);
					}
				}
				else
				{
					passwordBoxEntry.Password = String.Empty;
				}
			}
			passwordBoxEntry.Focus();
		}

	}
}
