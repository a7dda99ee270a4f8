using System;

namespace ExpressionEvaluator
{
    /// <summary>
    /// Console start: the banner, then one answer per line read until the end of input.
    /// </summary>
    class Program
    {
        static void Main()
        {
            Console.Write(CommandProcessor.Initialize());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.Write(CommandProcessor.ProcessCommand(line));
            }
        }
    }
}
