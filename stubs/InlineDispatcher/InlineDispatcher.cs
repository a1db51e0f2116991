// Stand-in for the WPF host's dispatcher (BiblePlus Utils/Dispatcher) where no WPF runs:
// every action runs at once on the calling thread.
using System;
using System.Threading.Tasks;
using core.talleVia.application;

namespace stubs
{
    public class InlineDispatcher : ICoreDispatcher
    {
        public bool HasAccess => true;

        public Task RunAsync(Action action)
        {
            action();
            return Task.CompletedTask;
        }
    }
}
