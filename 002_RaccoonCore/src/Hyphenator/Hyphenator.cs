/*
 * Splits a word into hyphenation parts by matching patterns from a trie. GetParts peels off
 * leading and trailing non-alphanumeric characters, wraps the rest in dots for BuildParts, then
 * trims the dots and reattaches the peeled characters to the first and last parts. BuildParts
 * collects pattern levels for each gap between characters and cuts at gaps whose level is odd,
 * inside the left and right limits.
 */
using System.Collections.Generic;
using System.Linq;

namespace RaccoonCore.Hyphenator
{
	public class Hyphenator
	{
		private readonly HyphenationTree _tree;

		public Hyphenator()
		{
			_tree = HyphenatorLoader.Tree;

			MinLength = 4;
			LeftLimit = RightLimit = FirstWordLimit = 2;
		}

		public int MinLength { get; set; }
		public int LeftLimit { get; set; }
		public int RightLimit { get; set; }
		public int FirstWordLimit { get; set; }
		
		public string[] GetParts(string word)
		{
			int index = 0;
			while (index < word.Length && !char.IsLetterOrDigit(word[index]))
				index++;

			string leftSeparator = index > 0 ? word.Substring(0, index) : string.Empty;

			int endIndex = word.Length - 1;
			int counter = 0;
			while (endIndex > index && !char.IsLetterOrDigit(word[endIndex]))
			{
				endIndex--;
				counter++;
			}
			string rightSeparator = string.Empty;

			if (counter > 0)
			{
				rightSeparator = word.Substring(endIndex + 1, counter);
				word = word.Substring(0, endIndex + 1);
			}

			if (index > 0)
				word = word.Remove(0, index);

			// The dots mark the word's edges for the patterns and end up on the first and last
			// parts.
			var parts = BuildParts("." + word + ".");

			int last = parts.Count - 1;

			parts[0] = parts[0].TrimStart('.');
			parts[last] = parts[last].TrimEnd('.') + rightSeparator;
			parts[0] = leftSeparator + parts[0];

			return parts.ToArray();
		}

		private List<string> BuildParts(string word)
		{
			var length = word.Length;
			// length counts both dots, so with MinLength 4 a three-letter word gives 5 < 6 and
			// stays whole.
			if (length < MinLength + 2)
			{
				var p = new List<string>();
				p.Add(word);
				return p;
			}

			var levels = InitializeLevels(length);

			var text = PrepareTextForPatterns(word);
			for (int i = 0; i < text.Length; i++)
			{
				foreach (var pattern in _tree.SearchPatterns(text, i))
					pattern.Apply(levels, i);
			}

			//Условия применимы только для русского языка, 
			//так как мне неизвестны правила расстановки знаков переноса в других языках.
			int left = LeftLimit;
			string firstLetter = word[1].ToString();
			string upperFirstLetter = firstLetter.ToUpper();
			if (firstLetter == upperFirstLetter)
			{
				//Слова с большой буквы:
				//    - не должно быть переноса после первой буквы, например А-вель или А-лександр
				//    - неправильный перенос через одну букву после первой, например Ар-теладзе или Ми-руна
				//    - ограничение на перенос после второй буквы слова с большой буквы
				left = FirstWordLimit;
			}
			levels[0] = 0;
			levels[length] = 0;

			var parts = new List<string>();
			int partIndex = 0;
			// i is the gap before dotted word[i]; a six-letter word gives length 8, and limits of
			// 2 allow i from 3 to 5, leaving at least two letters in every part.
			for (int i = left + 1; i <= length - RightLimit - 1; i++)
			{
				if (levels[i] % 2 == 1)
				{
					// The cut length is i - partIndex because word has already lost its first
					// partIndex characters.
					parts.Add(word.Substring(0, i - partIndex));
					word = word.Remove(0, i - partIndex);
					partIndex = i;
				}
			}
			parts.Add(word);

			return parts;
		}

		private string PrepareTextForPatterns(string word)
		{
			// The replacement keeps the length, so pattern positions still match indices into
			// levels and word.
			return word.Replace("ё", "е");
		}

		private List<int> InitializeLevels(int length)
		{
			int count = length + 1;
			var result = new List<int>(count);
			for (int i = 0; i < count; i++)
			{
				result.Add(0);
			}
			return result;
		}
	}
}
