using System.Linq;
using TitleOpt.Core.Domain;
using TitleOpt.Core.Generation;

namespace TitleOpt.Core.Validation;

/// <summary>
/// 【硬约束：无禁用维度】—— 标题里出现了当前品类不适用的属性维度。
///
/// 例子：护肤品标题里出现了电子类目的属性维度 → 噪音，且可能误导算法。
/// </summary>
public sealed class ForbiddenDimensionConstraint : ITitleConstraint
{
    /// <summary>约束名</summary>
    public string Name => "无禁用维度";
    public bool IsHard => true;

    public ConstraintVerdict Check(TitleCandidate c, TitleContext ctx)
    {
        // Parts marked Unknown are exempt; only dimensions explicitly tagged and judged not
        // useful for the profile fail.
        var bad = c.Parts.Where(p => p.Dimension != AttributeDimension.Unknown
                                     && !ctx.Profile.IsDimensionUseful(p.Dimension))
                         .ToList();
        if (bad.Count == 0) return ConstraintVerdict.Ok(Name);

        // DimensionName gives the readable label shown in the feedback text.
        var shown = bad.Select(p => $"「{p.Text}」({CategoryProfile.DimensionName(p.Dimension)})");
        return ConstraintVerdict.Fail(Name,
            "出现了本品类不适用的维度：" + string.Join("、", shown),
            $"这些词对「{ctx.Profile.Name}」是噪声，删掉换成必备维度的词",
            hard: true);
    }
}
