using System.Collections.Generic;

namespace RaccoonCore.Hyphenator
{
	/// <summary>
	/// Builds, once, the tree of Russian hyphenation patterns that every Hyphenator shares.
	/// </summary>
	public static class HyphenatorLoader
	{
		private const string Vowels = "аеиоуыэюя";
		private const string Consonants = "бвгджзйклмнпрстфхцчшщ";
		private const string SignLetters = "йьъ";

		/// <summary>
		/// Russian syllable division as Liang patterns over lower-case words ("ё" is read as "е").
		/// The Latin capitals stand for a class of letters: V a vowel, C a consonant (with "й"),
		/// X "й", "ь" or "ъ"; each pattern is added once for every letter of its classes.
		/// </summary>
		private static readonly string[] RussianPatterns = new[]
		{
			// A syllable may start with the consonant right before a vowel: мо-ло-ко, кош-ка, вой-на.
			"1CV",
			// Two vowels side by side may be parted: по-эт.
			"V1V",
			// "й", "ь" and "ъ" stay with the letter before them: май-ор, not ма-йор.
			"2X",
			"й1V",
			// Every part needs a vowel: no break after the consonants a word starts with (стра-на,
			// not ст-рана; встре-ча, not вст-реча).
			".CC2",
			".вст2", ".взд2", ".взг2", ".вск2", ".всп2", ".взб2"
		};

		private static HyphenationTree _tree;

		public static HyphenationTree Tree
		{
			get
			{
				if (_tree == null)
				{
					var tree = new HyphenationTree();
					foreach (var pattern in RussianPatterns)
					{
						foreach (var expanded in Expand(pattern))
							tree.AddPattern(expanded);
					}
					_tree = tree;
				}
				return _tree;
			}
		}

		private static IEnumerable<string> Expand(string pattern)
		{
			for (int i = 0; i < pattern.Length; i++)
			{
				string letters = pattern[i] == 'V' ? Vowels : pattern[i] == 'C' ? Consonants : pattern[i] == 'X' ? SignLetters : null;
				if (letters != null)
				{
					foreach (char letter in letters)
					{
						foreach (var rest in Expand(pattern.Substring(0, i) + letter + pattern.Substring(i + 1)))
							yield return rest;
					}
					yield break;
				}
			}
			yield return pattern;
		}
	}
}
