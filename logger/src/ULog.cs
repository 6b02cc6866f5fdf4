using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace logger
{
    /// <summary>
    /// A journal of messages (debug, info, warning, error, critical). Each processing keeps its own
    /// journal; the program's journal is <see cref="AppLog"/>, which also writes to the file named
    /// by <see cref="LogFile"/> (Polaris.log beside the program) when it is set.
    /// </summary>
    public partial class ULog
    {
        /// <summary>Niveau d'un message du journal</summary>
        public enum Level { Debug = 0, Info = 1, Warning = 2, Error = 3, Critical = 4 }

        /// <summary>Une ligne du journal</summary>
        public partial class Entry
        {
            public readonly DateTime Date;
            public readonly Level Level;
            public readonly string Message;
            public readonly Exception Exception;
            public Entry(Level level, string message, Exception exception)
            {
                Date = DateTime.Now;
                Level = level;
                Message = message;
                Exception = exception;
            }
            public override string ToString()
            {
                string s = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", Date, Level, Message);
                if (Exception != null)
                    s += " : " + Exception.Message;
                return s;
            }
        }

        static ULog _AppLog;
        static readonly object _AppLogSync = new object();

        /// <summary>Journal de l'application</summary>
        public static ULog AppLog
        {
            get
            {
                lock (_AppLogSync)
                {
                    if (_AppLog == null)
                        _AppLog = new ULog("Application");
                    return _AppLog;
                }
            }
        }

        readonly List<Entry> _Entries = new List<Entry>();
        public string Name { get; set; }
        /// <summary>Quand vrai, les messages de debug sont gardés et les connexions notent leur initiateur</summary>
        public bool DebugMode { get; set; }
        /// <summary>Fichier où les lignes sont ajoutées (aucun si null)</summary>
        public string LogFile { get; set; }
        /// <summary>Lines kept in memory at most (the oldest go first)</summary>
        public int MaxEntries { get; set; } = 10000;
        /// <summary>Journal parent qui reçoit aussi chaque ligne</summary>
        public ULog Parent { get; set; }

        public ULog() : this("") { }
        public ULog(string name)
        {
            Name = name;
            DebugMode = Environment.GetEnvironmentVariable("POLARIS_DEBUG") == "1";
        }

        public IList<Entry> Entries { get { lock (_Entries) return _Entries.ToArray(); } }
        public bool HasWarning { get { lock (_Entries) return _Entries.Exists(e => e.Level == Level.Warning); } }
        public bool HasErrors { get { lock (_Entries) return _Entries.Exists(e => e.Level >= Level.Error); } }

        static string Format(string format, object[] args)
        {
            if (format == null) return "";
            if (args == null || args.Length == 0) return format;
            try { return string.Format(format, args); }
            catch (FormatException) { return format + " " + string.Join(" ", args); }
        }

        public void Write(Level level, Exception ex, string format, params object[] args)
        {
            if (level == Level.Debug && !DebugMode)
                return;
            var e = new Entry(level, Format(format, args), ex);
            lock (_Entries)
            {
                _Entries.Add(e);
                // Only the last MaxEntries lines are kept in memory (the file keeps them all).
                if (_Entries.Count > MaxEntries)
                    _Entries.RemoveRange(0, _Entries.Count - MaxEntries);
            }
            if (LogFile != null)
            {
                try { File.AppendAllText(LogFile, e.ToString() + Environment.NewLine); } catch { }
            }
            if (Parent != null && Parent != this)
                Parent.Write(level, ex, format, args);
        }

        public void Debug(string format, params object[] args) => Write(Level.Debug, null, format, args);
        public void Debug(Exception ex, string format, params object[] args) => Write(Level.Debug, ex, format, args);
        public void Info(string format, params object[] args) => Write(Level.Info, null, format, args);
        public void Info(Exception ex, string format, params object[] args) => Write(Level.Info, ex, format, args);
        public void Warning(string format, params object[] args) => Write(Level.Warning, null, format, args);
        public void Warning(Exception ex, string format, params object[] args) => Write(Level.Warning, ex, format, args);
        public void Warning(Exception ex) => Write(Level.Warning, ex, ex?.Message);
        public void Error(string format, params object[] args) => Write(Level.Error, null, format, args);
        public void Error(Exception ex, string format, params object[] args) => Write(Level.Error, ex, format, args);
        public void Error(Exception ex) => Write(Level.Error, ex, ex?.Message);
        public void Critical(string format, params object[] args) => Write(Level.Critical, null, format, args);
        public void Critical(Exception ex, string format, params object[] args) => Write(Level.Critical, ex, format, args);
        public void Critical(Exception ex) => Write(Level.Critical, ex, ex?.Message);

        public override string ToString()
        {
            lock (_Entries)
                return string.Join(Environment.NewLine, _Entries.ConvertAll(e => e.ToString()));
        }
    }
}
