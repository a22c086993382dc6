/*
 * Names the three text font type codes, 0 to 2, as byte constants.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroFontType
    {
        public const byte Text_StrokeFont = 0;
        public const byte Text_TrueTypeFont = 1;
        public const byte Text_BarCode = 2;

    }
}
