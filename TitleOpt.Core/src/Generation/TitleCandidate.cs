/*
 * Holds one generated title together with its arranged parts, core word and strategy name. Width
 * and covered dimensions are computed from these on every access. Report is the only settable
 * member and is filled in after validation.
 */
using TitleOpt.Core.Domain;
using TitleOpt.Core.Text;
using TitleOpt.Core.Validation;

namespace TitleOpt.Core.Generation;

/// <summary>
/// 一条标题候选：标题文本、组成部分、核心词与生成策略。
/// </summary>
public sealed class TitleCandidate
{
    public string Title { get; init; } = "";
    public List<TitlePart> Parts { get; init; } = new();
    public string CoreWord { get; init; } = "";
    public string Strategy { get; init; } = "";
    /// <summary>
    /// Recomputed from Title on each access.
    /// </summary>
    public int Width => CharWidth.Of(Title);

    /// <summary>覆盖了哪些属性维度（用于校验和界面展示）。</summary>
    public IEnumerable<AttributeDimension> CoveredDimensions
        => Parts.Select(p => p.Dimension).Where(d => d != AttributeDimension.Unknown).Distinct();

    /// <summary>校验结果（由 <c>TitleValidator</c> 回填）。</summary>
    public ValidationReport? Report { get; set; }

    /// <summary>
    /// The limit shown is the fixed DefaultMaxChars; it does not follow Profile.MaxChars.
    /// </summary>
    public override string ToString() => $"[{Strategy}] {Title}（{Width}/{CategoryProfile.DefaultMaxChars} 字符，{Parts.Count} 个词）";
}

/// <summary>标题的一个组成部分。</summary>
public sealed class TitlePart
{
    public string Text { get; init; } = "";
    public TitlePartRole Role { get; init; }
    public AttributeDimension Dimension { get; init; }
    public bool IsHot { get; init; }
    /// <summary>
    /// Core and pinned parts are created without setting this, so they keep 1.
    /// </summary>
    public int OccurrenceCount { get; init; } = 1;
    public double Value { get; init; }

    public int Width => CharWidth.Of(Text);
    public override string ToString() => Text;
}
