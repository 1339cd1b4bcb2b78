/*
 * Carries the outcome of one suggestion request: the seed word and timestamp, the parsed core and
 * modifier lists, and the status flags that the parser sets, which Usable combines into one test.
 * DistinctModifiers and ModifiersOf build new lists from Modifiers without changing it.
 */
using TitleOpt.Core.Domain;

namespace TitleOpt.Core.Sourcing;

/// <summary>
/// 一次下拉请求解析出的结果。
/// RiskDetected 为真时本次采集作废，不落库。
/// </summary>
public sealed class SugResult
{
    public string SeedWord { get; init; } = "";
    public DateTime CollectedAt { get; init; }

    /// <summary>
    /// The lists are get-only but mutable, and the parser fills them with Add after construction.
    /// </summary>
    public List<CoreWord> CoreWords { get; } = new();
    public List<ModifierWord> Modifiers { get; } = new();

    /// <summary>淘宝回传的 tmall 回显，仅人工排错用。</summary>
    public string TmallEcho { get; set; } = "";

    public bool RiskDetected { get; set; }
    public string? RiskMarker { get; set; }

    public bool ParseFailed { get; set; }
    public bool Empty { get; set; }

    public string Note { get; set; } = "";

    /// <summary>可继续使用的一批结果（非空、未触发风控且解析成功）。</summary>
    public bool Usable => !RiskDetected && !ParseFailed && !Empty;

    /// <summary>
    /// Every call to ToString rebuilds the dedup dictionary through DistinctModifiers.
    /// </summary>
    public override string ToString()
        => $"{SeedWord}: 下拉词 {CoreWords.Count}，修饰词 {Modifiers.Count}（去重 {DistinctModifiers().Count}）"
           + (RiskDetected ? $"，★风控 {RiskMarker}" : "")
           + (ParseFailed ? "，★解析失败" : "");

    /// <summary>
    /// 同一修饰词可能出现在多个核心词下，这里按修饰词去重，每个词只保留最可信的一条。
    /// </summary>
    public List<ModifierWord> DistinctModifiers()
    {
        // Titles are keyed ordinally, so only exact matches are merged. For example, a first entry
        // that is not hot with OccurrenceCount 3 is replaced by a later hot entry with
        // OccurrenceCount 1, because hot outranks count.
        var best = new Dictionary<string, ModifierWord>(StringComparer.Ordinal);
        foreach (var m in Modifiers)
        {
            if (!best.TryGetValue(m.Title, out var cur))
            {
                best[m.Title] = m;
                continue;
            }

            // 新命中更可信（hot、出现次数更多，或已绑定而原条目未绑定）时覆盖原条目。
            // Priority is hot first, then higher OccurrenceCount, then bound over unbound; on a
            // full tie the first entry is kept.
            if (m.IsHot && !cur.IsHot
                || (m.IsHot == cur.IsHot && m.OccurrenceCount > cur.OccurrenceCount)
                || (m.IsHot == cur.IsHot && m.OccurrenceCount == cur.OccurrenceCount && cur.Unbound && !m.Unbound))
            {
                best[m.Title] = m;
            }
        }
        return best.Values.ToList();
    }

    /// <summary>某核心词下面绑定的修饰词，用于 UI 的"绑定"展示。</summary>
    public List<ModifierWord> ModifiersOf(string coreWord)
        => Modifiers.Where(m => string.Equals(m.BoundCoreWord, coreWord, StringComparison.Ordinal)).ToList();
}
