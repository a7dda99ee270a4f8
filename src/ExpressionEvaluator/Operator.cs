/*
 * Binary operators. Each Operator maps its one-character symbol to a two-argument delegate and a
 * priority that Expression.infixToPostfix compares: + and - are lowest, * / % are above them and ^
 * is highest. The delegate takes the left operand first.
 */
using System;

namespace ExpressionEvaluator
{
    internal delegate double ExecuteDelegate(double number1, double number2);

    internal class Operator : Token
    {
        private int priority;
        public int Priority
        {
            get
            {
                return priority;
            }
            set
            { }
        }

        /// <summary>
        /// Characters Tokenize classes as operators. Each has a case in ParseOperator.
        /// </summary>
        public static readonly char[] singleOperators = { '+', '-', '*', '/', '%', '^' };

        ExecuteDelegate execute;
        internal ExecuteDelegate Execute
        {
            get { return execute; }
            set { }
        }
        public Operator(string valueStr) : base(valueStr)
        {
            ParseOperator(valueStr);
        }

        private void ParseOperator(string operatorString)
        {
            // Arithmetic is on double, so x/0 gives infinity or NaN rather than throwing. % keeps
            // the sign of the left operand, so -7 % 3 is -1.
            switch (operatorString)
            {
                case "+":
                    execute = delegate(double x, double y)
                    {
                        return x + y;
                    };
                    priority = 0;
                    break;

                case "-":
                    execute = delegate(double x, double y)
                    {
                        return x - y;
                    };
                    priority = 0;
                    break;

                case "*":
                    execute = delegate(double x, double y)
                    {
                        return x * y;
                    };
                    priority = 1;
                    break;

                case "/":
                    execute = delegate(double x, double y)
                    {
                        return x / y;
                    };
                    priority = 1;
                    break;

                case "%":
                    execute = delegate(double x, double y)
                    {
                        return x % y;
                    };
                    priority = 1;
                    break;

                case "^":
                    execute = delegate(double x, double y)
                    {
                        return Math.Pow(x, y);
                    };
                    // Highest priority, so 2*3^2 computes 3^2 first and gives 18.
                    priority = 2;
                    break;

                default:
                    // Reached by multi-character text or any symbol without a case above.
                    throw new ArgumentException("Operator not found.");
            }
        }
    }
}
