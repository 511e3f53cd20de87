// Replacement for Qios.DevSuite.Components, written from this project's calls: the event of a composite item.
using System;

namespace Qios.DevSuite.Components
{
    /// <summary>
    /// Data of a composite item's ItemActivated event.
    /// </summary>
    public class QCompositeEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Handler of a composite item's ItemActivated event; sender is the item.
    /// </summary>
    public delegate void QCompositeEventHandler(object sender, QCompositeEventArgs e);
}
