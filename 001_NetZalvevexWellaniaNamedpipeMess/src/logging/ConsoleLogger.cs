/*
 * Logger that prints each call to standard output as one line made of timestamp, level, logger
 * name and message. When an exception is passed, its message and stack trace follow on two more
 * lines.
 */
using System;
using System.Linq;
using System.Text;

namespace net.zalvevex.wellania.namedpipe.messaging.logging
{
    class ConsoleLogger : ILogger
    {
        /// <summary>
        /// Four-digit year down to seconds, then milliseconds after a comma, in local time.
        /// </summary>
        private const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss,fff";

        private string name;

        /// <summary>
        /// The name is fixed per instance and appears on every line.
        /// </summary>
        public ConsoleLogger(string name)
        {
            this.name = name;
        }

        // Info
        public bool IsInfoEnabled
        {
            get { return true; }
        }

        public void Info(string message)
        {
            Write(message, "INFO");
        }
        public void Info(string message, Exception e)
        {
            Write(message, "INFO");
            // A null exception prints only the log line.
            if (e != null)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        // Warn
        public bool IsWarnEnabled
        {
            get { return true; }
        }

        public void Warn(string message)
        {
            Write(message, "WARN");
        }
        public void Warn(string message, Exception e)
        {
            Write(message, "WARN");
            if (e != null)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        // Error
        public bool IsErrorEnabled
        {
            get { return true; }
        }

        public void Error(string message)
        {
            Write(message, "ERROR");
        }

        public void Error(string message, Exception e)
        {
            Write(message, "ERROR");
            if (e != null)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        // Debug
        public bool IsDebugEnabled
        {
            // Debug reports disabled, yet Debug and its overload still print when called directly;
            // only callers that check this flag skip debug output.
            get { return false; }
        }

        public void Debug(string message)
        {
            Write(message, "DEBUG");
        }

        public void Debug(string message, Exception e)
        {
            Write(message, "DEBUG");
            if (e != null)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Example: name x.Y, level INFO and message Starting give the timestamp followed by INFO
        /// x.Y - Starting, all on one line.
        /// </summary>
        private void Write(string message, string level)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(DateTime.Now.ToString(DATETIME_FORMAT));
            builder.Append(" ");
            builder.Append(level);
            builder.Append(" ");
            builder.Append(name);
            builder.Append(" - ");
            builder.Append(message);
            Console.WriteLine(builder.ToString());
        }

    }
}
