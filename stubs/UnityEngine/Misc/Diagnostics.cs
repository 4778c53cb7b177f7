// Stand-in for UnityEngine.Profiling, UnityEngine.Assertions, MissingComponentException and the
// namespaces UnityEngine.Playables and UnityEngine.Animations that scripts import (Unity engine).
using System;

namespace UnityEngine
{
    public class MissingComponentException : Exception
    {
        public MissingComponentException(string message)
            : base(message)
        {
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }

        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);

        /// <summary>
        /// Reserved memory is the same managed heap figure as allocated memory here, and unused
        /// reserved memory is fixed at zero; Unity reports engine memory.
        /// </summary>
        public static long GetTotalReservedMemoryLong() => GC.GetTotalMemory(false);

        public static long GetTotalUnusedReservedMemoryLong() => 0L;
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message)
            : base(message)
        {
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }
}

namespace UnityEngine.Animations
{
    [Flags]
    public enum Axis
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4
    }
}
