/*
 * Names text autoposition codes: 0 manual, 1 to 9 positions.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroTextAutoposition
    {
        // Manual
        public const byte AutoPos_Manual = 0;

        // Left-justified autopositions
        public const byte AutoPos_TopLeft = 1;
        public const byte AutoPos_CenterLeft = 2;
        public const byte AutoPos_BottomLeft = 3;

        // Center-justified autopositions
        public const byte AutoPos_TopCenter = 4;
        public const byte AutoPos_CenterCenter = 5;
        public const byte AutoPos_BottomCenter = 6;

        // Right-justified autopositions
        public const byte AutoPos_TopRight = 7;
        public const byte AutoPos_CenterRight = 8;
        /// <summary>
        /// Grid codes follow 3 × column + row + 1, with column 0 left, 1 center, 2 right and row 0
        /// top, 1 center, 2 bottom; BottomRight is 3×2+2+1 = 9.
        /// </summary>
        public const byte AutoPos_BottomRight = 9;

    }
}
