using System;

namespace DalviDex.Core.Protocol
{
    public enum PixelCorner
    {
        TopLeft,
        TopRight
    }

    /// <summary>
    /// Где на экране читаются пиксели сигнала.
    /// </summary>
    public static class PixelLayout
    {
        public const int CellSize = 3;

        /// <summary>
        /// Угол по имени; всё, кроме TopLeft, — правый верхний угол.
        /// </summary>
        public static PixelCorner Parse(string name)
        {
            // Null, empty or any unrecognised name gives TopRight.
            return string.Equals(name, "TopLeft", StringComparison.OrdinalIgnoreCase)
                ? PixelCorner.TopLeft : PixelCorner.TopRight;
        }

        /// <summary>Границы по X (3 px) для выборки в выбранном углу.</summary>
        public static void SampleX(PixelCorner corner, int clientWidth, out int x0, out int x1)
        {
            // For a client 1920 pixels wide, the right corner gives x0 = 1915 and x1 = 1918.
            if (corner == PixelCorner.TopLeft) { x0 = 1; x1 = 4; }
            else { x0 = clientWidth - 5; x1 = clientWidth - 2; }
        }
    }

    public static class PixelProtocol
    {
        public const byte Seed = 42;

        public static byte[] Encode(PixelFrame f)
        {
            // Example: Seed 42, Counter 1 and SpellCode 5 give c1 = 46.
            byte c1 = (byte)(Seed ^ f.Counter ^ f.SpellCode);
            byte c2 = (byte)(Seed ^ f.TargetCode ^ f.SpecialCode);
            // The byte order must match the indices TryDecode reads: check bytes first, then
            // payload.
            return new[] { c1, c2, f.Counter, f.TargetCode, f.SpellCode, f.SpecialCode };
        }

        /// <summary>
        /// Разбирает 6 байт двух пикселей. <see cref="FrameStatus.Ok"/> —
        /// контрольные байты сошлись, иначе <see cref="FrameStatus.CrcError"/>.
        /// </summary>
        public static FrameStatus TryDecode(byte[] rgb, out PixelFrame frame)
        {
            // Bytes past the sixth are ignored.
            if (rgb == null || rgb.Length < 6)
                throw new ArgumentException("Нужно 6 байт.", "rgb");

            // The frame is filled even when the check then fails.
            frame = new PixelFrame
            {
                Counter = rgb[2],
                TargetCode = rgb[3],
                SpellCode = rgb[4],
                SpecialCode = rgb[5],
            };
            byte c1 = (byte)(Seed ^ rgb[2] ^ rgb[4]);
            byte c2 = (byte)(Seed ^ rgb[3] ^ rgb[5]);
            // A change to any single byte breaks a check. The same bit flipped in both payload
            // bytes of a pair leaves its check unchanged.
            if (c1 != rgb[0] || c2 != rgb[1])
                return FrameStatus.CrcError;
            return FrameStatus.Ok;
        }
    }
}
