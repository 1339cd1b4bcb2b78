/*
 * Holds one collection job's state: a seed word, its expanded points, how many are done, the total
 * and the current stage. Remaining works from Variants.Count, while Progress uses TotalCount, so
 * the two figures can disagree.
 */
namespace TitleOpt.Core.Data;

/// <summary>
/// 采集任务：一个种子词对应一串待处理的要点（<c>Variants</c>），
/// <c>DoneCount</c> 是已处理到第几条，<c>State</c> 是所处阶段。
/// </summary>
public sealed class CollectJob
{
    /// <summary>种子词。</summary>
    public string SeedWord { get; init; } = "";

    /// <summary>展开后的要点列表。</summary>
    public List<string> Variants { get; init; } = new List<string>();

    /// <summary>下一个待处理的下标。</summary>
    public int DoneCount { get; init; }

    /// <summary>总数。</summary>
    public int TotalCount { get; init; }

    /// <summary>任务所处阶段。</summary>
    public string State { get; init; } = "";

    /// <summary>终止原因。</summary>
    public string? StopReason { get; init; }

    /// <summary>最近一次更新的时间。</summary>
    public DateTime UpdatedAtUtc { get; init; }

    /// <summary>还没处理的要点 — Variants[DoneCount..]。</summary>
    public List<string> Remaining()
    {
        // With 8 variants and DoneCount 3, Skip returns items 3 to 7, which is five items. ToList
        // copies them into a new list, so callers cannot change Variants.
        if (DoneCount < Variants.Count)
            return Variants.Skip(DoneCount).ToList();
        // This is reached when DoneCount is at or past Variants.Count, and returns an empty list
        // rather than null.
        return new List<string>();
    }

    /// <summary>完成比例 0~1。</summary>
    public double Progress => TotalCount > 0 ? Math.Min(1.0, (double)DoneCount / TotalCount) : 0;

    /// <returns>形如 "种子词 3/8（38%）阶段 — 终止原因"。</returns>
    public override string ToString() =>
        $"{SeedWord} {DoneCount}/{TotalCount}（{Progress:P0}）{State}"
        + (string.IsNullOrEmpty(StopReason) ? "" : " — " + StopReason);
}
