/*
 * Names the two barcode render mode codes, 0 and 1, as byte constants.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroBarcodeRenderMode
    {
        public const byte Render_ByMinWidth = 0;
        public const byte Render_ByFullWidth = 1;
    }
}
