using TitleOpt.Core.Generation;

namespace TitleOpt.Core.Validation;

/// <summary>一条标题约束：硬约束违反即作废，软约束只给分。</summary>
public interface ITitleConstraint
{
    /// <summary>约束名</summary>
    string Name { get; }

    /// <summary>是否硬约束。</summary>
    bool IsHard { get; }

    /// <summary>判定一条候选标题。</summary>
    ConstraintVerdict Check(TitleCandidate c, TitleContext ctx);
}
