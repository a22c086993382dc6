/*
 * Names PCB primitive kind codes as bytes: 1 to 6 in order, then 12; 0 and 7 to 11 have no name
 * here.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroPrimitiveType
    {
        public const byte ArcObject = 1;
        public const byte PadObject = 2;
        public const byte ViaObject = 3;
        public const byte TrackObject = 4;
        public const byte TextObject = 5;
        public const byte FillObject = 6;
        public const byte ComponentBodyObject = 12;
    };
}
