/*
 * Holds one suggestion string per DeviceError value, in an array indexed by the error's integer
 * value. A static constructor sets every slot to an empty string, so lookups return an empty
 * string and never null. Codes at or above the value count also yield an empty string instead of
 * an index error.
 */
using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    internal static class ErrorCodeHelper
    {
        /// <summary>
        /// Sized from the number of DeviceError members, which assumes their values run 0 to count
        /// minus 1 so each one has a slot.
        /// </summary>
        static private readonly String[] _errorCodeSuggestionTable = new String[Enum.GetValues(typeof(DeviceError)).Length];

        static ErrorCodeHelper()
        {
            for (int i = 0; i < Enum.GetValues(typeof(DeviceError)).Length; i++)
            {
                _errorCodeSuggestionTable[i] = "";
            }
        }

        internal static string ErrorCodeToSuggestionString(DeviceError errorCode)
        {
            // The comparison casts the member count to DeviceError; with 10 members, code 12 takes
            // the else branch and returns an empty string.
            if (errorCode < (DeviceError)Enum.GetValues(typeof(DeviceError)).Length)
            {
                return _errorCodeSuggestionTable[(int)errorCode];
            }
            else
            {
                //If the error code is not between the available values, return an empty string
                return "";
            }
        }
    }
}
