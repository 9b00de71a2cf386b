/*
 * Recognises a fixed five-value marker in a stream of 16-bit words by shifting each new word into
 * a five-slot window and comparing the whole window with a constant key. The window is static, so
 * all callers share one stream position, and Clear empties it between streams.
 */
using System;


namespace SyvaVik.Sys.P
{
    internal static class PMemoryMarkerFinder
    {
        static private readonly ushort[] _sequenceKey;
        static private readonly ushort[] _sequence;

        const int SEQUENCE_LEN = 5;

        static PMemoryMarkerFinder()
        {
            _sequence= new ushort[SEQUENCE_LEN];
            _sequenceKey = new ushort[SEQUENCE_LEN];
            for (int i = 0; i < SEQUENCE_LEN; i++)
            { 
                _sequence[i]=0;
                _sequenceKey[i]=0;
            }
            _sequenceKey[0] = 0xffff;
            _sequenceKey[1] = 0xce31;
            _sequenceKey[2] = 0xde21;
            _sequenceKey[3] = 0xee11;
            _sequenceKey[4] = 0xfe01;
        }


        internal static void Clear()
        {
            for (int i = 0; i < SEQUENCE_LEN; i++) _sequence[i]=0;
        }

        /// <summary>
        /// The newest value goes to index 0, so _sequenceKey[4] must arrive first and
        /// _sequenceKey[0] last. The method returns true only on the call that completes the match.
        /// </summary>
        internal static bool InsertNewValue(UInt16 value)
        {
            
            bool ret = true;
            _sequence[4] = _sequence[3];
            _sequence[3] = _sequence[2];
            _sequence[2] = _sequence[1];
            _sequence[1] = _sequence[0];
            _sequence[0] = value;

            for (int i = 0; i < SEQUENCE_LEN; i++)
            {
                if (_sequence[i] != _sequenceKey[i]) ret = false;
            }

            return ret;
        }
    }
}
