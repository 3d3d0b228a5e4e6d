using System;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;

namespace TallaNix
{
  /// <summary>
  /// Сервис единственного инстанса
  /// </summary>
  class AppSingleInstanceService
  {
    /// <summary>
    /// Конструктор
    /// </summary>
    internal AppSingleInstanceService()
    {
    }

    #region private: fields
    private bool _isMutexOwned;
    private Mutex _mutex;
    #endregion

    #region internal: methods
    /// <summary>
    /// Инициализация
    /// </summary>
    internal void Initialize(string appInstanceKey)
    {
      // "Local\" limits the mutex to the current session, so instances in other sessions are not
      // detected.
      string applicationGuidForm = String.Format("Local\\{0}", appInstanceKey);
      // Only the first process to create the mutex owns it. Initialize must run before
      // IsAppInstanceExists.
      _mutex = new Mutex(true, applicationGuidForm, out _isMutexOwned);
    }

    /// <summary>
    /// Истина, если инстанс уже существует
    /// </summary>
    internal bool IsAppInstanceExists()
    {
      return !_isMutexOwned;
    }

    /// <summary>
    /// Освободить ресурсы
    /// </summary>
    internal void Dispose()
    {
      if (_mutex != null)
      {
        // ReleaseMutex is called only by the owner and must run on the thread that created the
        // mutex.
        if (_isMutexOwned)
          _mutex.ReleaseMutex();

        _mutex.Close();
        _mutex = null;
      }
    }

    #endregion
  }
}
