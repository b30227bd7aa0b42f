/*
 * Describes one bit field inside a packed 16-bit or 32-bit value by its size and offset. It reads,
 * writes and compares that field without disturbing the other bits, so layouts with separate
 * offsets can share one pack.
 */
using System;
using Mimenia.SDK;
using JetBrains.Annotations;
using UnityEngine;

public struct PackedLayoutPosition_USHORT
{
    private readonly Int32 maxValue;
    private readonly Byte bitOffset;
    private readonly UInt16 maskSelect;

    /// <summary>
    /// Size 3 at offset 4 gives maxValue 7 and maskSelect 0x0070; the shift is done in int, and the
    /// cast keeps the low 16 bits.
    /// </summary>
    public PackedLayoutPosition_USHORT(Byte _bitSize, Byte _bitOffset)
    {
        maxValue = (1 << _bitSize) - 1;
        bitOffset = _bitOffset;
        maskSelect = (UInt16)(~(UInt16.MaxValue << _bitSize) << bitOffset);
    }

    /// <summary>
    /// Clears the field, then writes the value: with that layout, Set(0xFFFF, 2) gives 0xFF8F |
    /// 0x0020 = 0xFFAF. Values above maxValue throw.
    /// </summary>
    public UInt16 Set(UInt16 _pack, UInt16 _value)
    {
        if (_value > maxValue)
            throw new ArgumentOutOfRangeException("_value", "Maximum value is " + maxValue);
        return (UInt16)((_pack & ~maskSelect) | (_value << bitOffset));
    }

    public UInt16 Set(UInt16 _pack, Boolean _value)
    {
        return Set(_pack, (UInt16)(_value ? 1 : 0));
    }

    public UInt16 Get(UInt16 _pack)
    {
        return (UInt16)((_pack & maskSelect) >> bitOffset);
    }

    /// <summary>
    /// True when both packs hold the same value in this field, whatever their other bits.
    /// </summary>
    public Boolean Compare(UInt16 _pack1, UInt16 _pack2)
    {
        return Get(_pack1) == Get(_pack2);
    }
}

/// <summary>
/// The same layout for 32-bit packs.
/// </summary>
public struct PackedLayoutPosition_UINT
{
    private readonly Int32 maxValue;
    private readonly Byte bitOffset;
    private readonly UInt32 maskSelect;

    /// <summary>
    /// Same mask arithmetic done in 32 bits, so no narrowing cast is needed.
    /// </summary>
    public PackedLayoutPosition_UINT(Byte _bitSize, Byte _bitOffset)
    {
        maxValue = (1 << _bitSize) - 1;
        bitOffset = _bitOffset;
        maskSelect = (~(UInt32.MaxValue << _bitSize)) << bitOffset;
    }

    public UInt32 Set(UInt32 _pack, UInt32 _value)
    {
        if (_value > maxValue)
            throw new ArgumentOutOfRangeException("_value", "Maximum value is " + maxValue);
        return (_pack & ~maskSelect) | (_value << bitOffset);
    }

    public UInt32 Set(UInt32 _pack, Boolean _value)
    {
        return Set(_pack, (UInt32)(_value ? 1 : 0));
    }

    public UInt32 Get(UInt32 _pack)
    {
        return (_pack & maskSelect) >> bitOffset;
    }

    public Boolean Compare(UInt32 _pack1, UInt32 _pack2)
    {
        return Get(_pack1) == Get(_pack2);
    }
}
