/*
 * Holds a float comparison tolerance and the largest float value, named as infinity.
 */
namespace Core.MathEx
{
    public class Constants
    {
        public const float Epsilon = 0.00001f;
        public const float Infinite = float.MaxValue;
    }
}
