using System;
using System.IO;
using Xunit;

namespace XamlView.Tests
{
    public class ParserTests
    {
        class Arguments
        {
            /// <summary>
            /// AtMostOnce makes a second positional argument an error.
            /// </summary>
            [CommandLine.DefaultArgument(CommandLine.ArgumentType.AtMostOnce, HelpText = "Scene to open")]
            public string Filename;
        }

        [Fact]
        public void AtMostOneFileNameLandsInTheDefaultField()
        {
            Arguments none = new Arguments();
            // No arguments still parse successfully and leave the field null.
            Assert.True(CommandLine.Parser.ParseArgumentsWithUsage(new string[0], none));
            Assert.Null(none.Filename);

            Arguments one = new Arguments();
            Assert.True(CommandLine.Parser.ParseArgumentsWithUsage(new[] { "scene.xaml" }, one));
            Assert.Equal("scene.xaml", one.Filename);
        }

        [Fact]
        public void SecondFileNameFailsWithUsage()
        {
            // Errors and usage go to Console.Out, so the output is captured and always restored
            // for later tests.
            TextWriter consoleOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.False(CommandLine.Parser.ParseArgumentsWithUsage(new[] { "a.xaml", "b.xaml" }, new Arguments()));
            }
            finally
            {
                Console.SetOut(consoleOut);
            }
            // The failure output names the rejected argument, the usage line and the field's help
            // text.
            string strText = output.ToString();
            Assert.Contains("b.xaml", strText);
            Assert.Contains("Usage: [<Filename>]", strText);
            Assert.Contains("Scene to open", strText);
        }
    }
}
