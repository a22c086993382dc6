/*
 * Names the two barcode kind codes, 0 and 1, as byte constants.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroBarcodeKind
    {
        public const byte Barcode39 = 0;
        public const byte BarCode128 = 1;
    }
}
