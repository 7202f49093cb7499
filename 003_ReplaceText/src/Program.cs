/*
 * Rewrites a text file in place, using literal substitutions read from a key file of "key=value"
 * lines. Main reads the whole target file and applies each pair that GetReplace returns. It then
 * overwrites the file. GetReplace checks every pair before any replacing starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ReplaceText
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("Running replace_text.");
            // Expects exactly two arguments, the target file and then the key file; otherwise it
            // exits with code 1 and leaves the file untouched.
            if (args.Length != 2)
            {
                Console.WriteLine("Invalid number of arguments.");
                return 1;
            }
            var filePath = args[0];
            var keyPath = args[1];
            var output = File.ReadAllText(filePath);
            foreach (var kvp in GetReplace(keyPath))
            {
                Console.WriteLine($"Replacing '{kvp.Key}' with '{kvp.Value}'.");
                // Each Replace works on the result of the one before, so text inserted by an
                // earlier value can be matched by a later key.
                output = output.Replace(kvp.Key, kvp.Value);
            }
            File.WriteAllText(filePath, output);
            return 0;
        }

        static Dictionary<string, string> GetReplace(string path)
        {
            var split = new[] { '=' };
            var dict = new Dictionary<string, string>();
            var lines = File.ReadAllLines(path);
            foreach (var line in lines)
            {
                var trim = line.Trim();
                if (!string.IsNullOrEmpty(trim))
                {
                    // The limit of 2 keeps any further '=' in the value, e.g. "a=b=c" gives key
                    // "a" and value "b=c".
                    var kvp = trim.Split(split, 2);
                    if (kvp.Length != 2)
                    {
                        // A non-blank line without '=' stops the run before the target file is
                        // written.
                        throw new Exception();
                    }
                    var key = kvp[0].Trim();
                    var value = kvp[1].Trim();
                    // A key containing an earlier key would have that earlier key replaced
                    // inside it first, so the later pair could never match; longer keys must come
                    // first, e.g. "ab" before "a".
                    if (dict.Keys.Any(k => key.Contains(k)))
                    {
                        throw new Exception($"Check key order around '{key}'.");
                    }
                    if (dict.Values.Any(v => v == value))
                    {
                        throw new Exception($"Duplicate value '{value}'.");
                    }
                    // A repeated key never reaches Add, because it contains itself and fails the
                    // key-order check above.
                    dict.Add(key, value);
                }
            }
            return dict;
        }
    }
}
