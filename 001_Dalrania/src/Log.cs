/*
 * Writes each message to both the debug listeners and the console. The exception overload walks
 * the InnerException chain, appending each message and stack trace with a separator line between
 * levels. The format overload runs String.Format first.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
namespace Dalrania
{
    public class Log
    {
        public static void Emit(String message, Exception e)
        {
            var sb = new StringBuilder();
            sb.Append(message);
            sb.Append("\r\n");
            while (e != null)
            {
                sb.Append(e.Message);
                sb.Append("\r\n");
                sb.Append(e.StackTrace);
                sb.Append("\r\n");
                e = e.InnerException;
                if (e != null)
                {
                    sb.Append("---- Inner Exception ----\r\n");
                }
            }
            Emit(sb.ToString());
        }
        public static void Emit(String format, params Object[] arguments)
        { Emit(String.Format(format, arguments)); }
        public static void Emit(String message)
        {
            Debug.WriteLine(message);
            Console.WriteLine(message);
        }
    }
}
