/*
 * Turns two foot-switch channels, A and B, of four raw samples each into one encoded short per
 * channel. It does this by comparing the inverted samples against per-sensor thresholds from the
 * capture configuration. The configured protocol decides how sensors that pass combine: full mode
 * gives one fixed value, half mode pairs a shared A/1/5 value with an added T part, and quarter
 * mode adds a separate weight per sensor. Each channel is worked out independently.
 */
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.X
{
    static class XFootSwChannelsEncoder
    {
        
        /// <summary>
        /// Both arrays need at least four elements, in the order A, 1, 5, T, or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static void Encode(short[] footSwASamples, short[] footSwBSamples, 
                                        out short footSwAEncodedData,
                                        out short footSwBEncodedData,
                                        ICaptureConfiguration captureConfiguration)
        {
            // Samples are inverted against 255, so a lower raw reading gives a larger value: a
            // sample of 55 becomes 200, and a sample of 255 becomes 0.
            short footSwAValueA = (short)(255 - footSwASamples[0]);
            short footSwAValue1 = (short)(255 - footSwASamples[1]);
            short footSwAValue5 = (short)(255 - footSwASamples[2]);
            short footSwAValueT = (short)(255 - footSwASamples[3]);
            short footSwBValueA = (short)(255 - footSwBSamples[0]);
            short footSwBValue1 = (short)(255 - footSwBSamples[1]);
            short footSwBValue5 = (short)(255 - footSwBSamples[2]);
            short footSwBValueT = (short)(255 - footSwBSamples[3]);

            // Zero is the result kept when no enabled sensor passes its threshold or the protocol
            // matches no case, and C# needs both outs assigned on every path.
            footSwAEncodedData = 0;
            footSwBEncodedData = 0;

            switch (captureConfiguration.FootSwProtocol)
            {
                // Any enabled sensor strictly above its threshold assigns 0x5555, so one hit and
                // four hits encode alike; a value equal to the threshold does not count.
                case FootSwProtocol.FullFoot:
                    if (captureConfiguration.FootSwATransducerEnabled.T_A)
                        if (footSwAValueA > captureConfiguration.FootSwATransducerThreshold.T_A)
                            footSwAEncodedData = 0x5555;
                    if (captureConfiguration.FootSwATransducerEnabled.T_1)
                        if (footSwAValue1 > captureConfiguration.FootSwATransducerThreshold.T_1)
                            footSwAEncodedData = 0x5555;
                    if (captureConfiguration.FootSwATransducerEnabled.T_5)
                        if (footSwAValue5 > captureConfiguration.FootSwATransducerThreshold.T_5)
                            footSwAEncodedData = 0x5555;
                    if (captureConfiguration.FootSwATransducerEnabled.T_T)
                        if (footSwAValueT > captureConfiguration.FootSwATransducerThreshold.T_T)
                            footSwAEncodedData = 0x5555;

                    // Channel B repeats the test with its own flags and thresholds and never
                    // touches channel A's result.
                    if (captureConfiguration.FootSwBTransducerEnabled.T_A)
                        if (footSwBValueA > captureConfiguration.FootSwBTransducerThreshold.T_A)
                            footSwBEncodedData = 0x5555;
                    if (captureConfiguration.FootSwBTransducerEnabled.T_1)
                        if (footSwBValue1 > captureConfiguration.FootSwBTransducerThreshold.T_1)
                            footSwBEncodedData = 0x5555;
                    if (captureConfiguration.FootSwBTransducerEnabled.T_5)
                        if (footSwBValue5 > captureConfiguration.FootSwBTransducerThreshold.T_5)
                            footSwBEncodedData = 0x5555;
                    if (captureConfiguration.FootSwBTransducerEnabled.T_T)
                        if (footSwBValueT > captureConfiguration.FootSwBTransducerThreshold.T_T)
                            footSwBEncodedData = 0x5555;
                    break;

                // A, 1 and 5 assign 0x38f6 rather than add to it, so any number of them gives the
                // same value. Only T gives 0x1c5f, and any of A/1/5 together with T gives 0x38f6 +
                // 0x1c5f = 0x5555.
                case FootSwProtocol.HalfFoot:
                    if (captureConfiguration.FootSwATransducerEnabled.T_A)
                        if (footSwAValueA > captureConfiguration.FootSwATransducerThreshold.T_A)
                            footSwAEncodedData = 0x38f6;
                    if (captureConfiguration.FootSwATransducerEnabled.T_1)
                        if (footSwAValue1 > captureConfiguration.FootSwATransducerThreshold.T_1)
                            footSwAEncodedData = 0x38f6;
                    if (captureConfiguration.FootSwATransducerEnabled.T_5)
                        if (footSwAValue5 > captureConfiguration.FootSwATransducerThreshold.T_5)
                            footSwAEncodedData = 0x38f6;
                    // T must stay after the A, 1 and 5 tests, because if it were earlier a later
                    // assignment of 0x38f6 would wipe out its added part.
                    if (captureConfiguration.FootSwATransducerEnabled.T_T)
                        if (footSwAValueT > captureConfiguration.FootSwATransducerThreshold.T_T)
                            footSwAEncodedData = (short)(footSwAEncodedData + 0x1c5f);

                    if (captureConfiguration.FootSwBTransducerEnabled.T_A)
                        if (footSwBValueA > captureConfiguration.FootSwBTransducerThreshold.T_A)
                            footSwBEncodedData = 0x38f6;
                    if (captureConfiguration.FootSwBTransducerEnabled.T_1)
                        if (footSwBValue1 > captureConfiguration.FootSwBTransducerThreshold.T_1)
                            footSwBEncodedData = 0x38f6;
                    if (captureConfiguration.FootSwBTransducerEnabled.T_5)
                        if (footSwBValue5 > captureConfiguration.FootSwBTransducerThreshold.T_5)
                            footSwBEncodedData = 0x38f6;
                    if (captureConfiguration.FootSwBTransducerEnabled.T_T)
                        if (footSwBValueT > captureConfiguration.FootSwBTransducerThreshold.T_T)
                            footSwBEncodedData = (short)(footSwBEncodedData + 0x1c5f);
                    break;

                // Each weight exceeds the sum of all smaller ones, so every set of firing sensors
                // gives a distinct total. With all four, 0x2d81 + 0x16c3 = 0x4444, plus 0x0b5f =
                // 0x4fa3, plus 0x05b2 = 0x5555, the same top value as the other modes and below
                // short.MaxValue, so the casts never wrap.
                case FootSwProtocol.QuarterFoot:
                    if (captureConfiguration.FootSwATransducerEnabled.T_A)
                        if (footSwAValueA > captureConfiguration.FootSwATransducerThreshold.T_A)
                            footSwAEncodedData = (short)(footSwAEncodedData + 0x2d81);
                    if (captureConfiguration.FootSwATransducerEnabled.T_1)
                        if (footSwAValue1 > captureConfiguration.FootSwATransducerThreshold.T_1)
                            footSwAEncodedData = (short)(footSwAEncodedData + 0x16c3);
                    if (captureConfiguration.FootSwATransducerEnabled.T_5)
                        if (footSwAValue5 > captureConfiguration.FootSwATransducerThreshold.T_5)
                            footSwAEncodedData = (short)(footSwAEncodedData + 0x0b5f);
                    if (captureConfiguration.FootSwATransducerEnabled.T_T)
                        if (footSwAValueT > captureConfiguration.FootSwATransducerThreshold.T_T)
                            footSwAEncodedData = (short)(footSwAEncodedData + 0x05b2);

                    if (captureConfiguration.FootSwBTransducerEnabled.T_A)
                        if (footSwBValueA > captureConfiguration.FootSwBTransducerThreshold.T_A)
                            footSwBEncodedData = (short)(footSwBEncodedData + 0x2d81);
                    if (captureConfiguration.FootSwBTransducerEnabled.T_1)
                        if (footSwBValue1 > captureConfiguration.FootSwBTransducerThreshold.T_1)
                            footSwBEncodedData = (short)(footSwBEncodedData + 0x16c3);
                    if (captureConfiguration.FootSwBTransducerEnabled.T_5)
                        if (footSwBValue5 > captureConfiguration.FootSwBTransducerThreshold.T_5)
                            footSwBEncodedData = (short)(footSwBEncodedData + 0x0b5f);
                    if (captureConfiguration.FootSwBTransducerEnabled.T_T)
                        if (footSwBValueT > captureConfiguration.FootSwBTransducerThreshold.T_T)
                            footSwBEncodedData = (short)(footSwBEncodedData + 0x05b2);
                    break;
            }
        }



    }
}
