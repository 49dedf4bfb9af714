/*
 * Base for view models that notify bindings of changes; CallerMemberName lets a setter call
 * OnPropertyChanged() and send its own name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
       

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The local copy keeps the null check and the call on one delegate.
            var handler = PropertyChanged;

            if (null != handler)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
