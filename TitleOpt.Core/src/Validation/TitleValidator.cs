/*
 * Runs an ordered list of constraints over candidates, stores each result in a ValidationReport
 * attached to the candidate, and ranks batches by that report. Constraints come from the caller or
 * from DefaultConstraints, which lists eight hard checks followed by three soft ones. Every
 * constraint runs no matter what earlier ones returned, so the list order only sets the order of
 * verdicts in the report. A constraint that throws becomes a failing verdict instead of stopping
 * the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TitleOpt.Core.Domain;
using TitleOpt.Core.Generation;
using TitleOpt.Core.Text;

namespace TitleOpt.Core.Validation;

/// <summary>扫一条标题：判定硬约束是否全过，同时给出软约束得分。</summary>
public sealed class TitleValidator
{
    private readonly List<ITitleConstraint> _constraints;

    /// <summary>
    /// 当前使用的约束集合
    /// </summary>
    public IReadOnlyList<ITitleConstraint> Constraints => _constraints;

    public TitleValidator(IEnumerable<ITitleConstraint> constraints = null)
    {
        // The caller's sequence is copied into a new list, so later changes to that sequence do
        // not reach the validator. Passing null selects the defaults.
        _constraints = constraints?.ToList() ?? DefaultConstraints();
    }

    /// <summary>
    /// 默认约束集合。
    /// 违禁词检测器与词根提取器可外部注入；不注入时各约束自行构建。
    /// </summary>
    public static List<ITitleConstraint> DefaultConstraints(
        BannedWordDetector detector = null, WordRootExtractor roots = null) =>
        new()
        {
            new MaxCharsConstraint(),
            new MinCharsConstraint(),
            new CoreWordPresentConstraint(),
            new TraceabilityConstraint(),
            new ContiguousPhraseConstraint(),
            new NoRepeatedRootConstraint(roots),
            new BannedWordConstraint(detector),
            new ForbiddenDimensionConstraint(),
            new BudgetUtilizationConstraint(),
            new RequiredDimensionCoverageConstraint(),
            new HotWordCoverageConstraint(),
        };

    /// <summary>校验一条候选，把结果写进候选自身的 Report。</summary>
    public ValidationReport Validate(TitleCandidate candidate, TitleContext context)
    {
        var report = new ValidationReport();
        foreach (var c in _constraints)
        {
            ConstraintVerdict v;
            // The failing verdict keeps the constraint's own IsHard. A hard constraint that throws
            // blocks the candidate; a soft one that throws leaves Passed untouched but adds a
            // score of 0 to the soft average.
            try { v = c.Check(candidate, context); }
            catch (Exception e)
            {
                // 约束本身出错——对那条候选不通过，但不拖垮整个校验流程。
                v = ConstraintVerdict.Fail(c.Name, "评估器内部异常：" + e.Message,
                    "这是程序缺陷，请反馈；本条标题按不通过处理", c.IsHard);
            }
            report.Verdicts.Add(v);
        }
        candidate.Report = report;
        return report;
    }

    /// <summary>
    /// 批量校验并按【通过优先、软分次之】排序。
    /// * 排序规则是选优推荐的核心，不是可选项。
    /// Passed==false（硬约束违规）的候选，无论软分多高，一律排在最后。
    ///
    /// 排序键（从大到小）： Passed 布尔，然后 SoftScore，然后 Width
    /// 等分时更长的那条优先 —— 进词域的字符越多，长尾入口越宽。
    /// </summary>
    public List<TitleCandidate> ValidateAndRank(
        IEnumerable<TitleCandidate> candidates, TitleContext context)
    {
        var items = candidates.ToList();
        foreach (var c in items) Validate(c, context);
        return items
            .OrderByDescending(c => c.Report.Passed)      // 全通过的排前；硬约束违规的一律沉到后面
            .ThenByDescending(c => c.Report.SoftScore)    // 同为全通过时，软分高者优先
            .ThenByDescending(c => c.Width)               // 仍并列时，词域更宽者（长尾入口更多）优先
            .ToList();
    }
}
