/*
 * Base model for data binding that raises PropertyChanged for a named property.
 */
using System.ComponentModel;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace zalraRen.forms
{
  public class OLObservableModel : INotifyPropertyChanged
  {
    public OLObservableModel()
    {
    }
    
#region INotifyPropertyChanged
    
    /// <summary>
    /// The public PropertyChanged event adds handlers to this protected event and removes them from
    /// it.
    /// </summary>
    protected event PropertyChangedEventHandler _propertyChanged;
    
    public event PropertyChangedEventHandler PropertyChanged
    {
      add
      {
        _propertyChanged += value;
      }
      
      remove
      {
        _propertyChanged -= value;
      }
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name when no name is passed.
    /// </summary>
    protected void OnPropertyChanged ([CallerMemberName] string propertyName = null)
    {
      // Copying the handler first means a handler removed after the null check cannot cause a null
      // call.
      var handler = _propertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs (propertyName));
      }
    }
#endregion

  }
}
