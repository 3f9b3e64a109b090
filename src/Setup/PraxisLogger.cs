/*
 * Writes error messages, exceptions and formatted messages as single lines on the console's error
 * stream, through one shared Instance typed as IPraxisLogger.
 */
using System;

namespace Libs.PraxisLogger
{
    public interface IPraxisLogger
    {
        void Error(string message);
        void Error(Exception exception);
        void ErrorFormat(string format, params object[] args);
    }

    // Writes the log to the console's error stream
    public class PraxisLogger : IPraxisLogger
    {
        public static readonly IPraxisLogger Instance = new PraxisLogger();

        public void Error(string message)
        {
            Console.Error.WriteLine(message);
        }

        public void Error(Exception exception)
        {
            // Writes the exception's ToString, so the type name, message and stack trace all
            // appear.
            Console.Error.WriteLine(exception);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            // Placeholders such as {0} are filled from args, as string.Format does.
            Console.Error.WriteLine(format, args);
        }
    }
}
