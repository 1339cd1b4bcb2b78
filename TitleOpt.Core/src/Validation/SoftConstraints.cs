/*
 * Three soft constraints, each of which always passes and returns a 0–1 score with an optional
 * reason and guidance. They measure the share of the character budget used, the share of the
 * profile's required dimensions covered, and a weighted count of hot and repeated modifiers.
 * Reason and guidance are filled in only below a threshold (0.9 for budget, 0.6 for hot words) or
 * when required dimensions are missing, so a strong score carries no text.
 */
using System;
using System.Linq;
using TitleOpt.Core.Domain;
using TitleOpt.Core.Generation;

namespace TitleOpt.Core.Validation;

/// <summary> 【软约束：预算使用率】—— 标题用掉了字数上限的多少；不到 90% 时给出补字建议 </summary>
public sealed class BudgetUtilizationConstraint : ITitleConstraint
{
    /// <summary>约束名</summary>
    public string Name => "预算使用率";
    public bool IsHard => false;

    /// <summary>
    /// A non-positive maximum scores 0 instead of dividing by zero. A width of 27 against 30 gives
    /// exactly 0.9, which is not below the threshold and so yields no reason.
    /// </summary>
    public ConstraintVerdict Check(TitleCandidate c, TitleContext ctx)
    {
        // Soft() 自带 Clamp(0,1)——score 可以放心按原值传，不会越界。
        double ratio = ctx.MaxChars <= 0 ? 0 : Math.Min(1.0, (double)c.Width / ctx.MaxChars);
        return ConstraintVerdict.Soft(Name, score: ratio,
            reason: ratio < 0.9 ? $"只用了 {c.Width}/{ctx.MaxChars} 字符（{ratio:P0}）" : null,
            fix:    ratio < 0.9 ? "补充长尾修饰词把剩余字符用满" : null);
    }
}

/// <summary> 【软约束：必备维度覆盖】—— 该品类的必备属性维度是否都覆盖了 </summary>
public sealed class RequiredDimensionCoverageConstraint : ITitleConstraint
{
    /// <summary>约束名</summary>
    public string Name => "必备维度覆盖";
    public bool IsHard => false;

    public ConstraintVerdict Check(TitleCandidate c, TitleContext ctx)
    {
        var req = ctx.Profile.RequiredDimensions;
        if (req.Length == 0) return ConstraintVerdict.Soft(Name, 1.0);

        var covered = new System.Collections.Generic.HashSet<AttributeDimension>(c.CoveredDimensions);
        // Counts the required dimensions found in the covered set; covering 2 of 3 scores about
        // 0.67.
        int got = req.Count(covered.Contains);
        double score = (double)got / req.Length;

        var missing = ctx.Profile.MissingRequired(covered);
        string reason = missing.Length == 0 ? null
            : $"覆盖 {got}/{req.Length}，缺：" +
              string.Join("、", missing.Select(CategoryProfile.DimensionName));
        string fix = missing.Length > 0 ? "优先补这些维度的词，它们对应不同的搜索意图" : null;
        return ConstraintVerdict.Soft(Name, score, reason, fix);
    }
}

/// <summary>
/// 【软约束：热词覆盖】—— 修饰词里淘宝热词占比（「优先热门」）。
///
/// HOT 是淘宝系统自己给的搜索热门标签。优先用热词 = 顺着平台的搜索热度走。
///
/// 注意：这是软约束——热词不是每条下拉词都有。但同等条件下优先热词，
/// 长期看覆盖度更高。
/// </summary>
public sealed class HotWordCoverageConstraint : ITitleConstraint
{
    /// <summary>约束名</summary>
    public string Name => "热词覆盖";
    public bool IsHard => false;

    public ConstraintVerdict Check(TitleCandidate c, TitleContext ctx)
    {
        var mods = c.Parts.Where(p => p.Role == TitlePartRole.Modifier).ToList();
        if (mods.Count == 0)
            return ConstraintVerdict.Soft(Name, 0, "一个修饰词都没有", "标题只有核心词，几乎没有长尾流量入口");

        int hot = mods.Count(p => p.IsHot);
        int repeated = mods.Count(p => p.OccurrenceCount >= 2); // 出现次数 ≥2 的修饰词，按半个热词计
        // Two hot modifiers already reach the maximum score. One hot plus one repeated modifier
        // gives (1 + 0.5) / 2 = 0.75. A modifier that is both hot and repeated counts in both
        // tallies.
        double score = Math.Clamp((hot + repeated * 0.5) / 2.0, 0, 1);

        return ConstraintVerdict.Soft(Name, score,
            reason: score < 0.6 ? $"{mods.Count} 个修饰词里只有 {hot} 个淘宝热词" : null,
            fix:    score < 0.6 ? "优先选带 hot 标记的修饰词" : null);
    }
}
