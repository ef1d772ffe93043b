/*
 * Holds the shared logger for storage code; reading Logger before Storage.Init or a direct
 * assignment throws.
 */
using System;
using Obravel.Logger;

namespace Obravel.Storage
{
    public static class StorageLog
    {
        private static ILog _logger;

        public static ILog Logger
        {
            get
            {
                if (_logger != null)
                    return _logger;
                throw new Exception("Log: Logger not set");
            }
            set { _logger = value; }
        }
    }
}
