/*
 * Runs one DBSupport call from the command line. Leading Name=Value arguments are set on public
 * properties by reflection. The next argument names a public method, which is invoked with either
 * no argument or the one argument after it. The program prints the result, then Status,
 * ErrorDetails and each collected ExceptionEvent message.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using Direct.Shared;
using GalneLix.DirectDBSupport;
using log4net;
using log4net.Config;

#endregion

namespace Example
{
    /// <summary>
    /// Does the host's part: sets the properties, calls one method and prints what it gave.
    /// Usage: Name=Value ... method [argument]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            DBSupport dbSupport = new DBSupport();
            List<string> events = new List<string>();
            // Messages are stored, not printed at once, so they come out after the result and
            // status lines.
            dbSupport.ExceptionEvent += (sender, e) => events.Add(e.Message);
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));

            int i = 0;
            // i outlives the loop and ends on the first argument without '='. For example,
            // 'Provider=SQL getConnectionStatus' stops at i = 1.
            for (; i < args.Length && args[i].Contains('='); i++)
            {
                // A count of 2 keeps any later '=' in the value, so 'ConnectionString=a=b;' sets
                // 'a=b;'.
                string[] pair = args[i].Split('=', 2);
                PropertyInfo property = typeof(DBSupport).GetProperty(pair[0]);
                property.SetValue(dbSupport, Convert.ChangeType(pair[1], property.PropertyType));
            }

            MethodInfo method = typeof(DBSupport).GetMethod(args[i]);
            // A parameterless method gets null; otherwise only the next argument is passed, as a
            // string.
            object[] arguments = method.GetParameters().Length == 0 ? null : new object[] { args[i + 1] };
            object result = method.Invoke(dbSupport, arguments);

            // Rows print one per line with tab-separated cells; other non-void results print
            // through ToString.
            if (result is DirectCollection<DirectRow> rows)
            {
                foreach (DirectRow row in rows)
                {
                    Console.WriteLine(string.Join("\t", row.Cells));
                }
            }
            else if (method.ReturnType != typeof(void))
            {
                Console.WriteLine(result);
            }
            Console.WriteLine("Status: " + dbSupport.Status);
            Console.WriteLine("ErrorDetails: " + dbSupport.ErrorDetails);
            foreach (string message in events)
            {
                Console.WriteLine("ExceptionEvent: " + message);
            }
        }
    }
}
