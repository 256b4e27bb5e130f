/*
 * Bit flags for thumbnail requests; combine them with OR, e.g. BiggerSizeOk | IconOnly is 0x05.
 */
using ElreRo.Common.Entities;
using System;

namespace ElreRo.Helpers
{
    [Flags]
    public enum ThumbnailOptions
    {
        None = 0x00,
        BiggerSizeOk = 0x01,
        InMemoryOnly = 0x02,
        IconOnly = 0x04,
        ThumbnailOnly = 0x08,
        InCacheOnly = 0x10
    }
}
