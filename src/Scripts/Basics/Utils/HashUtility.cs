using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Fast non-cryptographic hash over raw memory. Results depend on platform byte order, so they are
/// only stable across machines of the same endianness.
/// </summary>
public static class HashUtility
{
    //initialize primes
    private const ulong PRIME64_1 = 11400714785074694791UL;
    private const ulong PRIME64_2 = 14029467366897019727UL;
    private const ulong PRIME64_3 = 1609587929392839161UL;
    private const ulong PRIME64_4 = 9650029242287828579UL;
    private const ulong PRIME64_5 = 2870177450012600261UL;

    /// <summary>
    /// Converts string to a 32-bit hash.
    /// </summary>
    /// <param name="input">The input string.</param>
    /// <returns>Returns the 32-bit hash for the given input string.</returns>
    public static unsafe int Hash(string input)
    {
        // Hashes the UTF-16 code units, two bytes per char. A null string throws on input.Length.
        fixed (char* p = input)
        {
            // Keeps only the low 32 bits of the 64-bit hash.
            return (int)Bytes((byte*)p, input.Length * 2);
        }
    }

    /// <summary>
    /// Converts string to a 64-bit hash.
    /// </summary>
    /// <param name="input">The input string.</param>
    /// <returns>Returns the 64-bit hash for the given input string.</returns>
    public static unsafe long LongHash(string input)
    {
        fixed (char* p = input)
        {
            // Reinterprets the unsigned bits as signed, so the result can be negative.
            return (long)Bytes((byte*)p, input.Length * 2);
        }
    }

    /// <summary>
    /// Converts range of bytes into a 64-bit hash using provided seed.
    /// </summary>
    /// <param name="input">The pointer for the data on a file or the memory stream.</param>
    /// <param name="count">The amount of bytes to read.</param>
    /// <param name="seed">The seed for the given input string.</param>
    /// <returns>Returns the 64-bit hash for the given input byte array.</returns>
    public static unsafe ulong Bytes(byte* input, int count, ulong seed = 0)
    {
        ulong hash;
        byte* bEnd = input + count;

        // Inputs of 32 bytes or more go through four parallel lanes of 8 bytes each. Shorter
        // inputs skip straight to the tail steps.
        if (count >= 32)
        {
            byte* stop = bEnd - 32;

            ulong v1 = seed + PRIME64_1 + PRIME64_2;
            ulong v2 = seed + PRIME64_2;
            ulong v3 = seed;
            ulong v4 = seed - PRIME64_1;

            // Each pass consumes 32 bytes. Stopping at bEnd - 32 means a pass never reads past the
            // end. Example: 70 bytes gives two passes (64 bytes), a 4-byte step and two single
            // bytes.
            do
            {
                v1 += ((ulong*)input)[0] * PRIME64_2;
                input += 8;
                v2 += ((ulong*)input)[0] * PRIME64_2;
                input += 8;
                v3 += ((ulong*)input)[0] * PRIME64_2;
                input += 8;
                v4 += ((ulong*)input)[0] * PRIME64_2;
                input += 8;

                v1 = Rol31(v1);
                v2 = Rol31(v2);
                v3 = Rol31(v3);
                v4 = Rol31(v4);

                v1 *= PRIME64_1;
                v2 *= PRIME64_1;
                v3 *= PRIME64_1;
                v4 *= PRIME64_1;
            }
            while (input <= stop);

            // Merges the four lanes with different rotations, then folds each lane in again so
            // that every lane affects every bit.
            hash = Rol1(v1)
                 + Rol7(v2)
                 + Rol12(v3)
                 + Rol18(v4);

            v1 *= PRIME64_2;
            v1 = Rol31(v1);
            v1 *= PRIME64_1;
            hash ^= v1;
            hash = hash * PRIME64_1 + PRIME64_4;

            v2 *= PRIME64_2;
            v2 = Rol31(v2);
            v2 *= PRIME64_1;
            hash ^= v2;
            hash = hash * PRIME64_1 + PRIME64_4;

            v3 *= PRIME64_2;
            v3 = Rol31(v3);
            v3 *= PRIME64_1;
            hash ^= v3;
            hash = hash * PRIME64_1 + PRIME64_4;

            v4 *= PRIME64_2;
            v4 = Rol31(v4);
            v4 *= PRIME64_1;
            hash ^= v4;
            hash = hash * PRIME64_1 + PRIME64_4;
        }
        else
        {
            hash = seed + PRIME64_5;
        }

        // Mixes in the total length, so inputs that differ only in length hash differently.
        hash += (ulong)count;

        // The tail is consumed in 8-byte, then 4-byte, then 1-byte steps, and never reads at or
        // beyond bEnd.
        while (input + 8 <= bEnd)
        {
            ulong tempInput = *((ulong*)input);
            tempInput *= PRIME64_2;
            tempInput = Rol31(tempInput);
            tempInput *= PRIME64_1;
            hash ^= tempInput;
            hash = Rol27(hash) * PRIME64_1 + PRIME64_4;
            input += 8;
        }

        if (input + 4 <= bEnd)
        {
            hash ^= *((uint*)input) * PRIME64_1;
            hash = Rol23(hash) * PRIME64_2 + PRIME64_3;
            input += 4;
        }

        while (input < bEnd)
        {
            hash ^= (*input) * PRIME64_5;
            hash = Rol11(hash) * PRIME64_1;
            input++;
        }

        // Final avalanche so that nearby inputs spread across all output bits.
        hash ^= hash >> 33;
        hash *= PRIME64_2;
        hash ^= hash >> 29;
        hash *= PRIME64_3;
        hash ^= hash >> 32;

        return hash;
    }

    /// <summary>
    /// Rotates left. Each shift amount stays within 1..63, so no shift by 64 occurs.
    /// </summary>
    private static ulong Rol1(ulong x) { return (x << 1) | (x >> 63); }
    private static ulong Rol7(ulong x) { return (x << 7) | (x >> 57); }
    private static ulong Rol11(ulong x) { return (x << 11) | (x >> 53); }
    private static ulong Rol12(ulong x) { return (x << 12) | (x >> 52); }
    private static ulong Rol18(ulong x) { return (x << 18) | (x >> 46); }
    private static ulong Rol23(ulong x) { return (x << 23) | (x >> 41); }
    private static ulong Rol27(ulong x) { return (x << 27) | (x >> 37); }
    private static ulong Rol31(ulong x) { return (x << 31) | (x >> 33); }
}
