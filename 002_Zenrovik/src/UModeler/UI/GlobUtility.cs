/*
 * Matches strings against wildcard patterns in which '*' matches any run of characters, '?'
 * matches exactly one, and every other character must match literally, with case optionally
 * ignored. Matches accepts several patterns separated by ';' and succeeds if any one of them
 * matches.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public static class GlobUtility
    {
        /// <summary>
        /// Walks the pattern by index, comparing value[i] with pattern[i], until the first '*'
        /// hands the rest of both strings to a recursive call. A null argument throws.
        /// </summary>
        public static bool Match(string value, string pattern, bool caseSensitive)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            for (int i = 0; i < pattern.Length; i++)
            {
                char p = pattern[i];

                switch (p)
                {
                    case '*':
                        // The '*' consumes value[i..j), and j starts at the end so the longest run
                        // is tried first, down to an empty run at j == i. Example: "ab.txt" with
                        // "*.txt" fails for j from 6 to 3, then j=2 matches ".txt" against ".txt".
                        // If no split works, the whole match fails.
                        for (int j = value.Length; j >= i; j--)
                        {
                            if (Match(value.Substring(j), pattern.Substring(i + 1), caseSensitive))
                            {
                                return true;
                            }
                        }

                        return false;

                    case '?':
                        // '?' accepts any character but needs one to exist at position i.
                        if (value.Length == i)
                        {
                            return false;
                        }

                        continue;

                    default:
                        if (caseSensitive)
                        {
                            if (value.Length == i || pattern[i] != value[i])
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Both sides are folded with char.ToUpper, so 'a' in the pattern
                            // matches 'A' in the value.
                            if (value.Length == i || char.ToUpper(pattern[i]) != char.ToUpper(value[i]))
                            {
                                return false;
                            }
                        }

                        continue;
                }
            }

            // This line is reached only when the pattern had no '*'. Equal lengths reject leftover
            // value characters, so "abc" against "ab" fails here, and an empty pattern matches
            // only an empty value.
            return value.Length == pattern.Length;
        }

        /// <summary>
        /// Case is ignored by default.
        /// </summary>
        public static bool Match(string value, string pattern)
        {
            return Match(value, pattern, false);
        }

        public static bool Matches(string value, string pattern)
        {
            return Matches(value, pattern, false);
        }

        public static bool Matches(string value, string pattern, bool caseSensitive)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            // Empty pieces are dropped, so "*.png;;*.jpg" yields two patterns. An empty pattern,
            // or one made only of ';', yields none and returns false.
            var splits = pattern.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var split in splits)
            {
                if (Match(value, split, caseSensitive))
                {
                    return true;
                }
            }

            return false;
        }
    }

}
