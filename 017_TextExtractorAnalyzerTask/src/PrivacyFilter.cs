/*
 * Masks private text in the lines that the text extractor copies into its reports, as the
 * entry's outputBlacklist directs. Each blacklist entry is read as [pattern, replacement]: a
 * regular expression and the text that takes the place of each match; an entry without a
 * replacement masks with "***". Entries apply in their order.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Intel.SUR.Common;

namespace TextExtractorAnalyzerTask
{
    public class PrivacyFilter
    {
        public const string DefaultMask = "***";

        private readonly List<KeyValuePair<Regex, string>> _rules = new List<KeyValuePair<Regex, string>>();

        public PrivacyFilter(singleFileExtractorConfig config)
        {
            if (config == null || config.outputBlacklist == null)
            {
                return;
            }
            foreach (string[] entry in config.outputBlacklist)
            {
                if (entry == null || entry.Length == 0 || string.IsNullOrEmpty(entry[0]))
                {
                    continue;
                }
                _rules.Add(new KeyValuePair<Regex, string>(new Regex(entry[0]), entry.Length > 1 && entry[1] != null ? entry[1] : DefaultMask));
            }
        }

        public string FilterText(string text)
        {
            if (text == null)
            {
                return null;
            }
            foreach (KeyValuePair<Regex, string> rule in _rules)
            {
                text = rule.Key.Replace(text, rule.Value);
            }
            return text;
        }
    }
}
