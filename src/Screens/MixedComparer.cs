using System.Collections.Generic;
using System.Linq;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// The class used to compare the strings that contains letters and digits
    /// </summary>
    class MixedComparer : System.Collections.Generic.IComparer<string>
    {
        #region IComparer<string> Members

        /// <summary>
        /// Compare to strings
        /// </summary>
        /// <param name="s1">Represents the first string.</param>
        /// <param name="s2">Represents the second string.</param>
        /// <returns>Return the comparison result</returns>
        public int Compare(string s1, string s2)
        {
            // Digits are pulled out of both strings first, so letters decide the order and the
            // numbers only break ties: "A10" and "A9" compare as "A" with 10 against 9, giving A9
            // before A10.
            int n1 = NumericValue(ref s1);
            int n2 = NumericValue(ref s2);
            // Letter parts are compared ignoring case.
            int resultChars = string.Compare(s1, s2, true);
            if (resultChars == 0)
            {
                if (n1 > n2)
                    return 1;
                else if (n2 > n1)
                    return -1;
            }
            return resultChars;
        }
        #endregion


        /// <summary>
        ///  Gets a numeric value of string
        /// </summary>
        /// <param name="s">Represents a string to get the numeric value</param>
        /// <returns>Returns a numeric value of string</returns>
        private int NumericValue(ref string s)
        {
            int number = 0;

            // A null string throws here.
            IList<char> chars = new List<char>(s.Length);

            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];

                if (char.IsDigit(c))
                {
                    // All digits join into one number even when letters separate them, so "A1B2"
                    // yields 12; too many digits overflow int without a check.
                    number *= 10;
                    number += int.Parse(new string(c, 1));

                }
                else
                {
                    chars.Add(c);
                }
            }
            s = new string(chars.ToArray());

            return number;
        }
    }
}
