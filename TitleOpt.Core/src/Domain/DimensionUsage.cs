/*
 * Holds the frequency statistics for one dimension within a word sample, with a one-line ToString
 * for display.
 */
using System;
using System.Linq;

namespace TitleOpt.Core.Domain;

/// <summary>
/// 样本里某维度出现了几次、占多宽（只是词频，不是搜索量——两者不能换算）。
/// </summary>
public sealed class DimensionUsage
{
    public AttributeDimension Dimension { get; init; }

    /// <summary>样本里出现了几次。</summary>
    public int WordCount { get; init; }

    /// <summary>其中标了 hot 的词数。</summary>
    public int HotCount { get; init; }

    /// <summary>占全部样本词的比例。</summary>
    public double Share { get; init; }

    /// <summary>出现次数最多的几个词，用来告诉用户"这个维度"是哪些词。</summary>
    public string[] SampleWords { get; init; } = Array.Empty<string>();

    /// <summary>
    /// The hot count appears only when it is above zero. Share is printed as a whole percentage
    /// using the current culture.
    /// </summary>
    public override string ToString()
        => $"{CategoryProfile.DimensionName(Dimension)}：{WordCount} 词"
           + (HotCount > 0 ? $"（{HotCount} 个 hot）" : "")
           + $" {Share:P0} 例：{string.Join("/", SampleWords)}";
}
