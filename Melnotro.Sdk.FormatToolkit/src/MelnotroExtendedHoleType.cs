/*
 * Names the three extended hole type codes, 0 to 2, as byte constants.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroExtendedHoleType
    {
        public const byte RoundHole = 0;
        public const byte SquareHole = 1;
        public const byte SlotHole = 2;
    }
}
