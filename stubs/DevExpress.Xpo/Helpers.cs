// Part of the DevExpress XPO stand-in (see Xpo.cs): criteria written as PostgreSQL conditions.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpo.Helpers
{
    public static class CriteriaToSql
    {
        private static readonly Regex token = new Regex(@"'[^']*'|\[(\w+)\]|\?|==|!=");

        /// <summary>[Name] becomes the column, ? the next parameter (@pN, its value added to values), == and != their SQL forms.</summary>
        public static string Translate(CriteriaOperator criteria, List<object> values)
        {
            int next = 0;
            // Other criteria text goes through unchanged as SQL, unlike XPO, which parses it.
            return token.Replace(criteria.Text, match =>
            {
                if (match.Groups[1].Success)
                    return match.Groups[1].Value;
                switch (match.Value)
                {
                    case "?":
                        values.Add(criteria.Parameters[next++]);
                        return "@p" + (values.Count - 1);
                    case "==":
                        return "=";
                    case "!=":
                        return "<>";
                    default:
                        return match.Value;
                }
            });
        }
    }
}
