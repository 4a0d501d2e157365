// Stands in for the CLZF2 add-on: decompression of raw LZF data (the liblzf block format), as
// ResourceDB reads the compressed game data.
using System;

public static class CLZF2
{
	// Control byte c < 32: c + 1 literal bytes follow. Otherwise a back reference: length c >> 5
	// (7 means one more length byte is added), plus 2; offset ((c & 31) << 8) + next byte + 1 back.
	public static byte[] Decompress(byte[] input)
	{
		var o = new byte[Math.Max(64, input.Length * 2)];
		int ip = 0, op = 0;
		while (ip < input.Length)
		{
			int c = input[ip++];
			if (c < 32)
			{
				c++;
				if (ip + c > input.Length) throw new FormatException("LZF: literal run past the end");
				Grow(ref o, op + c);
				Buffer.BlockCopy(input, ip, o, op, c);
				ip += c; op += c;
			}
			else
			{
				int len = c >> 5;
				if (len == 7) len += input[ip++];
				int r = op - ((c & 31) << 8) - input[ip++] - 1;
				if (r < 0) throw new FormatException("LZF: back reference before the start");
				len += 2;
				Grow(ref o, op + len);
				for (int k = 0; k < len; k++) o[op++] = o[r++];
			}
		}
		Array.Resize(ref o, op);
		return o;
	}

	static void Grow(ref byte[] o, int need)
	{
		if (need > o.Length) Array.Resize(ref o, Math.Max(need, o.Length * 2));
	}
}
