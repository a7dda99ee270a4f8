/*
 * Checks the evaluator from outside. Most tests pass one command to ProcessCommand through Answer
 * and compare the text after the echo line. One test runs the assembly entry point against a
 * redirected console. The assertions cover operator priority and associativity, numbers read under
 * different cultures, functions, constants, variables and ans, name matching, the list and help
 * output, and the error messages.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace ExpressionEvaluator.Tests
{
    /// <summary>
    /// CommandProcessor keeps its answer and variables in static state, so all of its tests live in
    /// this one class and never run in parallel. Each test assigns the variables it reads.
    /// </summary>
    public class CommandProcessorTests
    {
        /// <summary>
        /// Runs one command as the console does, under a culture whose decimal mark is '.', and
        /// returns its result without the echo line.
        /// </summary>
        private static string Answer(string command)
        {
            // This resets any culture left on the thread by an earlier test, such as sv-SE, so
            // expected texts like "2.5" keep matching.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string output = CommandProcessor.ProcessCommand(command);
            // This cuts through the first '\n' and drops trailing newlines, so ">> 1+1\n2\n"
            // becomes "2". If there is no newline, IndexOf gives -1 and the whole output is kept.
            return output.Substring(output.IndexOf('\n') + 1).TrimEnd('\n');
        }

        [Fact]
        public void ConsoleStartWritesBannerThenAnswersEachLine()
        {
            // The old streams are saved so the finally block can restore them even if Main throws.
            // Otherwise later console writes would land in this StringWriter.
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                // The empty middle line gets no echo in the expected text. ReadLine returns null
                // after "2*3", which ends Main's loop.
                Console.SetIn(new StringReader("1+1\n\n2*3\n"));
                Console.SetOut(output);
                // The entry point is the static, parameterless Main, so both the target and the
                // argument array are null.
                typeof(CommandProcessor).Assembly.EntryPoint.Invoke(null, null);
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }

            Assert.Equal(CommandProcessor.Initialize() + ">> 1+1\n2\n>> 2*3\n6\n", output.ToString());
            Assert.StartsWith("Expression Evaluator v0.96\n", CommandProcessor.Initialize());
        }

        [Fact]
        public void ArithmeticFollowsPrioritiesBracketsAndSigns()
        {
            Assert.Equal("20", Answer("(2+3)*4"));
            Assert.Equal("3", Answer("8-3-2"));
            Assert.Equal("-6", Answer("2*-3"));
            Assert.Equal("1", Answer("7%3"));
            Assert.Equal("14", Answer("2+3*2^2"));
            // The expected 64 means ^ groups left to right, as (2^3)^2, not 2^9 = 512.
            Assert.Equal("64", Answer("2^3^2"));
            Assert.Equal("-4", Answer("-(1+3)"));
        }

        [Fact]
        public void DecimalNumbersAreReadWhateverTheCulture()
        {
            Assert.Equal("5", Answer("2.5*2"));
            // Under the invariant culture the ',' is still taken as a decimal mark, giving 1.5 +
            // 1.
            Assert.Equal("2.5", Answer("1,5+1"));
            Assert.Equal("2.5", Answer("y = 2.5"));
            Assert.Equal("5", Answer("y*2"));

            // Stored under a culture with ',' and a minus sign of its own, read back under another.
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            CommandProcessor.ProcessCommand("z = -2.5");
            Assert.Equal("-5", Answer("z*2"));
        }

        [Fact]
        public void FunctionsApplyWithOrWithoutBrackets()
        {
            Assert.Equal("4", Answer("sqrt(16)"));
            // The function takes the number right after its name without brackets, and the leading
            // minus then negates the result.
            Assert.Equal("-2", Answer("-sqrt4"));
            Assert.Equal("3", Answer("log1000"));
            Assert.Equal("1", Answer("isprime7"));
            Assert.Equal("0", Answer("isprime9"));
            Assert.Equal("1", Answer("isprime2"));
            // 1 and 2 are the edge cases for the prime test.
            Assert.Equal("0", Answer("isprime1"));
        }

        [Fact]
        public void ConstantsAreReadButNotOverwritten()
        {
            Assert.Equal("1", Answer("sin(pi/2)"));
            Assert.Equal("pi is a constant and cannot be overwritten.", Answer("pi = 3"));
        }

        [Fact]
        public void VariablesAndAnsHoldResults()
        {
            Assert.Equal("4", Answer("x = 4"));
            // The capital X reads x, so variable names match without regard to case.
            Assert.Equal("16", Answer("X^2"));
            Assert.Equal("16", Answer("ans"));
            // A failed assignment changes neither x nor ans, as the next two lines check.
            Assert.Equal("Function foo not found.", Answer("x = foo(1)"));
            Assert.Equal("16", Answer("ans"));
            Assert.Equal("16", Answer("x*x"));
        }

        [Fact]
        public void NamesAreNotReplacedInsideLongerNames()
        {
            Answer("x = 2");
            Answer("max = 10");

            // The result is 2*10*1. If the x inside "max" were replaced, max would be lost.
            Assert.Equal("20", Answer("x*max*1"));
        }

        [Fact]
        public void ListAndLsShowEachVariable()
        {
            Answer("listed = 7");
            string list = Answer("list");

            // Answer trims the final newline, so one is added back so that the last row can match.
            // Names are padded to eight columns and values to ten.
            Assert.Contains("listed   = 7         \n", list + "\n");
            Assert.Contains("ans      = 7         \n", list + "\n");
            Assert.Equal(list, Answer("ls"));
        }

        [Fact]
        public void HelpListsFunctionsAndConstants()
        {
            // This calls ProcessCommand directly, without Answer, so the whole help text is
            // searched.
            string help = CommandProcessor.ProcessCommand("help");

            Assert.Contains("sqrt sin cos tg ln log isprime \n", help);
            Assert.Contains("e    = 2.718281828459", help);
            Assert.Contains("pi   = 3.141592653589", help);
        }

        [Fact]
        public void MistakesGiveTheirMessages()
        {
            Assert.Equal("Uneven number of brackets.", Answer("(1+2"));
            Assert.Equal("Too many operators.", Answer("2*--3"));
            Assert.Equal("Too many operators.", Answer("2*/3"));
            Assert.Equal("Function foo not found.", Answer("foo(2)"));
            Assert.Equal("Invalid variable name.", Answer("1x=3"));
            Assert.Equal("Too many = operators", Answer("1=2=3"));
            Assert.Equal("There are no arguments", Answer("y="));
            // A second ',' makes the number unreadable.
            Assert.Equal("Parsing double error.", Answer("1,2,3"));
            // A bracket right after a number is not read as multiplication.
            Assert.Equal("Missing operator.", Answer("2(3)"));
        }
    }
}
