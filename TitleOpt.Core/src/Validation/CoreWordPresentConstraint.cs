/*
 * Hard constraint that fails when the candidate has no core word, or when the title does not
 * contain it as an exact substring. A blank core word fails before any search.
 */
using System;
using TitleOpt.Core.Generation;

namespace TitleOpt.Core.Validation;

/// <summary>
/// 【硬约束：核心词完整出现】—— 商品的主意图，缺了就完全不匹配意图。
///
/// 判据：核心词必须作为完整连续子串出现。
///
/// 为什么是完整子串而不是“每个字都有”：
///   散落的单字不代表那个下拉词的意图被命中，没有匹配价值。
/// </summary>
public sealed class CoreWordPresentConstraint : ITitleConstraint
{
    /// <summary>约束名</summary>
    public string Name => "核心词完整";
    public bool IsHard => true;

    public ConstraintVerdict Check(TitleCandidate c, TitleContext ctx)
    {
        if (string.IsNullOrWhiteSpace(c.CoreWord))
            return ConstraintVerdict.Fail(Name, "没有指定核心词",
                "生成时必须围绕一条下拉词（商品意图）", true);

        // Ordinal comparison applies no culture rules, so the match is character for character.
        if (c.Title.Contains(c.CoreWord, StringComparison.Ordinal))
            return ConstraintVerdict.Ok(Name);

        return ConstraintVerdict.Fail(Name,
            $"标题里没有完整出现核心词「{c.CoreWord}」",
            "核心词必须原样连续出现，被拆开会丢掉完整词匹配",
            hard: true);
    }
}
