/*
 * Static, stateless byte-buffer helpers and null guards. BuffersAreIdentical compares arrays by
 * content, GetSubsetBytes checks a range before copying it out, and both CheckNotNull overloads
 * throw on null or hand the value back, so they can wrap an expression inline.
 */
using System;

namespace GooglePlayGames.OurUtils
{
    public static class Misc
    {
        /// <summary>
        /// Determines if the given buffers are identical.
        /// </summary>
        /// <returns><c>true</c> if both buffers hold the same bytes.</returns>
        /// <param name="a">The first buffer.</param>
        /// <param name="b">The second buffer.</param>
        public static bool BuffersAreIdentical(byte[] a, byte[] b)
        {
            // The same reference, including both null, counts as identical before any null or
            // length check.
            if (a == b)
            {
                return true;
            }

            // Exactly one side is null here, since both being null was caught above.
            if (a == null || b == null)
            {
                return false;
            }

            if (a.Length != b.Length)
            {
                return false;
            }

            // The lengths are equal here, so indexing b with a's bounds stays inside b. The first
            // differing byte ends the scan.
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Yields a portion of the specified byte array.
        /// </summary>
        /// <returns>The subset of the byte array.</returns>
        /// <param name="array">The source byte array.</param>
        /// <param name="offset">The offset into the array to start extracting bytes.</param>
        /// <param name="length">The length of the portion to yield.</param>
        public static byte[] GetSubsetBytes(byte[] array, int offset, int length)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            // The offset must point inside the array, so an empty array always throws here, even
            // when length is zero.
            if (offset < 0 || offset >= array.Length) 
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            // The subtraction avoids computing offset + length, which could overflow int. For
            // example, with Length 10 and offset 8, length may be at most 2.
            if (length < 0 || array.Length - offset < length)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            if (offset == 0 && length == array.Length)
            {
                // Asking for the whole range returns the caller's own array, not a copy, so writes
                // to the result also change the source.
                return array;
            }

            byte[] result = new byte[length];
            Array.Copy(array, offset, result, 0, length);
            return result;
        }

        /// <summary>
        /// Checks the value is not null.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="value">The value.</param>
        /// <typeparam name="T">The type parameter.</typeparam>
        /// <exception cref="System.ArgumentNullException">Thrown when value is null.</exception>
        public static T CheckNotNull<T>(T value)
        {
            // For a non-nullable value type T this comparison is never true, so only reference or
            // nullable types can throw.
            if (value == null)
            {
                throw new System.ArgumentNullException();
            }

            return value;
        }

        /// <summary>
        /// Checks the value is not null.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="value">The value.</param>
        /// <param name="paramName">Parameter name.</param>
        /// <typeparam name="T">The type parameter.</typeparam>
        /// <exception cref="System.ArgumentNullException">Thrown when value is null.</exception>
        public static T CheckNotNull<T>(T value, string paramName)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException(paramName);
            }

            return value;
        }

    }
}
