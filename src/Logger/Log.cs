namespace Logger
{
    /// <summary>
    /// Appends log lines to Logs/yyyy-MM-dd.log beside the program.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();

        public static void Debug(string message) => Write("DEBUG", message);

        public static void Error(string message, Exception ex) => Write("ERROR", $"{message}: {ex}");

        private static void Write(string level, string message)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            var now = DateTime.Now;
            lock (_lock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, $"{now:yyyy-MM-dd}.log"),
                    $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
