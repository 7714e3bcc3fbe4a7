/*
 * Provides a MinBy extension that makes one pass over a sequence and returns the element whose
 * selected key is smallest. It uses the given comparer, or the default one for the key type. MinBy
 * checks its arguments and then calls ExtremeBy with sign -1. ExtremeBy holds the best element and
 * key found so far and replaces them as it goes.
 */
using System;
using System.Collections.Generic;

namespace APIAccess.Shared
{
    public static class Extensions
    {
        /// <summary>
        /// Ties keep the earliest element, because a later element replaces the best only when its
        /// key compares strictly lower. For keys 3, 1, 1 the second element is returned.
        /// </summary>
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer = null) {
            if (source == null) throw new ArgumentNullException(nameof(source)); 
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            return ExtremeBy(source, keySelector, keyComparer, -1);
        }
        static TSource ExtremeBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer, int sign)
        {
            keyComparer = keyComparer ?? Comparer<TKey>.Default;

            TSource result = default(TSource);
            TKey min = default(TKey);

            using (IEnumerator<TSource> iterator = source.GetEnumerator())
            {
                // default(TKey) is null only for reference or nullable key types, so this branch
                // handles keys that can be null and skips them. An empty sequence returns
                // default(TSource) here instead of throwing.
                if (min == null)
                {
                    do
                    {
                        if (!iterator.MoveNext())
                        {
                            return result;
                        }
                        result = iterator.Current;
                        min = keySelector(result);
                    } while (min == null);
                    while (iterator.MoveNext()) {
                        TKey key = keySelector(iterator.Current);
                        if (key == null) continue;
                        // Math.Sign turns any negative comparer result into -1 so it can be
                        // matched against sign.
                        if (Math.Sign(keyComparer.Compare(key, min)) == sign) {
                            result = iterator.Current; 
                            min = key;
                        }
                    }
                }
                else
                {
                    // Non-nullable keys go this way, and here an empty sequence throws instead of
                    // returning a default.
                    if (!iterator.MoveNext()) throw new Exception("Sequence contains no elements.");
                    result = iterator.Current; min = keySelector(iterator.Current);
                    while (iterator.MoveNext()) {
                        TKey key = keySelector(iterator.Current);
                        if (Math.Sign(keyComparer.Compare(key, min)) == sign) { 
                            result = iterator.Current;
                            min = key;
                        }
                    }
                }
            }
            return result;
        }
    }
}
