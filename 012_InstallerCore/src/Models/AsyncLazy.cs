/*
 * Wraps an asynchronous factory that runs on the thread pool on the first Start or await, after
 * which awaits share that one task until Restart.
 */
using System.Runtime.CompilerServices;

namespace Installer.Core.Models;

public sealed class AsyncLazy<T>
{
    private readonly Func<Task<T>> _valueFactory;
    private Lazy<Task<T>> _obj;

    public AsyncLazy(Func<Task<T>> valueFactory)
    {
        _valueFactory = valueFactory;
        _obj = new Lazy<Task<T>>(() => Task.Run(_valueFactory));
    }

    public void Start()
    {
        _ = _obj.Value;
    }

    public void Restart()
    {
        // The next Start or await reruns the factory, while code already awaiting keeps the old
        // task.
        _obj = new Lazy<Task<T>>(() => Task.Run(_valueFactory));
    }

    public TaskAwaiter<T> GetAwaiter()
    {
        return _obj.Value.GetAwaiter();
    }
}
