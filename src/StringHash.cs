/*
 * Computes a 32-bit FNV-1a style hash of a string, XORing in each UTF-16 char before multiplying.
 */
#region Additional Namespaces

using System;

#endregion


sealed class StringHash
{
    // http://stackoverflow.com/questions/2636926/where-can-i-find-a-32bit-hashing-algorithm-thats-good-for-strings-and-has-no-co
    // Fowler / Noll / Vo (FNV) Hash
    internal static uint ComputeStringHash(string s)
    {
        // Null hashes to 0, while an empty string returns the starting value 2166136261.
        uint hash = 0;

        if (s != null)
        {
            hash = 2166136261;

            for (Int32 i = 0; i < s.Length; i++)
                hash = (s[i] ^ hash) * 16777619;
        }

        return (hash);
    }
}
