using System;

namespace WelriRix
{
    /// <summary>
    /// Implemented by the static actual-value panels: handlers added here run when the panel is cleaned up.
    /// </summary>
    public interface ActualValuesView_Interface
    {
        void CleanUpAdd(EventHandler oEventHandler);
        void CleanUpSub(EventHandler oEventHandler);
    }
}
