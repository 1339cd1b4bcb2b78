/*
 * Scores how close other core words are to a given core word by comparing their sets of modifier
 * titles (Jaccard: shared count over union count). It also merges the modifier lists of core words
 * the caller has picked. Suggest reads from a single SUG result. SuggestFromStore runs the same
 * scoring over up to 2000 core words that the word store lists for a seed word, and caps how many
 * suggestions it returns. Both return results sorted by similarity, highest first. MergeModifiers
 * only collects and deduplicates modifiers; it does no scoring and no same-product judgement.
 */
using TitleOpt.Core.Data;
using TitleOpt.Core.Domain;
using TitleOpt.Core.Sourcing;

namespace TitleOpt.Core.Generation;

/// <summary>相似度相近的搜索词建议。</summary>
public sealed class SameProductSuggestion
{
    /// <summary>
    /// The other search word being suggested, never the core word that was queried.
    /// </summary>
    public string CoreWord { get; init; } = "";

    /// <summary>重叠修饰词占并集的比例（Jaccard）。</summary>
    public double Similarity { get; init; }

    /// <summary>
    /// Titles both words share, sorted ordinally so the list is stable to display.
    /// </summary>
    public List<string> SharedModifiers { get; init; } = new();

    /// <summary>对方比当前词多出来的修饰词数量——合并它们就是"往标题里加词"。</summary>
    public int ExtraModifierCount { get; init; }

    public override string ToString() =>
        $"{CoreWord}（相关度 {Similarity:P0}，可新增 {ExtraModifierCount} 个修饰词）";
}

/// <summary>
/// 相同产品智能判断。
///
/// <para><b>为什么这里要宁可漏也不能误报</b>：SUG 里"笔记本电脑包"和"手提包"共用
/// 「笔记本 / 电脑 / 款」，但它们是两种商品，材质和款式规格不能混用。
/// 认错同款时，合并进来的属性会让标题写上不属于该商品的内容。
/// 无法用数据证实时宁可保守，一律不猜。</para>
///
/// <para>所以这里只做三件事，都由数据支撑，都不替运营决定：
/// ① 找出调用方已给出的 SUG 数据里相关度足够高的词；② 说清楚依据是什么；
/// ③ 告诉运营可以加入哪些修饰词；最终是不是一种产品，始终由运营亲自确认。</para>
/// </summary>
public static class SameProductAdvisor
{
    /// <summary>默认相关度阈值 0.4。</summary>
    public const double DefaultThreshold = 0.4;

    /// <summary>给运营看的说明文字，由界面层展示。</summary>
    public const string UserNotice =
        "以下是与当前词高度相关的其它搜索词，合并它们的修饰词可以把标题填得更满。"
      + "但是否属于同一个商品只有你能确定：比如「笔记本电脑包」和「笔记本电脑散热器」"
      + "是两种商品，属性不能混用。"
      + "另外，没被列出来的词不代表不能合并——我们只能识别出高度相关的那些，判断不出来的一律不猜。";

    /// <summary>从已给出的 SUG 结果里找高度相关的搜索词。</summary>
    public static List<SameProductSuggestion> Suggest(SugResult result, string coreWord, double threshold = DefaultThreshold)
    {
        var suggestions = new List<SameProductSuggestion>();
        // A null result or blank core word yields an empty list rather than an exception.
        if (result is null || string.IsNullOrWhiteSpace(coreWord)) return suggestions;

        // Modifiers are compared by title only, ordinally, so repeated titles collapse into one
        // set entry.
        var mine = result.ModifiersOf(coreWord).Select(m => m.Title).ToHashSet(StringComparer.Ordinal);
        // Without modifiers of its own the core word has nothing to compare, so nothing is
        // suggested.
        if (mine.Count == 0) return suggestions;

        foreach (var other in result.CoreWords)
        {
            if (string.Equals(other.Word, coreWord, StringComparison.Ordinal)) continue;
            var theirs = result.ModifiersOf(other.Word).Select(m => m.Title).ToHashSet(StringComparer.Ordinal);
            // Core words with no modifiers are skipped instead of being scored as zero.
            if (theirs.Count == 0) continue;

            // Example: mine {a,b,c} and theirs {b,c,d,e} give intersection 2 and union 3+4-2=5, so
            // similarity is 0.4.
            var intersection = mine.Count(theirs.Contains);
            var union = mine.Count + theirs.Count - intersection;
            var similarity = union == 0 ? 0 : (double)intersection / union;
            // The threshold is inclusive, so the 0.4 in that example passes the default threshold.
            if (similarity < threshold) continue;

            suggestions.Add(new SameProductSuggestion
            {
                CoreWord = other.Word,
                Similarity = similarity,
                SharedModifiers = mine.Where(theirs.Contains).OrderBy(x => x, StringComparer.Ordinal).ToList(),
                ExtraModifierCount = theirs.Count(t => !mine.Contains(t)),
            });
        }
        // OrderByDescending is stable, so equal similarities keep the order of result.CoreWords.
        return suggestions.OrderByDescending(s => s.Similarity).ToList();
    }

    /// <summary>
    /// 从<b>全部积累的词库</b>里建议可并入的核心词。
    ///
    /// <para>单独一个 SUG 请求几乎总建议不出东西——关键词服务只返回一个词的紧凑摘要。
    /// 但多次请求的结果都落进了词库，<b>把它们汇总起来往往就能建议不少</b>。</para>
    ///
    /// <para>结果按相关度降序，最多返回 <paramref name="maxCandidates"/> 条（至少 1 条）。</para>
    /// </summary>
    public static List<SameProductSuggestion> SuggestFromStore(
        WordStore words,
        string seedWord,
        string coreWord,
        double threshold = DefaultThreshold,
        int maxCandidates = 12)
    {
        var suggestions = new List<SameProductSuggestion>();
        if (words is null || string.IsNullOrWhiteSpace(coreWord)) return suggestions;

        var mine = words.ModifiersOf(coreWord).Select(m => m.Title).ToHashSet(StringComparer.Ordinal);
        if (mine.Count == 0) return suggestions;

        // Only the first 2000 core words listed under the seed word are scanned.
        foreach (var other in words.CoreWords(seedWord, limit: 2000))
        {
            if (string.Equals(other.Word, coreWord, StringComparison.Ordinal)) continue;
            var theirs = words.ModifiersOf(other.Word).Select(m => m.Title).ToHashSet(StringComparer.Ordinal);
            if (theirs.Count == 0) continue;

            var intersection = mine.Count(theirs.Contains);
            var union = mine.Count + theirs.Count - intersection;
            var similarity = union == 0 ? 0 : (double)intersection / union;
            if (similarity < threshold) continue;

            suggestions.Add(new SameProductSuggestion
            {
                CoreWord = other.Word,
                Similarity = similarity,
                SharedModifiers = mine.Where(theirs.Contains).OrderBy(x => x, StringComparer.Ordinal).ToList(),
                ExtraModifierCount = theirs.Count(t => !mine.Contains(t)),
            });
        }
        // A maxCandidates of zero or below is raised to 1, so at most one suggestion survives in
        // that case.
        return suggestions.OrderByDescending(s => s.Similarity).Take(Math.Max(1, maxCandidates)).ToList();
    }

    /// <summary>把多个核心词的修饰词去重并入——<b>没有数据就不并</b>。</summary>
    public static List<ModifierWord> MergeModifiers(
        WordStore words, string coreWord, IEnumerable<string> mergeCoreWords)
    {
        // The seen set spans all sources, so the first copy of a title wins and the current core
        // word's own modifier beats a merged one.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var merged = new List<ModifierWord>();

        void Take(IEnumerable<ModifierWord> src)
        {
            foreach (var w in src)
                if (!string.IsNullOrWhiteSpace(w.Title) && seen.Add(w.Title)) merged.Add(w);
        }

        Take(words.ModifiersOf(coreWord));
        // A null list counts as empty; blank names and the core word itself are skipped, so its
        // modifiers are not read twice.
        foreach (var c in mergeCoreWords ?? Enumerable.Empty<string>())
            if (!string.IsNullOrWhiteSpace(c) && !string.Equals(c, coreWord, StringComparison.Ordinal))
                Take(words.ModifiersOf(c));
        return merged;
    }
}
