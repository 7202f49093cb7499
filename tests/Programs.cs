using System;
using System.IO;
using System.Reflection;
using Xunit;

// The programs write to Console, which the tests capture; one test at a time keeps them apart.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts a program through its own entry point, as dotnet does, and captures what it prints.
    /// </summary>
    static class Programs
    {
        public static int Run(string program, out string printed, params string[] args)
        {
            MethodInfo main = Assembly.Load(program).EntryPoint;
            int code = 0;
            printed = Printed(() => code = (int)main.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { args }, null));
            return code;
        }

        public static string Printed(Action run)
        {
            TextWriter console = Console.Out;
            StringWriter capture = new StringWriter();
            Console.SetOut(capture);
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(console);
            }
            return capture.ToString();
        }

        public static string TempFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }
    }
}
