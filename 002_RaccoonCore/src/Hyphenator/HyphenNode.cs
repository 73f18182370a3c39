/*
 * A character trie node whose children are keyed by the next character, with an optional
 * HyphenItem where a stored pattern ends.
 */
using System.Collections.Generic;

namespace RaccoonCore.Hyphenator
{
	public class HyphenNode
	{
		public HyphenNode()
		{
			Children = new Dictionary<char, HyphenNode>();
		}

		public HyphenItem Value { get; set; }
		public Dictionary<char, HyphenNode> Children { get; private set; }

		public IEnumerable<HyphenItem> SearchPatterns(string text, int index)
		{
			if (index >= 0 && index < text.Length)
			{
				char key = text[index];
				HyphenNode node;
				if (Children.TryGetValue(key, out node))
				{
					if (node.Value != null)
						yield return node.Value;

					// Recursion yields shorter matches first: with items stored under 'a' and
					// 'ab', searching "abc" from 0 yields the 'a' item, then the 'ab' item.
					foreach (var pattern in node.SearchPatterns(text, index + 1))
						yield return pattern;
				}
			}
		}
	}
}
