/*
 * Runs a cache validation handler in the background, at most once per key at a time. A static
 * in-process dictionary marks the keys whose validation is running, and an external locker guards
 * each key. A call returns at once if its key is marked. Otherwise it starts a task that runs the
 * handler only if that task gets the lock.
 */
using System.Collections.Concurrent;
using Aras.Server.Core;

namespace Aras.Vault.Server.Utils
{
    internal  class CacheValidationBroker : ICacheValidationBroker
    {
        /// <summary>
        /// This is static, so every instance in the process shares these marks. Only the presence
        /// of a key is checked, and the bool value is never read.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> RunningValidations = new ConcurrentDictionary<string, bool>();

        private readonly ILocker _locker;
        private readonly ILogger _logger;

        internal CacheValidationBroker(ILocker locker, ILogger logger)
        {
            _locker = locker;
            _logger = logger;
        }

        private static bool IsCacheValidationStarted(string cacheValidationKey)
        {
            return RunningValidations.TryGetValue(cacheValidationKey, out bool _);
        }

        public void RunValidationProcessOnceAsync(string cacheValidationKey, Func<Task> validateCacheHandler)
        {
            if (IsCacheValidationStarted(cacheValidationKey))
            {
                return;
            }

            Task.Run(async () =>
            {
                object lockObject = null;
                var acquiredLock = false;

                try
                {
                    lockObject = _locker.TryGetLock(cacheValidationKey, ref acquiredLock);

                    if (acquiredLock)
                    {
                        RunningValidations.TryAdd(cacheValidationKey, true);

                        await validateCacheHandler();
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Cache validation failed");
                }
                finally
                {
                    // Only the task that got the lock removes the mark and releases the lock, so a
                    // task that failed to get it leaves another task's mark in place.
                    if (acquiredLock && lockObject != null)
                    {
                        RunningValidations.TryRemove(cacheValidationKey, out bool _);
                        _locker.ReleaseLock(lockObject);
                    }
                }
            });
        }
    }
}
