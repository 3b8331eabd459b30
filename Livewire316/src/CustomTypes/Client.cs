/*
 * Name and address pair that raises PropertyChanged on every assignment, even when the value is
 * unchanged, so bound views refresh.
 */
using Livewire316.Base;

namespace Livewire316.CustomTypes
{
  /// <summary>Client object with properties Name and Address</summary>
  public class Client : PropertyChangedNotifier
  {
    // backing variables
    private string _name;
    private string _address;

    // properties
    public string Name
    {
      set { _name = value; RaisePropertyChanged("Name"); }
      get { return _name; }
    }

    public string Address
    {
      set { _address = value; RaisePropertyChanged("Address"); }
      get { return _address; }
    }
  }
}
