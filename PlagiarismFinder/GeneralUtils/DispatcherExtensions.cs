using System;
using System.Windows.Threading;

namespace PlagiarismFinder.GeneralUtils
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the action on the thread that owns the control, at once when that is this thread.
        /// </summary>
        public static void ExecuteOnOwningThread(this DispatcherObject control, Action action)
        {
            if (control.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                control.Dispatcher.Invoke(action);
            }
        }
    }
}
