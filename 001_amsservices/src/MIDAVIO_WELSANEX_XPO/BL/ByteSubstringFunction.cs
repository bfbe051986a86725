/*
 * Custom XPO criteria function named ByteSubstring that returns a byte array's slice of a given
 * length from a 0-based offset; ServiceJobMgr.Connect registers it.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;

namespace WELSANEX.BL
{
    /// <summary>
    /// ByteSubstring(bytes, start, length): length bytes from the 0-based start
    /// </summary>
    public class ByteSubstringFunction : ICustomFunctionOperator
    {
        public string Name
        {
            get { return "ByteSubstring"; }
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(byte[]);
        }

        public object Evaluate(params object[] operands)
        {
            // Skip and Take clamp instead of throwing: bytes {1,2,3} with start 2 and length 5
            // give {3}, a negative start counts as 0, and a negative length gives an empty array.
            return ((byte[])operands[0]).Skip(Convert.ToInt32(operands[1])).Take(Convert.ToInt32(operands[2])).ToArray();
        }
    }
}
