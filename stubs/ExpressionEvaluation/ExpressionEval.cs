// Stand-in for ExpressionEval of the outside expression evaluator "ExpressionEvaluation", which is not served.
// Evaluates an arithmetic formula whose variables are written @(name), through NCalc.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using NCalc;

namespace ExpressionEvaluation
{
    public class ExpressionEval
    {
        private readonly Expression _expression;

        public ExpressionEval(string expression)
        {
            // @(name) is a variable; NCalc writes it [name]
            _expression = new Expression(Regex.Replace(expression, @"@\((\w+)\)", "[$1]"), ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
        }

        public void SetVariable(string name, double value)
        {
            _expression.Parameters[name] = value;
        }

        public double EvaluateDouble()
        {
            return Convert.ToDouble(_expression.Evaluate(), CultureInfo.InvariantCulture);
        }
    }
}
