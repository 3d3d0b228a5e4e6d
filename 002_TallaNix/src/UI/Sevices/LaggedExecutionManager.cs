using System;
using System.Threading;

namespace TallaNix.UI.Sevices
{
  /// <summary>
  /// Менеджер отложенного исполнения действия
  /// </summary>
  public class LaggedExecutionManager : IDisposable
  {
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="action">Действие</param>
    public LaggedExecutionManager(Action action)
    {
      _action = action;
    }

    /// <summary>
    /// Заказать исполнение
    /// </summary>
    public void OrderExecution()
    {
      // Each call pushes the deadline back. While calls keep arriving less than 200 ms apart, the
      // action waits, and it then runs once on a worker thread.
      lock (LockThis)
      {
        _orderTime = DateTime.Now;

        if (!_startFlag)
        {
          _startFlag = true;

          _thread = new Thread(new ThreadStart(ThreadStartMethod));
          // At most one worker thread exists at a time; a call after the action has run starts a
          // new one.
          _thread.Start();
        }
      }
    }

    //----------------------------------------- private --------------------------------------
    private void ThreadStartMethod()
    {
      try
      {
        while (true)
        {
          if (!_stopFlag)
            Thread.Sleep(50);

          TimeSpan lag;
          lock (LockThis)
          {
            lag = DateTime.Now.Subtract(_orderTime);
            // The action runs inside the lock, so an OrderExecution call during the action blocks
            // until it finishes.
            if (lag.TotalMilliseconds > 200 || _stopFlag)
            {
              // Exceptions from the action are swallowed; the flag is cleared all the same, so a
              // later order starts a new worker.
              try { _action(); }
              finally { _startFlag = false; }
              break;
            }
          }
        }
      }
      catch (ThreadAbortException)
      {
      }
      catch (Exception)
      {
      }
    }
    private readonly Action _action;
    private Thread _thread;
    private DateTime _orderTime;
    private volatile bool _startFlag = false;
    private volatile bool _stopFlag = false;

    /// <summary>
    /// синхронизация потоков
    /// </summary>
    protected readonly object LockThis = new object();

    public void Dispose()
    {
      // Makes a pending action run at once instead of waiting out the delay. Join waits up to 100
      // ms and may return before the action has finished.
      _stopFlag = true;

      if (_thread != null)
      {
        if (_thread.IsAlive)
          _thread.Join(100);

        _thread = null;
      }

    }
  }
}
