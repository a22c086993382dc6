/*
 * Names the three daisy-chain style codes, 0 to 2, as byte constants.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroDaisyChainStyle
    {
        public const byte DaisyChainLoad = 0;
        public const byte DaisyChainTerminator = 1;
        public const byte DaisyChainSource = 2;
    }
}
