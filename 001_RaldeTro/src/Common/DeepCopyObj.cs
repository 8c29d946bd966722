/*
 * Builds a compiled expression once for each TIn/TOut pair that creates a new TOut and assigns
 * each writable public property from the TIn property with the same name; Trans only invokes that
 * cached delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace RaldeTro.Common
{
    public static class DeepCopyObj<TIn, TOut>
    {
        /// <summary>
        /// The static initializer runs once per closed generic type, so a failure in GetFunc
        /// surfaces as a TypeInitializationException on first use.
        /// </summary>
        private static readonly Func<TIn, TOut> cache = GetFunc();

        /// <summary>
        /// 表达式缓存
        /// </summary>
        /// <returns></returns>
        private static Func<TIn, TOut> GetFunc()
        {
            var parameterExpression = Expression.Parameter(typeof(TIn), "p");
            var memberBindingList = new List<MemberBinding>();

            foreach (var item in typeof(TOut).GetProperties())
            {
                if (!item.CanWrite)
                    continue;
                // GetProperty returns null when TIn has no property of that name, and
                // Expression.Property then throws; the two property types must also be assignable
                // for Bind.
                var property = Expression.Property(parameterExpression, typeof(TIn).GetProperty(item.Name));
                var memberBinding = Expression.Bind(item, property);
                memberBindingList.Add(memberBinding);
            }

            // Expression.New needs a parameterless constructor on TOut. Reference-typed values are
            // assigned as they are, so both objects share those instances.
            var memberInitExpression = Expression.MemberInit(Expression.New(typeof(TOut)), memberBindingList.ToArray());
            var lambda = Expression.Lambda<Func<TIn, TOut>>(memberInitExpression, new ParameterExpression[] { parameterExpression });
            return lambda.Compile();
        }

        /// <summary>
        /// 转换方法
        /// </summary>
        /// <param name="tIn"></param>
        public static TOut Trans(TIn tIn)
        {
            return cache(tIn);
        }
    }
}
