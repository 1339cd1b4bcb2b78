/*
 * Holds one dropdown keyword fetched for a seed word, mirroring a core_words row, with its display
 * width computed from the text.
 */
using TitleOpt.Core.Text;

namespace TitleOpt.Core.Domain;

/// <summary>
/// 核心词：某个种子词查询得到的下拉关键词。
/// 核心词的维度不是品类常量；分类不在这里做。
/// </summary>
public sealed class CoreWord
{
    /// <summary>关键词（库中实际存储的文本，UNIQUE(seed_word, word)）。</summary>
    public string Word { get; init; } = "";

    /// <summary>本次采集所用的种子词。</summary>
    public string SeedWord { get; init; } = "";

    /// <summary>下拉词序号。</summary>
    public int Rank { get; init; }

    /// <summary>接口原值。</summary>
    public string RawWeight { get; init; } = "";

    /// <summary>采集时刻（UTC）。</summary>
    public DateTime CollectedAt { get; init; }

    /// <summary>
    /// Recomputed from Word on every access through CharWidth.Of; it is not stored.
    /// </summary>
    public int Width => CharWidth.Of(Word);

    public override string ToString() => $"#{Rank} {Word}";
}
