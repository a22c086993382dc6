/*
 * Names the three plane connection style codes, 0 to 2, as byte constants.
 */
namespace Melnotro.Sdk.FormatToolkit
{
    public class MelnotroPlaneConnectionStyle
    {
        public const byte PlaneNoConnect = 0;
        public const byte PlaneReliefConnect = 1;
        public const byte PlaneDirectConnect = 2;
    }
}
