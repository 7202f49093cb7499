/*
 * Runs the ReplaceText program through its entry point on temporary files. The tests check that it
 * rewrites the text file with each key's value and prints one line per replacement. They also
 * check that it exits with 1 on a wrong argument count and throws on bad key lines, leaving the
 * file unchanged in both cases.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class ReplaceTextTests
    {
        [Fact]
        public void ReplacesEveryKeyAndWritesTheFile()
        {
            string file = Programs.TempFile("Hello NAME, the version is VERSION.");
            // Spaces around the key are trimmed, the blank line is skipped and only the first '='
            // splits, so VERSION maps to "a=1".
            string keys = Programs.TempFile("NAME = world\n\nVERSION=a=1\n");

            Assert.Equal(0, Programs.Run("ReplaceText", out string printed, file, keys));

            Assert.Equal("Hello world, the version is a=1.", File.ReadAllText(file));
            Assert.Equal(new[]
            {
                "Running replace_text.",
                "Replacing 'NAME' with 'world'.",
                "Replacing 'VERSION' with 'a=1'.",
            }, printed.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void RefusesAWrongNumberOfArguments()
        {
            string file = Programs.TempFile("NAME");

            // One argument instead of two gives exit code 1, and the file keeps its text.
            Assert.Equal(1, Programs.Run("ReplaceText", out string printed, file));
            Assert.EndsWith("Invalid number of arguments.", printed.Trim());
            Assert.Equal("NAME", File.ReadAllText(file));
        }

        [Theory]
        [InlineData("A=1\nAB=2", "Check key order around 'AB'.")]
        [InlineData("A=1\nB=1", "Duplicate value '1'.")]
        [InlineData("A=1\nB", "Exception of type 'System.Exception' was thrown.")]
        public void StopsOnABadKeyLineAndLeavesTheFile(string keys, string message)
        {
            string file = Programs.TempFile("A B AB");

            // Programs.Run invokes with DoNotWrapExceptions, so the program's own Exception
            // reaches the assertion.
            Exception error = Assert.Throws<Exception>(() => Programs.Run("ReplaceText", out _, file, Programs.TempFile(keys)));
            Assert.Equal(message, error.Message);
            Assert.Equal("A B AB", File.ReadAllText(file));
        }
    }
}
