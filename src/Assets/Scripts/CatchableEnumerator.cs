/*
 * Wraps an enumerator so that an exception thrown from its MoveNext ends the iteration instead of
 * escaping. The message is passed to the callback, and MoveNext returns false, so a coroutine
 * runner treats the routine as finished. Current and Reset pass straight through.
 */
using System;
using System.Collections;

/// <summary>
/// 可捕获异常的协程：MoveNext抛出的异常交给回调，协程结束
/// </summary>
public class CatchableEnumerator : IEnumerator
{
    private IEnumerator enumerator;
    private Action<string> onException;

    public CatchableEnumerator(IEnumerator enumerator, Action<string> onException)
    {
        this.enumerator = enumerator;
        this.onException = onException;
    }

    public object Current
    {
        get { return enumerator.Current; }
    }

    public bool MoveNext()
    {
        try
        {
            return enumerator.MoveNext();
        }
        catch (Exception e)
        {
            if (onException != null)
            {
                onException(e.Message);
            }
            return false;
        }
    }

    public void Reset()
    {
        enumerator.Reset();
    }
}
