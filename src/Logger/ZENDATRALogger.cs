/*
 * Appends the plugin's debug lines to App_Data/NewsletterSubscription.log, a path mapped through
 * the store's file provider, and lets callers delete the file or read its bytes. Each call maps
 * the path again through EngineContext.Current, so the engine must already exist. The constructor
 * only chooses whether each line starts with a UTC time stamp.
 */
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Logger;

/// <summary>
/// Writes the plugin's debug messages to a log file under App_Data
/// </summary>
public class ZENDATRALogger
{
    /// <summary>
    /// Static, so all instances share one lock, and appends within this process are written one at
    /// a time.
    /// </summary>
    private static readonly SemaphoreSlim _fileLock = new(1, 1);
    private readonly bool _writeTime;

    public ZENDATRALogger(bool writeTime)
    {
        _writeTime = writeTime;
    }

    public string GetLogFilePath()
    {
        return EngineContext.Current.Resolve<INopFileProvider>().MapPath("~/App_Data/NewsletterSubscription.log");
    }

    public async Task LogMessageAsync(string message)
    {
        var path = GetLogFilePath();
        await _fileLock.WaitAsync();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            await File.AppendAllTextAsync(path, (_writeTime ? $"{DateTime.UtcNow:u} " : "") + message + Environment.NewLine);
        }
        finally
        {
            _fileLock.Release();
        }
    }

    public void ClearLogFile()
    {
        var path = GetLogFilePath();
        if (File.Exists(path))
            File.Delete(path);
    }

    /// <summary>
    /// Reads the log file; null when there is none
    /// </summary>
    public async Task<byte[]> ReadAllBytesAsync()
    {
        var path = GetLogFilePath();
        return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
    }
}
