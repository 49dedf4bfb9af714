/*
 * Command that opens the create-layout-from-template flow: each Execute builds a fresh
 * LayoutCreator over the host application, with null as its second argument, and calls
 * CreateNewLayoutFromTemplate. CanExecute always returns true.
 */
using System;
using System.Windows.Input;
using MapInfo.Types;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Command
{
    public class NewLayoutFromTemplateCommand : ICommand
    {
        readonly IMapInfoPro _application;

        public NewLayoutFromTemplateCommand(MapInfo.Types.IMapInfoPro application)
        {
            // Rejecting null here lets Execute hand _application on without checking it again.
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }
            _application = application;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            // Copying the event to a local keeps the null check and the call on the same delegate,
            // even if a handler unsubscribes in between.
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void Execute(object parameter)
        {
            LayoutCreator lc = new LayoutCreator(_application, null);
            lc.CreateNewLayoutFromTemplate();
        }
    }
}
