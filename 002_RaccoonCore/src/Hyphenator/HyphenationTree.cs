namespace RaccoonCore.Hyphenator
{
	/// <summary>
	/// The patterns as a trie keyed by their letters, so every pattern starting at a position of
	/// the text is found in one walk.
	/// </summary>
	public class HyphenationTree : HyphenNode
	{
		/// <summary>
		/// Adds a pattern written with its levels, e.g. "1ка" or ".ст2": digits are gap levels,
		/// a missing digit is 0, and '.' marks the start or end of the word.
		/// </summary>
		public void AddPattern(string pattern)
		{
			var letters = new System.Text.StringBuilder();
			var levels = new System.Collections.Generic.List<int> { 0 };
			foreach (char c in pattern)
			{
				if (char.IsDigit(c))
				{
					levels[levels.Count - 1] = c - '0';
				}
				else
				{
					letters.Append(c);
					levels.Add(0);
				}
			}

			HyphenNode node = this;
			foreach (char c in letters.ToString())
			{
				HyphenNode child;
				if (!node.Children.TryGetValue(c, out child))
				{
					child = new HyphenNode();
					node.Children.Add(c, child);
				}
				node = child;
			}

			// A pattern with the same letters given twice keeps the higher level at each gap.
			if (node.Value != null)
			{
				for (int i = 0; i < levels.Count; i++)
					if (node.Value.Levels[i] > levels[i])
						levels[i] = node.Value.Levels[i];
			}
			node.Value = new HyphenItem(levels.ToArray());
		}
	}
}
