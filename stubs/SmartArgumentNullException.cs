// Stand-in for LORVIVIO.Editor's SmartArgumentNullException, which cannot be had.
using System;
using System.Linq.Expressions;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// An ArgumentNullException whose parameter name is the name that the expression reads.
    /// </summary>
    public class SmartArgumentNullException : ArgumentNullException
    {
        public SmartArgumentNullException(Expression<Func<object>> argument)
            : base(NameOf(argument.Body))
        {
        }

        private static string NameOf(Expression body)
        {
            UnaryExpression conversion = body as UnaryExpression;
            MemberExpression member = (conversion != null ? conversion.Operand : body) as MemberExpression;
            return member != null ? member.Member.Name : null;
        }
    }
}
