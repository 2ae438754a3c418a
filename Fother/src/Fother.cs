/*
 * Builds a random alphanumeric string of the requested length. It draws one random index per
 * position, maps each index to a character, then folds the characters into a string in draw order.
 */
namespace Fother
{
    using Helpers;
    using Microsoft.FSharp.Core;
    using System;

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class Utils
    {
        public static string GenerateRandomString(int length) {
            Random random = new Random();
            char[] chars = new char[] { 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o', 'p', 'q', 'r', 's', 't', 'u', 'v', 'w', 'x', 'y', 'z', 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            // The array holds 62 characters, so indices run from 0 to 61. They must match the
            // lookup string in AlphabetLookup, which holds the same characters in the same order.
            int alphabetLength = chars.Length;
            // A length of zero or less yields no indices, so the fold returns the empty seed
            // string.
            return Microsoft.FSharp.Collections.SeqModule.Fold<char, string>(new RandomStringHelpers.CharAppender(), "", Microsoft.FSharp.Collections.SeqModule.Map<int, char>(new RandomStringHelpers.AlphabetLookup(), Microsoft.FSharp.Collections.SeqModule.ToList<int>(new RandomStringHelpers.RandomIndexSequence(length, random, alphabetLength, 0, null, 0, 0))));
        }
    }
}
