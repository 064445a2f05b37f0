/// <summary>
/// Extension methods that treat an int[] as a packed bit set, with bit k stored in element k / 32
/// at position k % 32, plus the same set, clear, toggle and test operations on a single int.
/// </summary>
public static class BitArray
{
	public static void SetBit(this int[] A, int k, bool set)
	{
	    if (set)
	    {
		    // Example: k = 37 touches A[1] with the mask 1 << 5; bit 31 of an element is its sign
		    // bit.
		    A[k / 32] |= (1 << (k % 32));
	    }
	    else
	    {
		    A[k / 32] &= (~(1 << (k % 32)));
	    }
	}
	
	public static void SetBit(this int[] A, int k)
	{
		A[k / 32] |= (1 << (k % 32));
	}
	
	public static void ClearBit(this int[] A, int k)
	{
		A[k / 32] &= (~(1 << (k % 32)));
	}
	
	public static void ToggleBit(this int[] A, int k)
	{
		A[k / 32] ^= (1 << (k % 32));
	}
	
	public static bool GetBit(this int[] A, int k)
	{
		return ((A[k / 32] & (1 << (k % 32))) != 0) ;
	}

	public static int SetBit(this int A, int k, bool set)
	{
		if (!set)
		{
			// The int overloads return the changed value and leave the caller's variable alone
			// unless the result is assigned; C# masks the shift count to its low five bits, so k =
			// 32 acts like k = 0.
			return A & ~(1 << k);
		}

		return A | (1 << k);
	}

	public static int SetBit(this int A, int k)
	{
		return A |= (1 << k);
	}
	
	public static int ClearBit(this int A, int k)
	{
		return A &= ~(1 << k);
	}
	
	public static int ToggleBit(this int A, int k)
	{
		return A ^= (1 << k);
	}
	
	public static bool GetBit(this int A, int k)
	{
	    return ((A & (1 << k)) != 0) ;
	}
}
