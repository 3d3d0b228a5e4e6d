/*
 * Debounces an action. Each OrderExecution refreshes a timestamp and starts a worker thread if
 * none is running. The worker first waits for the optional green-light function, then runs the
 * action once more than 200 ms pass with no new order, or on the next check after Dispose.
 */
using System;
using System.Threading;
using DevExpress.Utils;

namespace TallaNix.UI.Sevices
{
  public class LaggedExecutionManager : IDisposable
  {
    protected readonly object LockThis = new object();
    private readonly Action _action;
    private Thread _thread;
    private DateTime _orderTime;
    private volatile bool _startFlag;
    private volatile bool _stopFlag;
    private readonly Function<bool> _getGreenLightFunc;

    public LaggedExecutionManager(Action action, Function<bool> getGreenLightFunc = null)
    {
      _action = action;
      _getGreenLightFunc = getGreenLightFunc;
    }

    public void OrderExecution()
    {
      lock (LockThis)
      {
        _orderTime = DateTime.Now;

        // _startFlag stays true until the action finishes, so repeated orders only push the
        // deadline back.
        if (!_startFlag)
        {
          _startFlag = true;
          _thread = new Thread(ThreadStartMethod);
          _thread.Start();
        }
      }
    }
    
    private void ThreadStartMethod()
    {
      try
      {
        if (_getGreenLightFunc != null)
        {
          var b = false;
          while (!b)
          {
            b = _getGreenLightFunc();

            if (!b)
              Thread.Sleep(100);
          }
        }

        while (true)
        {
          if(!_stopFlag)
            Thread.Sleep(50);

          lock (LockThis)
          {
            var delta = DateTime.Now.Subtract(_orderTime);

            if (delta.TotalMilliseconds > 200 || _stopFlag)
            {
              try { _action(); }
              finally { _startFlag = false; }
              break;
            }
          }
        }  
      }
      catch (ThreadAbortException)
      { }
      catch (Exception)
      {}
    }

    public void Dispose()
    {
      _stopFlag = true;

      if (_thread != null)
      {
        // Waits at most 100 ms; the thread may still be alive afterwards.
        if(_thread.IsAlive)
          _thread.Join(100);
        _thread = null;
      }
    }
  }
}
