using System.Collections.Generic;

namespace RaccoonCore.Hyphenator
{
	/// <summary>
	/// The levels of one Liang-style pattern: Levels[j] is the level of the gap before the j-th
	/// letter of the pattern, and the last one is the gap after its last letter. Odd levels allow
	/// a break, even levels forbid it, and the higher level wins.
	/// </summary>
	public class HyphenItem
	{
		public HyphenItem(int[] levels)
		{
			Levels = levels;
		}

		public int[] Levels { get; private set; }

		/// <summary>
		/// Raises the word's gap levels with this pattern's levels, the pattern's first letter
		/// being the word's character at index.
		/// </summary>
		public void Apply(List<int> levels, int index)
		{
			for (int i = 0; i < Levels.Length; i++)
			{
				if (Levels[i] > levels[index + i])
					levels[index + i] = Levels[i];
			}
		}
	}
}
