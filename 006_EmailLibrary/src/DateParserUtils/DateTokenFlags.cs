/*
 * Byte-backed bit flags; each named value sets one distinct bit, so values combine with bitwise
 * OR.
 */
using System;

namespace DateParserUtils
{
    [Flags]
    internal enum DateTokenFlags : byte
    {
        None = 0,
        NonNumeric = 1,
        NonWeekday = 2,
        NonMonth = 4,
        NonTime = 8,
        NonAlphaZone = 16,
        NonNumericZone = 32,
        HasColon = 64,
        HasSign = 128
    }
}
