using System;

namespace BiblePlus.ViewModels.Library
{
    /// <summary>
    /// A view model that can ask the window, popup or navigation stack showing it to close it.
    /// </summary>
    public interface IRequestCloseViewModel
    {
        event EventHandler RequestClose;
    }
}
