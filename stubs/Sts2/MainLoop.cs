// Plain stand-in for the game engine's main thread.
using System.Collections.Concurrent;
using System.Threading;

namespace MegaCrit.Sts2.Core;

/// <summary>Queues what is posted to it; the host runs it on its own thread with RunUntilIdle.</summary>
public sealed class MainLoop : SynchronizationContext
{
    private readonly ConcurrentQueue<(SendOrPostCallback Callback, object? State)> _queue = new();

    public override void Post(SendOrPostCallback d, object? state) => _queue.Enqueue((d, state));

    public void RunUntilIdle()
    {
        while (_queue.TryDequeue(out var item)) item.Callback(item.State);
    }
}
