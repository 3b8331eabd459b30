/*
 * The program's start: shows the main window with a new WindowMainVM as its DataContext.
 */
using System.Windows;
using Livewire316.ViewModels;
using Livewire316.Views;

namespace Livewire316
{
  public partial class App : Application
  {
    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);
      // The view model is made here, on the UI thread, so that it and its Detector capture that
      // thread's dispatcher and SynchronizationContext.
      WindowMain windowMain = new WindowMain();
      windowMain.DataContext = new WindowMainVM();
      windowMain.Show();
    }
  }
}
