/*
 * Static, single-session text logger that can mirror each entry to the console and appends it
 * straight to one file. Open records the path, rotates a file larger than 1 MiB into a numbered
 * copy, writes a header and sets _isOpen. The Write overloads add entries to the file only while
 * _isOpen holds, and Close writes a footer and resets all state. Every overload clears and refills
 * the one shared _buffer, so calls rely on not running concurrently.
 */
using System;
using System.IO;
using System.Text;

namespace ApiSup.Models
{
    public static class Logger
    {
        private static string _logFile;
        private static bool _isConsole;
        private static bool _isOpen;
        private static readonly StringBuilder _buffer = new StringBuilder(1024);

        /// <summary>
        /// Initializes throgging of application. 
        /// </summary>
        /// <param name="logFilePath">Full path to file in which to log. File msut be empty of beaccesible (not locked).</param>
        /// <param name="consoleOutput">If true, text will be printed on console.</param>
        public static bool Open(string logFilePath, bool consoleOutput = false)
        {
            _buffer.Length = 0;
            _buffer.AppendLine("▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼▼");
            _buffer.AppendFormat("[{0}] Logging session started.{1}", DateTime.Now, Environment.NewLine);
            _buffer.AppendLine("_______________________________________________________________________________________________");

            _logFile = logFilePath;
            _isConsole = consoleOutput;
            // The console gets the header even if the file write below fails.
            if (_isConsole)
                Console.Write(_buffer);
            if (File.Exists(logFilePath))
            {
                // Any failure during the size check or the rotation is ignored, and logging
                // continues into the unrotated file.
                try
                {
                    long size;
                    using (var logFs = File.Open(_logFile, FileMode.Open, FileAccess.Read))
                        size = logFs.Length;

                    // Rotation happens only above 1,048,576 bytes. Existing files named like the
                    // log plus digits are scanned for the highest number, the log is copied to the
                    // next number, and then it is emptied. Example: with app3.log present, app.log
                    // is copied to app4.log.
                    if (size > 1024*1024)
                    {
                        var logFileName = Path.GetFileNameWithoutExtension(logFilePath);
                        var logFileExt = Path.GetExtension(logFilePath);
                        int lastId = 0;
                        var filesInDir = Directory.GetFiles(Path.GetDirectoryName(_logFile), logFileName + "*");
                        foreach (var file in filesInDir)
                        {
                            // Walks back over the digits before the last dot. For app.log the
                            // digit run is empty, TryParse fails and the id counts as 0.
                            var i = file.LastIndexOf('.') - 1;
                            while (char.IsNumber(file[i]))
                                i--;
                            var num = file.Substring(i + 1);
                            var num2 = num.Remove(num.IndexOf('.'));
                            int idNum = 0;
                            int.TryParse(num2, out idNum);
                            if (lastId < idNum)
                                lastId = idNum;
                        }
                        lastId++;
                        var newPath = Path.GetDirectoryName(_logFile) + "\\" + logFileName + (lastId) + logFileExt;
                        File.Copy(_logFile, newPath, true);
                        File.WriteAllText(_logFile, string.Empty);
                    }
                }
                catch
                {
                }

            }
            try
            {
                File.AppendAllText(_logFile, _buffer.ToString(), Encoding.UTF8);
                _isOpen = true;
            }
            catch (System.Exception ex)
            {
                _isOpen = false;
                if (_isConsole)
                    Console.WriteLine("Writting to log failed: {0}", ex.Message);
            }

            // True only when the header reached the file; later writes go to the file only in that
            // case.
            return _isOpen;
        }

        public static void Write(Exception ex)
        {
            // ToString includes the exception type, message and stack trace, and the entry gets a
            // timestamp.
            Write(ex.ToString(), false);
        }

        public static void Write(string message, string[] args, bool noTimeStamp = false)
        {
            var argsStrBuilder = new StringBuilder("Started with params: ");
            foreach (var arg in args)
            {
                argsStrBuilder.Append(arg);
                argsStrBuilder.Append(", ");
            }
            // Trims the trailing ", " after the last argument, or writes None for an empty array.
            // Example: {"-a","b"} gives "Started with params: -a, b", logged as a second entry
            // after the message.
            if(args.Length > 0)
                argsStrBuilder.Length -= 2;
            else
                argsStrBuilder.Append("None");
            Write(message, noTimeStamp);
            Write(argsStrBuilder.ToString(), noTimeStamp);
        }

        /// <summary>
        /// Writes at line specified
        /// </summary>
        /// <param name="text">The text to be prited in log.</param>
        public static void Write(string text, bool noTimeStamp = false)
        {
            _buffer.Length = 0;
            if (noTimeStamp)
                _buffer.AppendLine(text);
            else
                _buffer.AppendFormat("[{0}] {1}{2}", DateTime.Now, text, Environment.NewLine);

            // Console output does not depend on _isOpen, so it still works when Open failed.
            if (_isConsole)
                Console.Write(_buffer);
            try
            {
                // Failures are reported only on the console and are never rethrown.
                if (_isOpen)
                    File.AppendAllText(_logFile, _buffer.ToString(), Encoding.UTF8);
            }
            catch (System.Exception ex)
            {
                if (_isConsole)
                    Console.WriteLine("Writting to log failed: {0}", ex.Message);
            }
        }

        public static void Write(string message, string description)
        {
            _buffer.Length = 0;

            // The message line ends with a colon; the description follows indented on its own
            // line, and a dashed rule closes the entry.
            _buffer.AppendFormat("[{0}] {1}: {2}", DateTime.Now, message, Environment.NewLine);
            _buffer.AppendFormat("\t{0}{1}", description, Environment.NewLine);
            _buffer.AppendLine("   -------------------------------");

            if (_isConsole)
                Console.Write(_buffer);
            try
            {
                if (_isOpen)
                    File.AppendAllText(_logFile, _buffer.ToString(), Encoding.UTF8);
            }
            catch (System.Exception ex)
            {
                if (_isConsole)
                    Console.WriteLine("Writting to log failed: {0}", ex.Message);
            }
        }

        public static void Write(string file, int line, string text, string exceptionMessage = null)
        {
            _buffer.Length = 0;
            _buffer.AppendFormat("[{0}] {1} at line {2}: {3}{4}", DateTime.Now, file, line, text, Environment.NewLine);
            // The exception block is added for any non-null message, including an empty one.
            if (exceptionMessage != null)
            {
                _buffer.AppendLine("   ------ Exception message ------");
                _buffer.AppendFormat("\t{0}{1}", exceptionMessage, Environment.NewLine);
                _buffer.AppendLine("   -------------------------------");
            }

            if (_isConsole)
                Console.Write(_buffer);
            try
            {
                if (_isOpen)
                    File.AppendAllText(_logFile, _buffer.ToString(), Encoding.UTF8);
            }
            catch (System.Exception ex)
            {
                if (_isConsole)
                    Console.WriteLine("Writting to log failed: {0}", ex.Message);
            }
        }


        public static void Close()
        {
            // The footer goes through Write before the fields are reset, because once _isOpen is
            // false Write no longer touches the file.
            Write("_______________________________________________________________________________________________", true);
            Write("Logging session closed.");
            Write("▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲▲", true);
            _buffer.Length = 0;
            _logFile = null;
            _isConsole = false;
            _isOpen = false;
        }

        /// <summary>
        /// Setting it true before Open leaves _logFile null, so each file append throws and is
        /// caught. Setting it false pauses file output without clearing the path.
        /// </summary>
        public static bool IsOpen { get { return _isOpen; } set { _isOpen = value; } }
    }
}
