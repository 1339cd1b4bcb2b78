/*
 * Splits a product title into tokens and finds roots that occur more than once, so the characters
 * spent on repeats can be measured. SplitCore walks the title left to right and takes the longest
 * dictionary match at each position. If none matches, it falls back to a number with its unit, an
 * ASCII word, a CJK run or a single character. FindRepeats groups those tokens case-insensitively,
 * adds repeated CJK substrings that no token repeat already covers, and sorts the result.
 */
using System.Globalization;

namespace TitleOpt.Core.Text;

public sealed class WordRootExtractor
{
    private readonly HashSet<string> _dict;
    /// <summary>
    /// Length of the longest dictionary entry; it stays 0 without a dictionary, so SplitCore's
    /// dictionary loop never runs.
    /// </summary>
    private readonly int _maxDictLen;

    private const int MaxSubstringRootLen = 8;

    public WordRootExtractor(IEnumerable<string>? dictionary = null)
    {
        _dict = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (dictionary is null) return;
        foreach (var raw in dictionary)
        {
            if (string.IsNullOrWhiteSpace(raw)) continue;
            var word = raw.Trim();
            _dict.Add(word);
            if (word.Length > _maxDictLen) _maxDictLen = word.Length;
        }
    }

    public bool HasDictionary => _dict.Count > 0;

    public int DictionaryCount => _dict.Count;

    public List<string> Split(string? title)
    {
        var words = new List<string>();
        foreach (var (word, _) in SplitCore(title)) words.Add(word);
        return words;
    }

    public List<RootRepeat> FindRepeats(string? title)
    {
        var found = new List<RootRepeat>();
        if (string.IsNullOrEmpty(title)) return found;

        // Grouping ignores case, so "USB" and "usb" count as one root, and the root text is taken
        // from its first occurrence.
        foreach (var grp in SplitCore(title).GroupBy(t => t.Word, StringComparer.OrdinalIgnoreCase))
        {
            var list = grp.ToList();
            if (list.Count < 2) continue;
            var root = list[0].Word;
            if (CharWidth.Of(root) < 2) continue;
            found.Add(new RootRepeat(root, list.Select(o => o.Pos)));
        }

        // The token repeats are passed in so the substring pass skips every character span they
        // already cover.
        found.AddRange(FindSubstringRepeats(title, found));
        // Largest WastedChars first; ties go to the repeat whose first position is earlier in the
        // title.
        found = found.OrderByDescending(r => r.WastedChars)
                     .ThenBy(r => r.Positions.Count > 0 ? r.Positions[0] : 0)
                     .ToList();
        return found;
    }

    public int WastedChars(string? title)
    {
        var w = 0;
        foreach (var rep in FindRepeats(title)) w += rep.WastedChars;
        return w;
    }

    public bool ContainsContiguous(string? title, string phrase)
    {
        if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(phrase)) return false;
        return title.Contains(phrase, StringComparison.OrdinalIgnoreCase);
    }

    private List<(string Word, int Pos)> SplitCore(string? title)
    {
        var tokens = new List<(string, int)>();
        if (string.IsNullOrEmpty(title)) return tokens;

        var t = title;
        var i = 0;
        var n = t.Length;
        while (i < n)
        {
            var c = t[i];
            if (IsIgnorable(c)) { i++; continue; }

            // Lengths are tried from longest to shortest, so the longest match wins; with a
            // longest entry of 4 and two characters left, only lengths 2 and 1 are tried.
            var maxLen = Math.Min(_maxDictLen, n - i);
            var matched = false;
            for (var len = maxLen; len >= 1; len--)
            {
                var sub = t.Substring(i, len);
                if (_dict.Contains(sub))
                {
                    tokens.Add((sub, i));
                    i += len;
                    matched = true;
                    break;
                }
            }
            if (matched) continue;

            if (char.IsDigit(c))
            {
                var j = i + 1;
                while (j < n && (char.IsDigit(t[j]) || (t[j] == '.' && j + 1 < n && char.IsDigit(t[j + 1])))) j++;
                var k = j;
                while (k < n && (k - j) < 4 && IsAsciiLetter(t[k])) k++;
                // CJK units are read only when no letter followed, and two-character units are
                // checked before one-character ones, so "3件套" becomes a single token.
                if (k == j) k += ReadUnitLength(t, k);
                tokens.Add((t.Substring(i, k - i), i));
                i = k;
            }
            else if (IsAsciiLetter(c))
            {
                var j = i;
                while (j < n && (IsAsciiLetter(t[j]) || char.IsDigit(t[j]))) j++;
                tokens.Add((t.Substring(i, j - i), i));
                i = j;
            }
            else if (IsCjk(c))
            {
                // With a dictionary, an unmatched CJK character is emitted alone so matching can
                // resume at the next character; without one, the whole CJK run is one token.
                if (HasDictionary)
                {
                    tokens.Add((t.Substring(i, 1), i));
                    i += 1;
                }
                else
                {
                    var j = i;
                    while (j < n && IsCjk(t[j])) j++;
                    tokens.Add((t.Substring(i, j - i), i));
                    i = j;
                }
            }
            else if (char.IsHighSurrogate(c) && i + 1 < n && char.IsLowSurrogate(t[i + 1]))
            {
                tokens.Add((t.Substring(i, 2), i));
                i += 2;
            }
            else
            {
                tokens.Add((t.Substring(i, 1), i));
                i += 1;
            }
        }
        return tokens;
    }

    /// <summary>
    /// Tries all-CJK substrings from the longest length down to 2, so longer roots claim their
    /// spans before their own pieces are considered.
    /// </summary>
    private static List<RootRepeat> FindSubstringRepeats(string title, List<RootRepeat> alreadyFound)
    {
        var result = new List<RootRepeat>();
        var knownRoots = alreadyFound.Select(r => r.Root).ToList();

        var covered = new bool[title.Length];
        foreach (var rep in alreadyFound) MarkCovered(covered, rep);

        // A title of 10 characters caps candidates at 5, since two copies must fit.
        var maxLen = Math.Min(MaxSubstringRootLen, title.Length / 2);
        for (var len = maxLen; len >= 2; len--)
        {
            for (var start = 0; start + len <= title.Length; start++)
            {
                var cand = title.Substring(start, len);
                if (!IsAllCjk(cand)) continue;
                // Only the first occurrence of each candidate is evaluated, so each distinct
                // substring is checked once.
                if (title.IndexOf(cand, StringComparison.Ordinal) != start) continue;

                var positions = NonOverlappingPositions(title, cand);
                if (positions.Count < 2) continue;

                // Any occurrence touching an already covered character rejects the candidate.
                if (positions.Any(p => IsCovered(covered, p, len))) continue;
                // A candidate that contains, or is contained in, a known root is skipped.
                if (knownRoots.Any(a => a.Contains(cand, StringComparison.OrdinalIgnoreCase)
                                     || cand.Contains(a, StringComparison.OrdinalIgnoreCase))) continue;

                var r = new RootRepeat(cand, positions);
                result.Add(r);
                knownRoots.Add(cand);
                MarkCovered(covered, r);
            }
        }
        return result;
    }

    private static void MarkCovered(bool[] covered, RootRepeat repeat)
    {
        // Marks Root.Length characters from each position, clipped to the array bounds.
        foreach (var p in repeat.Positions)
            for (var k = 0; k < repeat.Root.Length; k++)
                if (p + k >= 0 && p + k < covered.Length) covered[p + k] = true;
    }

    private static bool IsCovered(bool[] covered, int pos, int len)
    {
        for (var k = 0; k < len; k++)
            if (pos + k < covered.Length && covered[pos + k]) return true;
        return false;
    }

    private static readonly string[] Units2 = { "英寸", "厘米", "毫米", "公斤", "毫升", "个月", "月龄", "周岁", "件套", "人份", "合一" };
    private static readonly string[] Units1 = { "寸", "吋", "米", "升", "克", "斤", "码", "号", "件", "个", "只",
                                                "支", "条", "片", "双", "袋", "瓶", "罐", "盒", "包", "装", "套",
                                                "岁", "年", "月", "周", "天", "份" };

    /// <summary>
    /// Returns 2 for a two-character unit, 1 for a one-character unit, or 0 when no unit starts at
    /// the given index.
    /// </summary>
    private static int ReadUnitLength(string s, int at)
    {
        foreach (var u in Units2)
            if (at + 2 <= s.Length && string.CompareOrdinal(s, at, u, 0, 2) == 0) return 2;
        foreach (var u in Units1)
            if (at < s.Length && s[at] == u[0]) return 1;
        return 0;
    }

    /// <summary>
    /// Searching resumes after each match, so "aa" in "aaaa" yields positions 0 and 2, not 0, 1 and
    /// 2.
    /// </summary>
    private static List<int> NonOverlappingPositions(string s, string sub)
    {
        var list = new List<int>();
        var from = 0;
        while (from <= s.Length - sub.Length)
        {
            var idx = s.IndexOf(sub, from, StringComparison.Ordinal);
            if (idx < 0) break;
            list.Add(idx);
            from = idx + sub.Length;
        }
        return list;
    }

    private static bool IsIgnorable(char c)
    {
        // Ignorable characters are skipped and never become tokens.
        if (char.IsWhiteSpace(c) || char.IsPunctuation(c) || char.IsSymbol(c) || char.IsSeparator(c))
            return true;
        var cat = CharUnicodeInfo.GetUnicodeCategory(c);
        return cat == UnicodeCategory.Format || cat == UnicodeCategory.Control;
    }

    private static bool IsAsciiLetter(char c)
        => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');

    /// <summary>
    /// Covers the kana, CJK Extension A, CJK Unified Ideographs and CJK Compatibility Ideographs
    /// ranges.
    /// </summary>
    private static bool IsCjk(char c)
        => (c >= '\u3040' && c <= '\u30FF')
        || (c >= '\u3400' && c <= '\u4DBF')
        || (c >= '\u4E00' && c <= '\u9FFF')
        || (c >= '\uF900' && c <= '\uFAFF');

    private static bool IsAllCjk(string s)
    {
        foreach (var c in s) if (!IsCjk(c)) return false;
        return true;
    }
}
