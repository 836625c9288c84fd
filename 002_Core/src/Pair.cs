/*
 * A mutable value pair holding two public fields of independent types, both set by the
 * constructor.
 */
namespace Core
{
	public struct Pair<FIRST, SECOND>
	{
		public FIRST	First;
		public SECOND	Second;

		public Pair(FIRST f, SECOND s)
		{
			First = f;
			Second = s;
		}
	};
}
