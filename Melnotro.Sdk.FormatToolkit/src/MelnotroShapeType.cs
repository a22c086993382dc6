/*
 * Names pad shape codes 0 to 9 as byte constants.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroShapeType
    {
        public const byte NoShape = 0;
        public const byte Rounded = 1;
        public const byte Rectangular = 2;
        public const byte Octagonal = 3;
        public const byte CircleShape = 4;
        public const byte ArcShape = 5;
        public const byte Terminator = 6;
        public const byte RoundRectShape = 7;
        public const byte RotatedRectShape = 8;
        /// <summary>
        /// Rounded 1, RoundRectShape 7 and RoundedRectangular 9 are three separate codes despite
        /// similar names.
        /// </summary>
        public const byte RoundedRectangular = 9;

    }
}
