using System;

namespace DalviDex.Core.Protocol
{
    [Flags]
    public enum KeyModifiers
    {
        None = 0,
        Ctrl = 1,
        Shift = 2,
        Alt = 4
    }

    /// <summary>Кадр сигнала: счётчик и коды цели, заклинания и особого действия.</summary>
    public struct PixelFrame
    {
        public byte Counter;
        public byte TargetCode;
        public byte SpellCode;
        public byte SpecialCode;
    }

    public enum FrameStatus
    {
        Ok,
        CrcError
    }
}
