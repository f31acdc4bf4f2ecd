/*
 * Spells a hryvnia sum in Ukrainian words for printing. UkrPhrase rounds the sum and splits it
 * into whole hryvnias and kopecks, then walks the hryvnias through the billion, million and
 * thousand groups. Triad spells each group of up to three digits, Form picks each noun's plural,
 * and the first letter is capitalized at the end.
 */
using System;
using System.Collections.Generic;

namespace ARM
{
    /// <summary>A sum of money in words, as the bills and fines write it.</summary>
    public static class NumByWords
    {
        /// <summary>
        /// UnitsM and UnitsF differ only at 1 and 2 (один/одна, два/дві); the feminine set goes
        /// before тисяча and гривня, the masculine one before мільйон and мільярд.
        /// </summary>
        private static readonly string[] UnitsM = { "", "один", "два", "три", "чотири", "п'ять", "шість", "сім", "вісім", "дев'ять" };
        private static readonly string[] UnitsF = { "", "одна", "дві", "три", "чотири", "п'ять", "шість", "сім", "вісім", "дев'ять" };
        private static readonly string[] Teens = { "десять", "одинадцять", "дванадцять", "тринадцять", "чотирнадцять", "п'ятнадцять", "шістнадцять", "сімнадцять", "вісімнадцять", "дев'ятнадцять" };
        private static readonly string[] Tens = { "", "", "двадцять", "тридцять", "сорок", "п'ятдесят", "шістдесят", "сімдесят", "вісімдесят", "дев'яносто" };
        private static readonly string[] Hundreds = { "", "сто", "двісті", "триста", "чотириста", "п'ятсот", "шістсот", "сімсот", "вісімсот", "дев'ятсот" };

        /// <summary>The form of a noun after the number: 1 one, 2-4 few, else many (11-14 many).</summary>
        private static string Form(long n, string one, string few, string many)
        {
            // The last two digits are checked first: 111 gives d = 11 and so "many", though it
            // ends in 1; 21 gives "one", 3 and 104 give "few", and 0 and 50 give "many".
            long d = n % 100;
            if (d >= 11 && d <= 14) return many;
            switch (n % 10)
            {
                case 1: return one;
                case 2:
                case 3:
                case 4: return few;
                default: return many;
            }
        }

        /// <summary>The words of 1..999, in the feminine where the noun after it is.</summary>
        private static void Triad(int n, bool feminine, List<string> words)
        {
            if (n / 100 > 0) words.Add(Hundreds[n / 100]);
            int rest = n % 100;
            // Numbers 10 to 19 have words of their own, so tens and units are not spoken apart:
            // 315 gives "триста", "п'ятнадцять". Tens indices 0 and 1 are never reached.
            if (rest >= 10 && rest < 20)
                words.Add(Teens[rest - 10]);
            else
            {
                if (rest / 10 > 0) words.Add(Tens[rest / 10]);
                if (rest % 10 > 0) words.Add((feminine ? UnitsF : UnitsM)[rest % 10]);
            }
        }

        /// <summary>
        /// The sum in hryvnias in Ukrainian words with its kopecks in figures, e.g. 1234.5 gives
        /// "Одна тисяча двісті тридцять чотири гривні 50 копійок".
        /// </summary>
        public static string UkrPhrase(decimal sum)
        {
            var words = new List<string>();
            if (sum < 0)
            {
                words.Add("мінус");
                sum = -sum;
            }
            // The sign is taken off before rounding, so 2.345 and -2.345 both round to 2.35 in
            // size.
            sum = Math.Round(sum, 2, MidpointRounding.AwayFromZero);
            long hrn = (long)Math.Truncate(sum);
            // After rounding to two places, the fraction times 100 is a whole number: 1234.5 gives
            // 1234 hryvnias and 50 kopecks.
            int kop = (int)((sum - hrn) * 100);

            // For zero hryvnias only "нуль" is written; Triad(0) adds nothing, and Form(0) gives
            // "гривень".
            if (hrn == 0)
                words.Add("нуль");
            var scales = new[] {
                new { Div = 1000000000L, One = "мільярд", Few = "мільярди", Many = "мільярдів", Fem = false },
                new { Div = 1000000L, One = "мільйон", Few = "мільйони", Many = "мільйонів", Fem = false },
                new { Div = 1000L, One = "тисяча", Few = "тисячі", Many = "тисяч", Fem = true } };
            long rest = hrn;
            foreach (var s in scales)
            {
                // This is the three-digit group for the scale. Rest then keeps only the lower
                // digits, so after the thousands it is below 1000. Example: 1234 gives a thousands
                // part of 1 ("одна тисяча") and leaves 234.
                int part = (int)(rest / s.Div % 1000);
                if (part > 0)
                {
                    Triad(part % 1000, s.Fem, words);
                    words.Add(Form(part, s.One, s.Few, s.Many));
                }
                rest %= s.Div;
            }
            Triad((int)rest, true, words);
            // The noun follows the whole hryvnia count: 1234 ends in 4, so "гривні".
            words.Add(Form(hrn, "гривня", "гривні", "гривень"));
            words.Add(kop.ToString("00"));
            words.Add(Form(kop, "копійка", "копійки", "копійок"));

            string text = string.Join(" ", words);
            // The text is never empty, because at least a number word and two nouns are in it.
            return char.ToUpper(text[0]) + text.Substring(1);
        }
    }
}
