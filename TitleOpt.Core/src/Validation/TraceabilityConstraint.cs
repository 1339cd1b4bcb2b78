/*
 * Hard constraint that checks three things in order: the candidate lists its parts, the part
 * widths do not add up to more than the title width, and each non-empty part text occurs in the
 * title. The first failing check decides the verdict.
 */
using System;
using System.Linq;
using TitleOpt.Core.Generation;

namespace TitleOpt.Core.Validation;

/// <summary>
/// 【硬约束：可追溯】—— 标题里每个部分必须能说出它是谁、为什么在这儿。
///
/// 判据一：候选自己登记了成分（TitlePart 集合）。
/// 判据二：各成分宽度之和不超过标题实际长度 → 没有重复登记。
/// 判据三：每个登记的成分确实出现在标题里。
///</summary>
public sealed class TraceabilityConstraint : ITitleConstraint
{
    /// <summary>约束名</summary>
    public string Name => "可追溯";
    public bool IsHard => true;

    public ConstraintVerdict Check(TitleCandidate c, TitleContext ctx)
    {
        if (c.Parts.Count == 0)
            return ConstraintVerdict.Fail(Name, "没有记录构成成分，无法追溯每个词的来源",
                "生成时为每个成分登记 TitlePart（角色/维度/价值）", true);

        // Example: parts of width 4 and 6 sum to 10, so a title of width 8 fails. A smaller sum
        // passes, because gaps between the listed parts are allowed.
        int sum = c.Parts.Sum(p => p.Width);
        if (sum > c.Width)
            return ConstraintVerdict.Fail(Name,
                $"成分记录与标题不一致：成分合计 {sum} 字符，标题只有 {c.Width} 字符",
                "检查生成器是否漏登记或重复登记了成分", true);

        // 每个登记的成分确实出现在标题里（防止登记了却没拼进去）
        var missing = c.Parts.Where(p => !string.IsNullOrEmpty(p.Text) && !c.Title.Contains(p.Text, StringComparison.Ordinal))
                             .Select(p => p.Text).ToList();
        if (missing.Count > 0)
            return ConstraintVerdict.Fail(Name, "登记了但标题里找不到：" + string.Join("、", missing),
                "生成器登记成分时必须与最终拼串一致", true);

        return ConstraintVerdict.Ok(Name);
    }
}
