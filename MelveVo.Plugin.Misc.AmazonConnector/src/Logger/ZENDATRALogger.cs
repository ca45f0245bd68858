/*
 * Appends timestamped lines to debug.log in the plugin's folder, and lets callers read the whole
 * file or empty it. One static semaphore, shared by every instance, serializes appends, reads and
 * clearing, so within this process none of them overlaps another. The enabled flag is fixed at
 * construction and gates only LogAsync; reading and clearing work either way.
 */
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.AmazonConnector.Logger
{
    /// <summary>
    /// The plugin's debug log: a text file that the settings page downloads and clears. Writes only when enabled.
    /// </summary>
    public class ZENDATRALogger
    {
        private static readonly SemaphoreSlim _fileLock = new(1, 1);
        private readonly bool _enabled;

        public ZENDATRALogger(bool enabled)
        {
            _enabled = enabled;
        }

        public string GetLogFilePath()
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            return fileProvider.Combine(fileProvider.MapPath(PluginLog.Folder), "debug.log");
        }

        public async Task LogAsync(string message, Exception ex = null)
        {
            if (!_enabled)
                return;

            var path = GetLogFilePath();
            // Each entry is one line stamped in UTC. When an exception is given, its full ToString
            // text, stack included, follows on its own lines.
            var entry = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC {message}{Environment.NewLine}";
            if (ex != null)
                entry += ex + Environment.NewLine;

            await _fileLock.WaitAsync();
            try
            {
                // The folder is created on each write, so the first entry works even when the
                // folder does not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                await File.AppendAllTextAsync(path, entry);
            }
            finally
            {
                _fileLock.Release();
            }
        }

        /// <summary>
        /// The log file's content, or null when there is no log file
        /// </summary>
        public async Task<byte[]> ReadAllBytesAsync()
        {
            var path = GetLogFilePath();
            await _fileLock.WaitAsync();
            try
            {
                return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
            }
            finally
            {
                _fileLock.Release();
            }
        }

        public void ClearLogFile()
        {
            // Wait blocks the calling thread until the lock is free, unlike the async waits in the
            // other two methods.
            _fileLock.Wait();
            try
            {
                var path = GetLogFilePath();
                if (File.Exists(path))
                    File.WriteAllText(path, string.Empty);
            }
            finally
            {
                _fileLock.Release();
            }
        }
    }
}
