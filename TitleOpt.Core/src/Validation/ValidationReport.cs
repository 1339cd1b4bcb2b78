/*
 * Collects the verdicts of one validation run and derives from them the pass flag, the hard
 * failures and the mean soft score. It also produces two text outputs: feedback for the generator
 * and a readable summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TitleOpt.Core.Validation;

/// <summary>
/// 【候选标题的完整校验报告】
/// 把一条标题过了所有约束的判定全部收在一起。
/// </summary>
public sealed class ValidationReport
{
    /// <summary>全部约束的判定，顺序与校验器的排列顺序一致（便于对应检查清单）。</summary>
    public List<ConstraintVerdict> Verdicts { get; } = new();

    /// <summary>
    /// 所有【硬约束】是否全部通过。
    /// ★ 【这是唯一的通过判据】——硬约束不参与总分加权，绝不允许抵消。
    /// </summary>
    public bool Passed => Verdicts.Where(v => v.IsHard).All(v => v.Passed);

    /// <summary>未通过的硬约束。这些决定候选的去留。</summary>
    public IEnumerable<ConstraintVerdict> HardFailures
        => Verdicts.Where(v => v.IsHard && !v.Passed);

    /// <summary>
    /// 软约束平均分。
    /// ★ 其用途严格限于：在【已全部通过硬约束的候选之间】排序。
    /// Passed==false 的候选排在后面，哪怕它的软分更高—— 分数不许赦免违规。
    /// 此规则由校验器在排序时执行，报告类只提供数据。
    /// </summary>
    public double SoftScore
    {
        get
        {
            var soft = Verdicts.Where(v => !v.IsHard).ToList();
            // With no soft verdicts the score is 0 rather than the average of an empty list.
            return soft.Count == 0 ? 0 : soft.Average(v => v.Score);
        }
    }

    /// <summary>
    /// 可直接喂回生成器的反馈文本。
    /// ★ Fix 必须具体可执行（删掉 3 个字符 / 换成更短的形容词），
    /// 泛泛的优化请求会导致循环。
    /// </summary>
    public string FeedbackForRegeneration()
    {
        var lines = new List<string>();
        foreach (var v in HardFailures)
            lines.Add($"未通过【{v.ConstraintName}】：{v.Reason}" + (v.Fix == null ? "" : $"　修法：{v.Fix}"));

        // Soft verdicts scoring under 0.6 are added after all hard failures, so blocking problems
        // are listed first. A candidate that passes can still produce non-empty feedback.
        foreach (var v in Verdicts.Where(v => !v.IsHard && v.Score < 0.6))
            lines.Add($"待改进【{v.ConstraintName}】（得分 {v.Score:0.00}）：{v.Reason}"
                      + (v.Fix == null ? "" : $"　修法：{v.Fix}"));

        return string.Join(Environment.NewLine, lines);
    }

    public string Describe()
    {
        var sb = new System.Text.StringBuilder();
        // A report with no hard verdicts reads as all passed, because All over an empty sequence
        // returns true.
        sb.AppendLine(Passed ? "硬约束：全部通过" : $"硬约束：{HardFailures.Count()} 项未通过");
        sb.AppendLine($"软约束得分：{SoftScore:0.00}");
        foreach (var v in Verdicts) sb.AppendLine("  " + v);
        return sb.ToString();
    }
}
