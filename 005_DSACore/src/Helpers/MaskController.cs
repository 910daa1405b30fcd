using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DSACore.Helpers
{
    /// <summary>
    /// Applies the version masks of manifests. A mask has one token per dot-separated version
    /// part: "O" keeps the part, "X" leaves it out of comparisons and shows it as the placeholder,
    /// e.g. 26.20.100.7463 with "O.O.X.X" compares as [26, 20] and shows as "26.20.x.x". The
    /// version is the first space-separated part made of numbers and dots ("1.2.3 beta" is 1.2.3).
    /// Missing parts count as 0. Null means the mask cannot be applied.
    /// </summary>
    public class MaskController
    {
        private static readonly Regex _validInput = new Regex(@"^\d+(\.\d+)*$");

        public bool IsValidInput(string versionPart)
        {
            return versionPart != null && _validInput.IsMatch(versionPart);
        }

        /// <summary>
        /// A generated mask (one "O" per part of this very version) keeps every part.
        /// </summary>
        public int[] ApplyMaskForComparison(string version, string mask, bool isGeneratedMask)
        {
            var parts = GetVersionParts(version);
            var tokens = GetMaskTokens(mask);
            if (parts == null || tokens == null || (isGeneratedMask && tokens.Length != parts.Length))
            {
                return null;
            }

            var masked = new List<int>();
            for (var i = 0; i < tokens.Length; i++)
            {
                if (tokens[i] == 'O')
                {
                    masked.Add(i < parts.Length ? int.Parse(parts[i]) : 0);
                }
            }

            return masked.ToArray();
        }

        public string ApplyMaskForDisplay(string version, string mask, string placeholder)
        {
            var parts = GetVersionParts(version);
            var tokens = GetMaskTokens(mask);
            if (parts == null || tokens == null)
            {
                return null;
            }

            return string.Join(".", tokens.Select((token, i) => token == 'X' ? placeholder : i < parts.Length ? parts[i] : "0"));
        }

        private string[] GetVersionParts(string version)
        {
            return version?.Split(' ').FirstOrDefault(IsValidInput)?.Split('.');
        }

        private static char[] GetMaskTokens(string mask)
        {
            var tokens = mask?.Split('.').Select(token => token.Trim().ToUpperInvariant()).ToArray();
            return tokens != null && tokens.All(token => token == "O" || token == "X") ? tokens.Select(token => token[0]).ToArray() : null;
        }
    }
}
