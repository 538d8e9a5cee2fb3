/*
 * Byte-array helpers: Slice copies a range into a new array, and Init sets every element to one
 * value.
 */
using System;

namespace Kit_Studio_2021
{
    public static class Extensions
    {
        /// <summary>
        /// A copy of length bytes from start.
        /// </summary>
        public static byte[] Slice(this byte[] source, int start, int length)
        {
            // Buffer.BlockCopy throws when start plus length runs past the end of source.
            byte[] result = new byte[length];
            Buffer.BlockCopy(source, start, result, 0, length);
            return result;
        }

        public static void Init(this byte[] array, byte value)
        {
            for (int i = 0; i < array.Length; i++)
                array[i] = value;
        }
    }
}
