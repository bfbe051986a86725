// Part of the DevExpress XPO stand-in (see Xpo.cs): criteria in the "[Name] == ? And ..." form.
using System;
using System.Collections.Concurrent;

namespace DevExpress.Data.Filtering
{
    public interface ICustomFunctionOperator
    {
        string Name { get; }
        Type ResultType(params Type[] operands);
        object Evaluate(params object[] operands);
    }

    public class CriteriaOperator
    {
        private static readonly ConcurrentDictionary<string, ICustomFunctionOperator> customFunctions = new ConcurrentDictionary<string, ICustomFunctionOperator>();

        private CriteriaOperator(string text, object[] parameters)
        {
            Text = text;
            Parameters = parameters;
        }

        public string Text { get; private set; }
        public object[] Parameters { get; private set; }

        /// <summary>
        /// The stub keeps the text unparsed, so bad syntax passes, whereas DevExpress parses into
        /// an operator tree and throws.
        /// </summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            return new CriteriaOperator(criteria, parameters);
        }

        public static void RegisterCustomFunction(ICustomFunctionOperator customFunction)
        {
            customFunctions[customFunction.Name] = customFunction;
        }
    }
}
