/*
 * Base for models that notify bindings of changes; thanks to CallerMemberName, a setter can call
 * OnPropertyChanged() with no argument and its own property name is sent.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Model
{
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The local copy keeps the check and the invocation on one delegate.
            var handler = PropertyChanged;

            if (null != handler)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
