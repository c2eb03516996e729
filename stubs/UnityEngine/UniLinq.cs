// Stands in for the Unity engine's UniLinq (its copy of LINQ): the operators that src/ calls, handing on to System.Linq.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UniLinq
{
    /// <summary>
    /// Holds only these operators, with Min and Max for int alone; Unity's UniLinq carries the full
    /// set of LINQ operators and overloads.
    /// </summary>
    public static class Enumerable
    {
        public static List<T> ToList<T>(this IEnumerable<T> source) { return System.Linq.Enumerable.ToList(source); }
        public static T[] ToArray<T>(this IEnumerable<T> source) { return System.Linq.Enumerable.ToArray(source); }
        public static IEnumerable<T> Cast<T>(this IEnumerable source) { return System.Linq.Enumerable.Cast<T>(source); }
        public static T First<T>(this IEnumerable<T> source) { return System.Linq.Enumerable.First(source); }
        public static T FirstOrDefault<T>(this IEnumerable<T> source) { return System.Linq.Enumerable.FirstOrDefault(source); }
        public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return System.Linq.Enumerable.FirstOrDefault(source, predicate); }
        public static T Last<T>(this IEnumerable<T> source) { return System.Linq.Enumerable.Last(source); }
        public static bool Any<T>(this IEnumerable<T> source) { return System.Linq.Enumerable.Any(source); }
        public static bool Any<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return System.Linq.Enumerable.Any(source, predicate); }
        public static bool All<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return System.Linq.Enumerable.All(source, predicate); }
        public static int Count<T>(this IEnumerable<T> source) { return System.Linq.Enumerable.Count(source); }
        public static int Count<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return System.Linq.Enumerable.Count(source, predicate); }
        public static IEnumerable<TResult> Select<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector) { return System.Linq.Enumerable.Select(source, selector); }
        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate) { return System.Linq.Enumerable.Where(source, predicate); }
        public static IOrderedEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector) { return System.Linq.Enumerable.OrderBy(source, keySelector); }
        public static IOrderedEnumerable<T> OrderByDescending<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector) { return System.Linq.Enumerable.OrderByDescending(source, keySelector); }
        public static int Min(this IEnumerable<int> source) { return System.Linq.Enumerable.Min(source); }
        public static int Max(this IEnumerable<int> source) { return System.Linq.Enumerable.Max(source); }
        public static int Sum<T>(this IEnumerable<T> source, Func<T, int> selector) { return System.Linq.Enumerable.Sum(source, selector); }
    }
}
