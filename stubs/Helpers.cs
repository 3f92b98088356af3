// Stand-in for the platform's helpers: shallow property copy (MelvoZa.Common.Helpers) and a delegate equality comparer (MelvoZa.Utilities.Extends).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MelvoZa.Common.Helpers
{
    /// <summary>
    /// Shallow copy of every public readable property of TIn to the same-named public writable,
    /// assignable property of a new TOut.
    /// </summary>
    public static class TransExpV2<TIn, TOut>
    {
        private static readonly List<Tuple<PropertyInfo, PropertyInfo>> Pairs = typeof(TIn).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetGetMethod() != null && p.GetIndexParameters().Length == 0)
            .Select(p => Tuple.Create(p, typeof(TOut).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(q => q.Name == p.Name && q.GetSetMethod() != null && q.GetIndexParameters().Length == 0 && q.PropertyType.IsAssignableFrom(p.PropertyType))))
            .Where(t => t.Item2 != null)
            .ToList();

        public static TOut Trans(TIn tIn)
        {
            if (tIn == null)
            {
                return default(TOut);
            }

            var tOut = Activator.CreateInstance<TOut>();
            foreach (var pair in Pairs)
            {
                pair.Item2.SetValue(tOut, pair.Item1.GetValue(tIn));
            }

            return tOut;
        }
    }
}

namespace MelvoZa.Utilities.Extends
{
    public delegate bool EqualsComparer<T>(T x, T y);

    /// <summary>
    /// Equality by a delegate. Every object has the same hash code, so Distinct always asks the delegate.
    /// </summary>
    public class Comparint<T> : IEqualityComparer<T>
    {
        private readonly EqualsComparer<T> _equals;

        public Comparint(EqualsComparer<T> equals)
        {
            _equals = equals;
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
