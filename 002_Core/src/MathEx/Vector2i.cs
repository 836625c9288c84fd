/*
 * Mutable integer pair with X and Y properties; Zero builds a fresh (0, 0) value on every access.
 */
namespace Core.MathEx
{
    public struct Vector2i
    {
        private int _x;
        private int _y;

        public Vector2i(int x, int y)
        {
            _x = x;
            _y = y;
        }
        
        public int X { get { return _x; } set { _x = value; } }
        public int Y { get { return _y; } set { _y = value; } }

        public static Vector2i Zero { get { return new Vector2i(0, 0); } }
    }
}
