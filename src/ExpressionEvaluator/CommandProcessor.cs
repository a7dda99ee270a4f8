/*
 * Turns one typed line into the text shown for it: the line is lowercased and echoed, help and
 * list (or ls) are answered directly, and anything else is evaluated as an expression or as an
 * assignment of the form name=expression. Before evaluation, constants and stored variables are
 * replaced in the text by their values, and Expression parses and computes the result. Each result
 * is kept in the static answer and stored as ans, and an assignment also stores it under its name,
 * so state carries over between calls. Errors become their message in the returned text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ExpressionEvaluator
{
    class CommandProcessor
    {
        public const string Version = "0.96";
        /// <summary>
        /// Last computed value. Execute sets it before UpdateVariables and UpdateAns read it, so
        /// both must run after evaluation.
        /// </summary>
        static double answer = 0;
        
        /// <summary>
        /// Substituted before variables in every expression, and these names cannot be assigned, so
        /// a variable never shadows them.
        /// </summary>
        private static readonly Dictionary<string, string> constants = new Dictionary<string, string>
        {
            {"e",  "2.718281828459" },
            {"pi", "3.141592653589" }
        };
        /// <summary>
        /// Values are answer's invariant-culture text, substituted back into later expressions
        /// whatever the culture; ans is kept here too.
        /// </summary>
        static Dictionary<string, string> variables = new Dictionary<string, string>();

        public static string ProcessCommand(string command)
        {
            // Empty input gives empty output with no echo. Whitespace-only input passes this
            // check, reaches evaluation as empty text and fails there with 'There are no
            // arguments'.
            if (command.Length == 0)
            {
                return "";
            }

            string result = "";

            // Lowercasing first means the help and list checks, the a-z test in Tokenize and the
            // variable-name pattern only ever see lowercase letters. The echo shows the lowercased
            // text.
            command = command.ToLower();
            result += ">> " + command + "\n";

            try
            {
                if (command == "help")
                {
                    // Returns without the echo line and without passing through the newline check
                    // below.
                    return Help();
                }
                if (command == "list" || command == "ls")
                {
                    result += listVariables();
                }
                else
                {
                    result += Execute(command);
                }
            }
            catch (Exception e)
            {
                // Any exception from parsing or evaluation ends here. One with an empty message
                // shows FORMAT ERROR! instead of nothing.
                if (e.Message != "")
                {
                    result += e.Message;
                }
                else
                {
                    result += "FORMAT ERROR!";
                }
            }

            // Guarantees a trailing newline so outputs appended one after another start on new
            // lines.
            if (result.EndsWith("\n"))
            {
                return result;
            }
            else
            {
                return result + "\n";
            }
        }

        private static string Execute(string command)
        {
            string result = "";
            // Exactly one '=' means an assignment. More than one has already thrown inside
            // FindNewVariable.
            if (FindNewVariable(command))
            {

                string[] exprWithVariable = CutInputWithVariable(command);

                if (constants.ContainsKey(exprWithVariable[0]))
                {
                    throw new ArgumentException(exprWithVariable[0]
                        + " is a constant and cannot be overwritten.");
                }

                // Only the right-hand side is substituted. The name on the left stays as typed so
                // it can become the key.
                exprWithVariable[1] = ReplaceKeywords(exprWithVariable[1], constants);
                exprWithVariable[1] = ReplaceKeywords(exprWithVariable[1], variables);

                // Example: with x stored as 2, y=x*3 becomes 2*3 here, so answer is 6, and both y
                // and ans are stored as 6.
                answer = (new Expression(exprWithVariable[1]).GetValue());
                UpdateVariables(exprWithVariable[0]);
            }
            else
            {
                command = ReplaceKeywords(command, constants);
                command = ReplaceKeywords(command, variables);

                answer =(new Expression(command).GetValue());
            }

            // Shown in the current culture's format, while the stored copies use the invariant
            // culture. In a comma culture the screen shows 2,5 while 2.5 is what gets substituted
            // later, which Expression turns back into 2,5.
            result += answer.ToString();
            // Runs after every successful evaluation, so ans holds the latest result. A failed
            // evaluation throws before this and leaves the earlier ans in place.
            UpdateAns();
            return result;
        }

        private static void UpdateVariables(string key)
        {
            // Remove then Add replaces an existing value, because Dictionary.Add alone throws on a
            // repeated key.
            if (variables.ContainsKey(key))
            {
                variables.Remove(key);
            }
            variables.Add(key, answer.ToString(CultureInfo.InvariantCulture));
        }
        private static void UpdateAns()
        {
            if (variables.ContainsKey("ans"))
            {
                variables.Remove("ans");
            }
            variables.Add("ans", answer.ToString(CultureInfo.InvariantCulture));
        }

        private static string Help()
        {
            string text = "\n";
            text += "Use ans to get last answer and list to list current variables.\n";
            text += "Supported functions: \n";
            text += ListFunctions();
            text += "Constants: \n";
            text += ListConstants();
            return text;
        }

        public static string Initialize()
        {
            string text;
            text = "Expression Evaluator v" + Version + "\n";
            text += "Author: Alex Sample [alex.sample@mail.example]\n";
            text += "Supported operations: + - * / % ^ ";
            foreach (string item in Expression.functions.Keys)
            {
                text += item + " ";
            }
            text += "\n";
            text += "Use ans to get last answer.\n";
            text += "Enter help for help or list to list variables: \n";
            return text;
        }
        private static string ListFunctions()
        {
            string text = "";
            foreach (string function in Expression.functions.Keys)
            {
                text += function + " ";
            }
            return text + "\n";
        }

        private static string ListConstants()
        {
            string text = "";
            foreach (KeyValuePair<string, string> item in constants)
            {
                text += string.Format("{0,-4} = {1, -10}", item.Key, item.Value) + "\n";
            }
            return text;
        }

        private static string listVariables()
        {
            string text = "";
            foreach (KeyValuePair<string, string> item in variables)
            {
                text += string.Format("{0,-8} = {1, -10}", item.Key, item.Value) + "\n";
            }
            return text;
        }

        private static bool FindNewVariable(string text)
        {
            // Two or more '=' anywhere in the line throw 'Too many = operators'. None means a
            // plain expression.
            if (text.Count(x => x == '=') > 1)
            {
                throw new ArgumentException("Too many = operators");
            }
            else if (text.Count(x => x == '=') == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private static string[] CutInputWithVariable(string text)
        {
            // Spaces go before the split so 'x = 2' yields the name x. The pattern then requires a
            // lowercase letter followed by word characters, so 2x=1 and =1 are rejected.
            text = text.Replace(" ", "");
            string[] textSplit = text.Split('=');
            if (!Regex.IsMatch(textSplit[0], @"^[a-z]\w*$")) //regular expression to variable
            {
                throw new ArgumentException("Invalid variable name.");
            }
            return textSplit;
        }

        private static string ReplaceKeywords(string text, Dictionary<string, string> keywords)
        {
            foreach (KeyValuePair<string, string> pair in keywords)
            {
                text = ReplaceSingleKeyword(text, pair.Key, pair.Value);
            }
            return text;
        }

        /// <summary>
        /// Replaces toReplace only where it is not part of a longer name: pi in pi*2, but not in
        /// pix. Only the matched places are replaced, keeping the boundary characters they caught.
        /// </summary>
        private static string ReplaceSingleKeyword(string text, string toReplace, string replacement)
        {
            for (int i = 0; i < 2; i++) // need to do it twice to replace consecutive occurences
            {
                Regex pattern = new Regex(@"(^|[^0-9a-zA-Z])" + toReplace + @"([^0-9a-zA-Z]|$)",
                    RegexOptions.IgnoreCase);

                // Each match consumes its boundary characters. With x=2, in x+x the first pass
                // gives 2+x because the '+' was taken by the first match, and the second pass
                // gives 2+2.
                text = pattern.Replace(text, "${1}" + replacement + "${2}");
            }
            return text;
        }
    }
}
