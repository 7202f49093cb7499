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
            TextWriter console = Console.Out;
            StringWriter capture = new StringWriter();
            Console.SetOut(capture);
            try
            {
                return (int)main.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { args }, null);
            }
            finally
            {
                Console.SetOut(console);
                printed = capture.ToString();
            }
        }

        public static string TempFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }
    }
}
