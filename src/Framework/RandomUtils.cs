using System;
using System.Text;

namespace Framework
{
    public static class RandomUtils
    {
        private const string Uppercase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Lowercase = "abcdefghijklmnopqrstuvwxyz";
        private const string Digits = "0123456789";

        /// <summary>
        /// length characters drawn uniformly (UnityEngine.Random) from the chosen character sets.
        /// </summary>
        public static string GetRandomCharacters(int length, bool includeUppercase, bool includeLowercase, bool includeDigits)
        {
            // Sets are joined in the order upper, lower, digits; with upper and digits chosen
            // there are 36 characters.
            string characters = (includeUppercase ? Uppercase : "") + (includeLowercase ? Lowercase : "") + (includeDigits ? Digits : "");
            // Checked before any draw, so an empty set throws even when length is 0.
            if (characters.Length == 0)
            {
                throw new ArgumentException("No character set chosen.");
            }
            // Length 0 gives an empty string; a negative length makes the StringBuilder
            // constructor throw ArgumentOutOfRangeException.
            StringBuilder builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                // The int overload of Range excludes its maximum, so the index runs from 0 to
                // characters.Length - 1.
                builder.Append(characters[UnityEngine.Random.Range(0, characters.Length)]);
            }
            return builder.ToString();
        }
    }
}
