/*
 * Describes one operator for the formula parser: its symbol, how many operands it takes and its
 * precedence. The constructor sets all three, and the getters only read them back.
 */
using System;

namespace Pelrovan.Common.MathParsing
{
    public class Operator
    {
        string op = "";
        int args;
        int prec = Int32.MaxValue;
        public Operator(String _operator, int arguments, int precedence)
        {
            op = _operator;
            args = arguments;
            prec = precedence;
        }
        public int precedence()
        {
            return prec;
        }
        public string getOperator()
        {
            return op;
        }
        public int arguments()
        {
            return args;
        }
    }
}
