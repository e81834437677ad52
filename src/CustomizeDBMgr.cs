using System.Collections.Concurrent;

namespace PELTAVIK.COM.ArsenalDB
{
    public static class CustomizeDBMgr
    {
        /// <summary>
        /// key: real DB name, value: virtual DB name.
        /// </summary>
        public static ConcurrentDictionary<string, string> DBNameToVirtualDBName { get; } = new ConcurrentDictionary<string, string>();
    }
}
