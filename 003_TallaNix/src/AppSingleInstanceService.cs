using System.Threading;

namespace TallaNix {
    /// <summary>
    /// Сервис учета однократности запуска приложений
    /// </summary>
    internal class AppSingleInstanceService {
        bool _isMutexOwned;
        Mutex _mutex;

        /// <summary>
        /// Поиск запусков приложения с тем же ключом
        /// </summary>
        /// <param name="appInstanceKey">Ключ однократности (без пробельных символов)</param>
        internal void Initialize(string appInstanceKey) {
            // The key goes into a kernel object name; a backslash in it would be taken as a
            // namespace separator.
            var mutexName = string.Format(@"Local\{0}", appInstanceKey);
            // The Local\ prefix limits the name to the current session, so instances in other
            // sessions are not detected; createdNew is true only when no mutex of that name
            // existed, and only then is it owned.
            _mutex = new Mutex(initiallyOwned: true, name: mutexName, createdNew: out _isMutexOwned);
        }

        /// <summary>
        /// Признак существования экземпляра приложения, запущенного с тем же ключем
        /// </summary>
        /// <returns></returns>
        internal bool IsAppInstanceExists() {
            return !_isMutexOwned;
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        internal void Dispose() {
            if (_mutex != null) {
                // ReleaseMutex from a non-owning thread throws, so release only the mutex created
                // here.
                if (_isMutexOwned)
                    _mutex.ReleaseMutex();
                _mutex.Close();
                _mutex = null;
            }
        }
    }
}
