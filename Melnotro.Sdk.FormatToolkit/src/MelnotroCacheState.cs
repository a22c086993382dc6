/*
 * Names the three cache state codes, 0 to 2, as byte constants.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroCacheState
    {
        public const byte CacheInvalid = 0;
        public const byte CacheValid = 1;
        public const byte CacheManual = 2;
    }
}
