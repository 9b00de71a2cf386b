/*
 * Turns one frame of four raw readings per foot switch into one 16-bit code each for switches A
 * and B. Each reading is inverted against 0xff. If its transducer is enabled, it is then compared
 * with that transducer's threshold. The selected protocol decides how active transducers combine:
 * Full Foot collapses any activity into one code, Half Foot separates T from the rest, and Quarter
 * Foot gives each transducer its own weight so every combination sums to a distinct code.
 */
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.P
{
    internal static class PFootSwChannelsEncoder
    {
        /// <summary>
        /// Only indices 0 to 3 of each sample array are read, in the order A, 1, 5, T. An array
        /// with fewer than four elements throws IndexOutOfRangeException.
        /// </summary>
        internal static void Encode(short[] footSwASamples, short[] footSwBSamples, out short footSwAEncodedData,
            out short footSwBEncodedData, ICaptureConfiguration captureConfiguration)
        {
            var span = footSwASamples;
            var span1 = footSwBSamples;

            // Readings are inverted so a lower raw value gives a higher level: raw 0x20 becomes
            // 0xDF (223), and raw 0xff becomes 0, which cannot exceed a non-negative threshold.
            // Raw values above 0xff come out negative.
            var ASensorA = (short)(0xff - span[0]);
            var ASensor1 = (short)(0xff - span[1]);
            var ASensor5 = (short)(0xff - span[2]);
            var ASensorT = (short)(0xff - span[3]);

            var BSensorA = (short)(0xff - span1[0]);
            var BSensor1 = (short)(0xff - span1[1]);
            var BSensor5 = (short)(0xff - span1[2]);
            var BSensorT = (short)(0xff - span1[3]);



            // Zero means no active transducer. It is also what both outputs keep when
            // FootSwProtocol matches none of the three cases below, since the switch has no
            // default.
            footSwAEncodedData = 0;
            footSwBEncodedData = 0;

            switch (captureConfiguration.FootSwProtocol)
            {
                // Every enabled transducer above its threshold ORs the same 0x5555 into its
                // switch's code. One active transducer and four active ones therefore give the
                // identical 0x5555, and only whether any is active can be read back.
                case Common.Definitions.FootSwProtocol.FullFoot:
                    if (captureConfiguration.FootSwATransducerEnabled.T_A)
                    {
                        if (ASensorA > captureConfiguration.FootSwATransducerThreshold.T_A) footSwAEncodedData |= 0x5555;
                    }
                    if (captureConfiguration.FootSwATransducerEnabled.T_1)
                    {
                        if (ASensor1 > captureConfiguration.FootSwATransducerThreshold.T_1) footSwAEncodedData |= 0x5555;
                    }
                    if (captureConfiguration.FootSwATransducerEnabled.T_5)
                    {
                        if (ASensor5 > captureConfiguration.FootSwATransducerThreshold.T_5) footSwAEncodedData |= 0x5555;
                    }
                    if (captureConfiguration.FootSwATransducerEnabled.T_T)
                    {
                        if (ASensorT > captureConfiguration.FootSwATransducerThreshold.T_T) footSwAEncodedData |= 0x5555;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_A)
                    {
                        if (BSensorA > captureConfiguration.FootSwBTransducerThreshold.T_A) footSwBEncodedData |= 0x5555;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_1)
                    {
                        if (BSensor1 > captureConfiguration.FootSwBTransducerThreshold.T_1) footSwBEncodedData |= 0x5555;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_5)
                    {
                        if (BSensor5 > captureConfiguration.FootSwBTransducerThreshold.T_5) footSwBEncodedData |= 0x5555;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_T)
                    {
                        if (BSensorT > captureConfiguration.FootSwBTransducerThreshold.T_T) footSwBEncodedData |= 0x5555;
                    }
                    break;
                // A, 1 and 5 share the OR pattern 0x38F6, so they cannot be told apart from each
                // other, while T is added instead of ORed.
                case Common.Definitions.FootSwProtocol.HalfFoot:
                    if (captureConfiguration.FootSwATransducerEnabled.T_A)
                    {
                        if (ASensorA > captureConfiguration.FootSwATransducerThreshold.T_A) footSwAEncodedData |= 0x38F6;
                    }
                    if (captureConfiguration.FootSwATransducerEnabled.T_1)
                    {
                        if (ASensor1 > captureConfiguration.FootSwATransducerThreshold.T_1) footSwAEncodedData |= 0x38F6;
                    }
                    if (captureConfiguration.FootSwATransducerEnabled.T_5)
                    {
                        if (ASensor5 > captureConfiguration.FootSwATransducerThreshold.T_5) footSwAEncodedData |= 0x38F6;
                    }
                    if (captureConfiguration.FootSwATransducerEnabled.T_T)
                    {
                        // T is tested last and added. T alone gives 0x1C5F, and T with any of A, 1
                        // or 5 gives 0x38F6 + 0x1C5F = 0x5555, the Full Foot value. Moving this
                        // check before the OR checks would change that case, because 0x1C5F |
                        // 0x38F6 is 0x3CFF.
                        if (ASensorT > captureConfiguration.FootSwATransducerThreshold.T_T) footSwAEncodedData += 0x1C5F;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_A)
                    {
                        if (BSensorA > captureConfiguration.FootSwBTransducerThreshold.T_A) footSwBEncodedData |= 0x38F6;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_1)
                    {
                        if (BSensor1 > captureConfiguration.FootSwBTransducerThreshold.T_1) footSwBEncodedData |= 0x38F6;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_5)
                    {
                        if (BSensor5 > captureConfiguration.FootSwBTransducerThreshold.T_5) footSwBEncodedData |= 0x38F6;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_T)
                    {
                        if (BSensorT > captureConfiguration.FootSwBTransducerThreshold.T_T) footSwBEncodedData += 0x1C5F;
                    }
                    break;
                // Each weight here exceeds the sum of all the smaller ones, so every subset of
                // active transducers gives a distinct sum. For example, A and 1 give 0x4444, and
                // all four give 0x5555. That is the largest possible value, and it fits in a short
                // without overflow.
                case Common.Definitions.FootSwProtocol.QuarterFoot:
                    if (captureConfiguration.FootSwATransducerEnabled.T_A)
                    {
                        if (ASensorA > captureConfiguration.FootSwATransducerThreshold.T_A) footSwAEncodedData += 0x2D81;
                    }
                    if (captureConfiguration.FootSwATransducerEnabled.T_1)
                    {
                        if (ASensor1 > captureConfiguration.FootSwATransducerThreshold.T_1) footSwAEncodedData += 0x16C3;
                    }
                    if (captureConfiguration.FootSwATransducerEnabled.T_5)
                    {
                        if (ASensor5 > captureConfiguration.FootSwATransducerThreshold.T_5) footSwAEncodedData += 0xB5F;
                    }
                    if (captureConfiguration.FootSwATransducerEnabled.T_T)
                    {
                        if (ASensorT > captureConfiguration.FootSwATransducerThreshold.T_T) footSwAEncodedData += 0x5B2;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_A)
                    {
                        // Switch B uses the same four weights as switch A, so equal activity on
                        // both switches yields equal codes.
                        if (BSensorA > captureConfiguration.FootSwBTransducerThreshold.T_A) footSwBEncodedData += 0x2D81;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_1)
                    {
                        if (BSensor1 > captureConfiguration.FootSwBTransducerThreshold.T_1) footSwBEncodedData += 0x16C3;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_5)
                    {
                        if (BSensor5 > captureConfiguration.FootSwBTransducerThreshold.T_5) footSwBEncodedData += 0xB5F;
                    }
                    if (captureConfiguration.FootSwBTransducerEnabled.T_T)
                    {
                        if (BSensorT > captureConfiguration.FootSwBTransducerThreshold.T_T) footSwBEncodedData += 0x5B2;
                    }
                    break;
            }

        }
    }
}
