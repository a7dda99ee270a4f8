/*
 * Token types shared by the evaluator. A Token holds its source text, and a TokenCandidate pairs
 * that text with the kind Tokenize gave it. An Operand is any evaluable value that also carries a
 * sign and a one-argument function applied after the value is found. Number is the leaf Operand,
 * parsed once in its constructor.
 */
using System;
using System.Globalization;

namespace ExpressionEvaluator
{
    /// <summary>
    /// Signature of the entries in Expression.functions and of every operand's return function.
    /// </summary>
    public delegate double FunctionDelegate(double number);

    public abstract class Token
    {
        protected string valueStr;
        public string ValueStr
        {
            get
            {
                return valueStr;
            }
            set
            {
                valueStr = value;
            }
        }
        public Token(string valueStr)
        {
            this.valueStr = valueStr;
        }
    }

    internal class TokenCandidate : Token
    {
        private TokenType type;
        internal TokenType Type
        {
            get { return type; }
            set { }
        }
        public TokenCandidate(string valueStr, TokenType type)
            : base(valueStr)
        {
            this.type = type;
        }
    }

    enum TokenType
    {
        OPERATOR,
        OPERAND,
        LEFT_BRACKET,
        RIGHT_BRACKET,
        KEYWORD,
        ERROR,
        /// <summary>
        /// Marks that nothing has been read yet, in both Tokenize and InterpretTokens.
        /// </summary>
        START
    }

    public abstract class Operand : Token
    {
        protected double value;
        protected bool isPositive;
        protected FunctionDelegate returnFunction;
        public abstract double GetValue();

        public Operand(string valueStr) : base(valueStr) { }
    }

    public class Number : Operand
    {
        public Number(string valueStr, bool isPositive, FunctionDelegate returnFunction)
            : base(valueStr)
        {
            value = ParseValue(valueStr);
            this.isPositive = isPositive;
            this.returnFunction = returnFunction;
        }

        /// <summary>
        /// Function first, then sign: a Number 9 holding sqrt and a negative sign returns -3.
        /// </summary>
        public override double GetValue()
        {
            if (!isPositive)
            {
                return -returnFunction(value);
            }
            else
            {
                return returnFunction(value);
            }
        }
        
        /// <summary>
        /// Parses with ',' as the decimal mark whatever the culture, as numbers reach here with ','.
        /// Failure throws, and the message is shown to the user.
        /// </summary>
        private double ParseValue(string str)
        {
            double value =0;
            
            // NumberStyles.Float allows no group separators, so text with two commas, such as
            // 1,2,3, fails and throws.
            if(double.TryParse(str, NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = "," }, out value))
            {
                return value;
            }
            else
            {
                throw new ArgumentException("Parsing double error.");
            }
        }
    }
}
