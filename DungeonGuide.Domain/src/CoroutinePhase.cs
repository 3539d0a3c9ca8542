/*
 * Turns an IEnumerator into an IEnumerable that forwards each Current and disposes the enumerator
 * when enumeration stops, even when it stops early.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DungeonGuide
{
    internal static class CoroutinePhase
    {
        public static IEnumerable<object> Forward(IEnumerator phase)
        {
            try
            {
                while (phase.MoveNext()) yield return phase.Current;
            }
            finally
            {
                (phase as IDisposable)?.Dispose();
            }
        }
    }
}
