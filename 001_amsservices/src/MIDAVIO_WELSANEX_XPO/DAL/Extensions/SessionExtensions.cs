/*
 * Adds a bulk update to XPO sessions: each value in an object initializer is applied to every
 * matching persistent object, with one Save per object.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace WELSANEX.DAL.Extensions
{
    public static class SessionExtensions
    {
        /// <summary>
        /// Sets the members bound in memberInit (() => new T { A = a }) on every T matching the criteria
        /// </summary>
        public static int Update<T>(this Session session, Expression<Func<T>> memberInit, CriteriaOperator criteria)
        {
            // Each bound value is compiled and evaluated once before loading, so () => new Device
            // { Name = n } reads n at this call; a binding that is not a plain property assignment
            // fails the casts.
            var values = ((MemberInitExpression)memberInit.Body).Bindings.Cast<MemberAssignment>()
                .Select(b => new { Property = (PropertyInfo)b.Member, Value = Expression.Lambda(b.Expression).Compile().DynamicInvoke() }).ToList();
            var objects = new XPCollection<T>(session, criteria).ToList();
            foreach (T theObject in objects)
            {
                foreach (var value in values)
                    value.Property.SetValue(theObject, value.Value);
                session.Save(theObject);
            }
            // Returns the number of objects changed, which is 0 when none match.
            return objects.Count;
        }
    }
}
