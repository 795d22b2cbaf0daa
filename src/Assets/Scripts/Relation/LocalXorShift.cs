/// <summary>
/// Marsaglia's xorshift (32 bit): a small, repeatable sequence from a seed (MetaBinary masks its contents with it).
/// </summary>
public class LocalXorShift {

	private uint x;

	public LocalXorShift(int seed) {
		x = (uint)seed;
		if (x == 0) {
			x = 2463534242u; // the sequence never leaves 0
		}
	}

	public int Next() {
		x ^= x << 13;
		x ^= x >> 17;
		x ^= x << 5;
		return (int)x;
	}
}
