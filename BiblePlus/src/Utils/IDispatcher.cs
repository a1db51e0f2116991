using System;
using core.talleVia.application;

namespace BiblePlus.Utils
{
    /// <summary>
    /// The UI thread's dispatcher as the app uses it (implemented by Utils/Dispatcher).
    /// </summary>
    public interface IDispatcher : ICoreDispatcher
    {
        void ThreadSafe(Action action);
        T Invoke<T>(Func<T> callback);
        void InvokeAsync(Action action);
    }
}
