/*
 * Names the three pad mode codes, 0 to 2, as byte constants.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroPadMode
    {
        public const byte PadMode_Simple = 0;
        public const byte PadMode_LocalStack = 1;
        public const byte PadMode_ExternalStack = 2;
    }
}
