/*
 * Reads EUC-JP byte sequences, returning an order number for hiragana characters and, in one
 * overload, each character's byte length.
 */
namespace Ude.Core;

public class EUCJPContextAnalyser : JapaneseContextAnalyser
{
	private const byte HIRAGANA_FIRST_BYTE = 164;

	protected override int GetOrder(byte[] buf, int offset, out int charLen)
	{
		byte b = buf[offset];
		if (b == 142 || (b >= 161 && b <= 254))
		{
			charLen = 2;
		}
		else if (b == 143)
		{
			charLen = 3;
		}
		else
		{
			charLen = 1;
		}
		// Example: the bytes 164, 163 give order 2, and any other lead byte gives -1. The method
		// reads offset+1, so a second byte must exist.
		if (b == HIRAGANA_FIRST_BYTE)
		{
			byte b2 = buf[offset + 1];
			if (b2 >= 161 && b2 <= 243)
			{
				return b2 - 161;
			}
		}
		return -1;
	}

	protected override int GetOrder(byte[] buf, int offset)
	{
		if (buf[offset] == HIRAGANA_FIRST_BYTE)
		{
			byte b = buf[offset + 1];
			if (b >= 161 && b <= 243)
			{
				return b - 161;
			}
		}
		return -1;
	}
}
