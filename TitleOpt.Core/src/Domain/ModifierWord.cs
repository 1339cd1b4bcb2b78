using TitleOpt.Core.Text;

namespace TitleOpt.Core.Domain;

/// <summary>
/// 修饰词：下拉结果里 magic 字段给出的修饰关键字。
/// ★不能认定 magic 里全是可用的修饰词，使用前需按维度过滤。
/// </summary>
public sealed class ModifierWord
{
    /// <summary>修饰词名（库中实际存储的文本，UNIQUE(seed_word, bound_core_word, title)）。</summary>
    public string Title { get; init; } = "";

    /// <summary>绑定的核心词；空串 = 无关联核心词。</summary>
    public string BoundCoreWord { get; init; } = "";

    /// <summary>是否 hot 词。</summary>
    public bool IsHot { get; init; }

    /// <summary>在 magic 中的序号。</summary>
    public int MagicIndex { get; init; }

    /// <summary>是否未绑定核心词。</summary>
    public bool Unbound { get; init; }

    /// <summary>所属分组序号。</summary>
    public int GroupOrdinal { get; init; }

    /// <summary>是否出现在多个分组中。</summary>
    public bool MultiGroupHint { get; init; }

    /// <summary>所属维度；未识别为 <see cref="AttributeDimension.Unknown"/>。</summary>
    public AttributeDimension Dimension { get; set; }

    /// <summary>标题宽度。</summary>
    public int Width => CharWidth.Of(Title);

    /// <summary>
    /// The marks are added in a fixed order, e.g. a hot word seen 3 times prints as title[hot]×3; a
    /// count of 1 or less adds no suffix.
    /// </summary>
    public override string ToString()
    {
        var s = Title;
        if (IsHot) s += "[hot]";
        if (OccurrenceCount > 1) s += $"×{OccurrenceCount}";
        return s;
    }

    /// <summary>出现次数。</summary>
    public int OccurrenceCount { get; set; } = 1;
}
