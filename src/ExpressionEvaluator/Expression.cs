/*
 * Parses and evaluates one arithmetic expression. Text is stripped of spaces, has '.' turned into
 * ',' and is checked for balanced brackets. Tokenize splits it into typed pieces, and
 * InterpretTokens turns those into a flat list of operands and binary operators, where each
 * bracketed group becomes a nested Expression and unary signs and function names fold into the
 * next number or group. GetValue reorders that list into postfix by operator priority and
 * evaluates it on a stack, recursing into groups through Operand.GetValue, so the postfix step
 * deals only with priorities and never with brackets.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ExpressionEvaluator
{
    /// <summary>
    /// Being an Operand, a bracketed group sits in its parent's token list like a number and
    /// carries its own sign and function.
    /// </summary>
    class Expression : Operand
    {
        Token[] tokens;
        /// <summary>
        /// Names matched against keyword pieces, each taking one double. Trigonometric entries work
        /// in radians, and isprime returns 1 or 0. The startup and help texts list these keys.
        /// </summary>
        public static Dictionary<string, FunctionDelegate> functions= new Dictionary<string, FunctionDelegate>
        {
            {"sqrt", delegate(double x){return Math.Sqrt(x);}}, 
            {"sin", delegate(double x){return Math.Sin(x);}}, 
            {"cos", delegate(double x){return Math.Cos(x);}},
            {"tg", delegate(double x){return Math.Tan(x);}},
            {"ln", delegate(double x){return Math.Log(x);}},
            {"log", delegate(double x){return Math.Log10(x);}},
            {"isprime", delegate(double x){return IsPrime(x);}}
        };
        /// <summary>
        /// The base receives the cleaned text, so this.valueStr below is spaceless with commas. The
        /// bracket check reads the raw argument, whose brackets are the same.
        /// </summary>
        public Expression(String valueStr)
            : base(removeDelimitersAndDots(valueStr))
        {
            // Every ')' must close an earlier '(' and the counts must match.
            if (!AreBracketsEven(valueStr))
            {
                throw new ArgumentException("Uneven number of brackets.");
            }

            this.tokens = InterpretTokens(Tokenize(this.valueStr));
            // A top-level expression has no sign or function of its own, so identity leaves
            // GetValue's final step neutral.
            this.isPositive = true;
            this.returnFunction = delegate(double x){return x;};
        }

        /// <summary>
        /// Builds a bracketed group from the pieces between its brackets, with the sign and
        /// function that came before the '('. The joined text only fills valueStr and is not
        /// reparsed.
        /// </summary>
        public Expression(TokenCandidate[] tokens, bool isPositive, FunctionDelegate returnFunction) : base(GetString(tokens))
        {
            this.tokens = InterpretTokens(tokens);
            this.isPositive = isPositive;
            this.returnFunction = returnFunction;
        }

        /// <summary>
        /// Postfix is rebuilt on every call. For 2+3*4 the postfix is 2 3 4 * +, and the stack goes
        /// 2 3 4, then 2 12, then 14.
        /// </summary>
        public override double GetValue()
        {
            Token[] postfix = infixToPostfix(tokens);
            Stack<double> stack = new Stack<double>();
            double rightOperand;

            foreach (Token token in postfix)
            {
                if (token is Operand)
                {
                    stack.Push(((Operand)token).GetValue());
                }
                else if (token is Operator)
                {
                    // The right operand is popped first, so 8-3 calls Execute(8, 3) and gets 5.
                    rightOperand = stack.Pop();
                    stack.Push(((Operator)token).Execute(stack.Pop(), rightOperand));
                }
            }
            // The group's function is applied before its sign, so a negated sqrt group of 4 gives
            // -2.
            if (!isPositive)
            {
                return -returnFunction(stack.Pop());
            }
            return returnFunction(stack.Pop());
        }

        /// <summary>
        /// Brackets are already nested Expressions, so only priorities matter here. An empty list,
        /// such as from () or an input with no numbers, throws 'There are no arguments'.
        /// </summary>
        private Token[] infixToPostfix(Token[] tokensInfix)
        {
            if (tokens.Length == 0)
            {
                throw new ArgumentException("There are no arguments");
            }

            Stack<Operator> operatorStack = new Stack<Operator>();
            Queue<Token> postfixQueue = new Queue<Token>();

            foreach (Token token in tokensInfix)
            {
                if (token is Operator)
                {
                    Operator oper = (Operator)token;
                    if (operatorStack.Count == 0)
                    {
                        operatorStack.Push(oper);
                        continue;
                    }
                    while (operatorStack.Count != 0)
                    {
                        // Popping on equal priority makes every operator left-associative: 2^3^2
                        // becomes 2 3 ^ 2 ^, which is 64, and 8-3-2 is 3.
                        if (oper.Priority <= operatorStack.Peek().Priority)
                        {
                            postfixQueue.Enqueue(operatorStack.Pop());
                            continue;
                        }
                        break;
                    }
                    operatorStack.Push(oper);
                    continue;
                }
                else if (token is Operand)
                {
                    postfixQueue.Enqueue(token);
                }
            }
            while (operatorStack.Count != 0)
            {
                postfixQueue.Enqueue(operatorStack.Pop());
            }
            return postfixQueue.ToArray();
        }

        /// <summary>
        /// Walks the pieces once, holding a pending sign and function that attach to the next
        /// number or group and then reset. lastType records what came before, which tells binary
        /// operators apart from unary ones.
        /// </summary>
        private Token[] InterpretTokens(TokenCandidate[] tokens)
        {
            List<Token> result = new List<Token>();
            bool positive = true;
            FunctionDelegate returnFunction = delegate(double x) { return x; };
            TokenType lastType = TokenType.START;

            for(int i=0; i<tokens.Length; i++)
            {
                TokenType tokenType = tokens[i].Type;

                // A value that follows another value with no operator between them would be lost.
                if ((lastType == TokenType.OPERAND || lastType == TokenType.RIGHT_BRACKET)
                    && (tokenType == TokenType.OPERAND || tokenType == TokenType.KEYWORD
                        || tokenType == TokenType.LEFT_BRACKET))
                {
                    // For example 2(3) and 2sqrt4 both stop here.
                    throw new FormatException("Missing operator.");
                }

                switch (tokenType)
                {
                    case TokenType.OPERAND:
                        // The number takes the pending sign and function, so -sqrt4 becomes a
                        // Number that returns -2.
                        result.Add(new Number(tokens[i].ValueStr, positive, returnFunction));
                        positive = true;
                        returnFunction = delegate(double x) { return x; };
                        tokenType = TokenType.OPERAND;
                        break;

                    case TokenType.OPERATOR:
                        // An operator right after a value or a closed group is binary. Anywhere
                        // else it is a sign.
                        if (lastType == TokenType.OPERAND || lastType == TokenType.RIGHT_BRACKET)
                        {
                            result.Add(new Operator(tokens[i].ValueStr));
                            tokenType = TokenType.OPERATOR;
                            break;
                        }
                        else
                        {
                            switch (tokens[i].ValueStr)
                            {
                                case "+":
                                    break;
                                case "-":
                                    // Each unary minus flips the pending sign, so 2--3 is read as
                                    // 2 - (-3) = 5. Unary * / % ^ throw.
                                    positive = !positive;
                                    break;
                                default:
                                    throw new FormatException("Too many operators.");
                            }
                            // Recorded as an operator even when used as a sign, so a following
                            // number is accepted.
                            tokenType = TokenType.OPERATOR;
                        }
                        break;

                    case TokenType.KEYWORD:
                        if (functions.ContainsKey(tokens[i].ValueStr))
                        {
                            // A later function before the same value replaces this one. Since
                            // spaces are removed and letters run together, 'sqrt sin4' arrives as
                            // the single unknown keyword sqrtsin.
                            returnFunction = functions[tokens[i].ValueStr];

                            tokenType = TokenType.KEYWORD;
                        }
                        else
                        {
                            // A name with no stored value, such as ans before the first result,
                            // also ends here, because substitution left it as letters.
                            throw new ArgumentException("Function " + tokens[i].ValueStr + " not found.");
                        }
                        break;

                    case TokenType.LEFT_BRACKET:
                        // Scans to the matching ')', which AreBracketsEven ensures. i ends on that
                        // bracket, so the loop's i++ moves past it.
                        int bracketBalance = 1;
                        int begin = i + 1;
                        while (bracketBalance != 0)
                        {
                            i++;
                            switch (tokens[i].Type)
                            {
                                case TokenType.LEFT_BRACKET:
                                    bracketBalance++;
                                    break;
                                case TokenType.RIGHT_BRACKET:
                                    bracketBalance--;
                                    break;
                            }
                        }

                        // The group holds the pieces strictly between the brackets and takes the
                        // pending sign and function, as in -sin(0).
                        result.Add(new Expression(CutTokenCandidateArray(tokens, begin, i), positive, returnFunction));
                        positive = true;
                        returnFunction = delegate(double x) { return x; };
                        // Marked as a closed group, so a following number or '(' counts as a
                        // missing operator and a following operator is binary.
                        tokenType = TokenType.RIGHT_BRACKET;
                        break;

                    case TokenType.ERROR:
                        throw new FormatException("Unknown character " + tokens[i].ValueStr + ".");
                }
                lastType = tokenType;
            }

            return result.ToArray();
        }

        /// <summary>
        /// Runs of digits and commas become one operand piece and runs of a-z one keyword piece.
        /// Every operator or bracket character is a piece of its own, so sqrt(2,5)+1 gives sqrt, (,
        /// 2,5, ), + and 1.
        /// </summary>
        private TokenCandidate[] Tokenize(string str)
        {
            List<TokenCandidate> result = new List<TokenCandidate>();

            TokenType lastType = TokenType.START;
            TokenType curType = TokenType.START;

            string cur="";
            // Counts consecutive operator characters after the first piece, and a third in a row
            // throws. So 2*-3 and 2--3 pass, but 2*--3 fails.
            int countOps = 0;

            foreach (char character in str)
            {
                curType = getTokenType(character);

                if (lastType == TokenType.START)
                {
                    lastType = curType;
                    cur += character;
                    continue;
                }
                
                if (curType == lastType && (curType == TokenType.OPERAND || curType == TokenType.KEYWORD))
                {
                    cur += character;
                    continue;
                }
                else
                {
                    if (curType == TokenType.OPERATOR)
                    {
                        countOps++;
                    }
                    else
                    {
                        countOps = 0;
                    }
                    result.Add(new TokenCandidate(cur, lastType));
                    cur = "";
                    cur += character;
                    lastType = curType;
                } 
                
                if(countOps > 2)
                {
                    throw new ArgumentException("Too many operators.");
                }
            }
            // The last piece is added after the loop. Empty input yields one empty START piece,
            // which InterpretTokens skips, leaving no tokens.
            result.Add(new TokenCandidate(cur, curType));
            return result.ToArray();
        }

        private TokenType getTokenType(char character)
        {
            // Digits '0' to '9'. A ',' also counts here because it is the decimal mark once dots
            // are converted.
            if (character > '/' && character < ':') //check is the char a digit
            {
                return TokenType.OPERAND;
            }
            if(character == ',')
            {
                return TokenType.OPERAND;
            }
            if(character == '(')
            {
                return TokenType.LEFT_BRACKET;
            }
            if(character == ')')
            {
                return TokenType.RIGHT_BRACKET;
            }
            // Lowercase only, as ProcessCommand lowercases input. Any other letter or symbol
            // becomes ERROR and is reported as an unknown character.
            if(character >= 'a' && character <= 'z')
            {
                return TokenType.KEYWORD;
            }
            // Must match Operator.ParseOperator. A character listed there but not handled would
            // pass here and then throw 'Operator not found.'
            foreach (char c in Operator.singleOperators)
            {
                if (character == c)
                {
                    return TokenType.OPERATOR;
                }
            }

            return TokenType.ERROR;
        }

        /// <summary>
        /// Number parses with ',' as the decimal mark, whatever the culture.
        /// </summary>
        private static string removeDelimitersAndDots(string str)
        {
            // So 1.5 * 2 becomes 1,5*2 before tokenizing. A ',' typed by the user is also taken as
            // a decimal mark.
            str = str.Replace(" ", "");
            str = str.Replace(".", ",");
            return str;
        }

        private static string GetString(TokenCandidate[] array)
        {
            string text="";
            foreach (TokenCandidate token in array)
            {
                text += token.ValueStr;
            }
            return text;
        }

        private TokenCandidate[] CutTokenCandidateArray(TokenCandidate[] input, int start, int end)
        {
            // The end is exclusive. For (2+3) at positions 0 to 4, the copy holds positions 1 to
            // 3.
            TokenCandidate[] output = new TokenCandidate[end - start];
            for (int i = start; i < end; i++)
            {
                output[i - start] = input[i];
            }

            return output;
        }

        private bool AreBracketsEven(string expression)
        {
            int brackets=0;
            foreach(char character in expression)
            {
                if (character == '(')
                {
                    brackets++;
                }
                else if (character == ')')
                {
                    brackets --;
                    // The count falls below zero at once for )(, so that input is rejected even
                    // though its totals match.
                    if (brackets < 0)
                    {
                        return false;
                    }
                }
            }
            if (brackets == 0)
            {
                return true;
            }
            return false;
        }

        private static double IsPrime(double number)
        {
            // Truncated toward zero first, so 7.9 is tested as 7. The result is 1 for a prime and
            // 0 otherwise.
            int candidate = (int)number;
            if ((candidate & 1) == 0)
            {
                if (candidate == 2)
                {
                    return 1;
                }

                return 0;
            }

            // Trial division by odd divisors up to the square root: 9 stops at 3 and returns 0,
            // while for 7 the loop never runs since 9 > 7.
            for (int i = 3; (i * i) <= candidate; i += 2)
            {
                if ((candidate % i) == 0)
                {
                    return 0;
                }
            }
            
            // Odd values that got this far still include 1 and negatives, which the loop never
            // tested, and they return 0.
            if (candidate > 1)
            {
                return 1;
            }

            return 0;
        }
    }
}
