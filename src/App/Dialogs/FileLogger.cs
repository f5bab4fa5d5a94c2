/*
 * Writes timestamped, level-tagged diagnostic lines to one append-mode file per local calendar
 * day, and supplies a logo image that falls back to a drawn bitmap when the file cannot be read.
 * FileLogger sends every write through one lock. On each write it opens the file or rolls to a new
 * one when the day changes, and it swallows I/O failures so logging never throws into callers. It
 * also serves the auth library's logger interface by forwarding to its own methods. LogoProvider
 * loads its image once, reports the outcome through the shared FileLogger, and hands out separate
 * copies on request.
 */
using System;
using System.Drawing;
using System.IO;
using PrineTec.Auth.Abstractions;

namespace App.Dialogs
{
    public sealed class FileLogger : IDisposable, IAuthLogger
    {
        private readonly string _logDirectory;
        private readonly object _gate = new();
        /// <summary>
        /// Read once at construction; it chooses both the file-name suffix and whether each line is
        /// encoded, so a later change to the encoder switch does not affect this instance.
        /// </summary>
        private readonly bool _colorEncoderEnabled;
        /// <summary>
        /// Null until the first write and again after Dispose; EnsureWriter opens it whenever it is
        /// null.
        /// </summary>
        private StreamWriter? _writer;
        /// <summary>
        /// Day key (yyyyMMdd) of the file _writer points at, compared on every write to detect
        /// rollover.
        /// </summary>
        private string? _currentDate;

        public FileLogger(string? logDirectory = null)
        {
            // A null argument falls back to the shared debug logs folder, created here so the
            // first write only has to open the file.
            _logDirectory = logDirectory ?? DebugCtrl.LogsDirectory;
            _colorEncoderEnabled = DebugColorEncoder.IsEnabled;
            Directory.CreateDirectory(_logDirectory);
        }

        public void Log(string message)
        {
            Write(LogLevel.Info, message);
        }

        public void LogWarning(string message)
        {
            Write(LogLevel.Warning, message);
        }

        public void LogError(string message, Exception? exception = null)
        {
            // With an exception, its ToString text (type, message, stack trace) follows on a new
            // line, so one entry can span several physical lines.
            Write(LogLevel.Error, exception == null
                ? message
                : $"{message}{Environment.NewLine}{exception}");
        }

        void IAuthLogger.Info(string message) => Log(message);

        /// <summary>
        /// Debug messages are recorded at Info level, the same as Info.
        /// </summary>
        void IAuthLogger.Debug(string message) => Log(message);

        void IAuthLogger.Error(string message, Exception? exception) => LogError(message, exception);

        public void Write(LogLevel level, string? message)
        {
            // Null, empty or whitespace-only messages return before the lock, so they never open
            // or roll the file.
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            // The lock covers rollover, formatting and writing, so concurrent callers cannot
            // interleave lines or dispose a writer another thread is using.
            lock (_gate)
            {
                try
                {
                    EnsureWriter(DateTime.Now);
                    var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [{level}] {message}";
                    // _writer is non-null here: EnsureWriter either assigns it or throws, and a
                    // throw jumps to the catch.
                    _writer!.WriteLine(_colorEncoderEnabled ? DebugColorEncoder.EncodeText(line) : line);
                    _writer.Flush();
                }
                catch
                {
                    // Diagnostics must never break tool execution. A full disk or removed log folder
                    // should not become the user's failure.
                }
            }
        }

        private void EnsureWriter(DateTime now)
        {
            // Ordinal comparison on the yyyyMMdd key means the file switches on the first write
            // after local midnight, not at midnight itself.
            var date = now.ToString("yyyyMMdd");

            if (_writer != null && string.Equals(_currentDate, date, StringComparison.Ordinal))
            {
                return;
            }

            // The old writer is disposed and nulled before the new one is built, so if opening the
            // new file throws, the next write retries instead of using a closed stream.
            _writer?.Dispose();
            _writer = null;
            _currentDate = date;
            var suffix = _colorEncoderEnabled ? "colored" : "normal";
            // Gives Debug_<yyyyMMdd>_colored.log or Debug_<yyyyMMdd>_normal.log, keeping encoded
            // and plain output in separate files.
            var path = Path.Combine(_logDirectory, $"Debug_{date}_{suffix}.log");

            // Append mode keeps earlier lines from the same day, including those from previous
            // runs; FileShare.Read lets other processes read the open file but not write to it.
            _writer = new StreamWriter(
                new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                AutoFlush = true
            };
        }

        public void Dispose()
        {
            // Uses the same lock as Write, so disposal cannot close the writer mid-line; a later
            // Write reopens today's file because _writer is null.
            lock (_gate)
            {
                _writer?.Dispose();
                _writer = null;
            }
        }
    }

    public sealed class LogoProvider : IDisposable
    {
        private const string LogoFileName = "prinetec-logo.png";
        private Image? logoImage;
        private readonly FileLogger logger;
        private readonly string? resourcesDirectory;

        public LogoProvider(FileLogger logger, string? resourcesDirectory = null)
        {
            this.logger = logger;
            this.resourcesDirectory = resourcesDirectory;
        }

        /// <summary>
        /// Without a resources directory the path comes from BundleLocator.FindUp with
        /// Resources/Images; otherwise the file must sit directly in the given folder.
        /// </summary>
        private string LogoPath => resourcesDirectory == null
            ? BundleLocator.FindUp("Resources", "Images", LogoFileName)
            : Path.Combine(resourcesDirectory, LogoFileName);

        /// <summary>Loads the logo PNG; falls back to the generated logo if missing.</summary>
        public Image Load()
        {
            // The cached image is returned whether it came from disk or the fallback, so the file
            // is read at most once until Dispose clears the cache.
            if (logoImage != null)
            {
                return logoImage;
            }

            var path = LogoPath;

            try
            {
                if (File.Exists(path))
                {
                    using var stream = File.OpenRead(path);
                    using var image = Image.FromStream(stream);
                    // The decoded image is copied into a new Bitmap because a GDI+ image from
                    // FromStream needs its stream kept open; the copy does not, so both usings can
                    // release.
                    logoImage = new Bitmap(image);
                    logger.Log($"Logo loaded: {path}");
                    return logoImage;
                }

                // A missing file is logged as a warning and a read or decode exception as an
                // error; both paths continue to the fallback.
                logger.LogWarning($"Logo file missing: {path}. Using generated fallback logo.");
            }
            catch (Exception ex)
            {
                logger.LogError("Logo load failed. Using generated fallback logo.", ex);
            }

            logoImage = CreateFallbackLogo();
            return logoImage;
        }

        public Image GetCopy()
        {
            // Each call returns a new Bitmap that the caller owns and must dispose; the cached
            // image stays with the provider.
            return new Bitmap(Load());
        }

        private static Bitmap CreateFallbackLogo()
        {
            // 240x80 canvas with the text drawn at (12, 24) in the theme title font.
            var logo = new Bitmap(240, 80);

            using var graphics = Graphics.FromImage(logo);
            graphics.Clear(Color.FromArgb(24, 28, 36));

            using var brush = new SolidBrush(Color.FromArgb(0, 180, 200));
            graphics.DrawString("PrineTec", ThemeManager.TitleFont, brush, new PointF(12, 24));

            return logo;
        }

        public void Dispose()
        {
            // Disposes the cached image, so a reference earlier returned by Load becomes unusable;
            // copies made by GetCopy are unaffected.
            logoImage?.Dispose();
            logoImage = null;
        }
    }
}
