/*
 * Runs actions asynchronously on a dispatcher; HasAccess tells whether the caller already has
 * access.
 */
using System;
using System.Threading.Tasks;

namespace core.talleVia.application
{
    public interface ICoreDispatcher
    {
        bool HasAccess { get; }

        Task RunAsync (Action action);
    }
}
