using System;
using TitleOpt.Core.Generation;
using TitleOpt.Core.Text;

namespace TitleOpt.Core.Validation;

/// <summary>
/// 【单条约束的判定】
/// 一个 ConstraintVerdict 只回答一个问题：这条标题有没有违反【某一条】规则。
///
/// ★ 核心设计：硬约束与软约束分开
///
///   硬约束（Hard）—— 违反即作废。
///   例如：字数超出上限、核心词缺失、含违禁词、堆砌词根、出现禁用维度。
///   这类标题即使再“搜得全”，也无法匹配核心意图，或者直接触犯广告法。
///   生成器必须丢弃并重生。
///
///   软约束（Soft）—— 不通过只扣分，不作废。
///   例如：热词覆盖度、属性维度覆盖度、预算使用率。
///   这类约束给出 0~1 的得分，用于在多个【合格】候选之间排序。
///
/// 为什么要区分？
///   如果用总分阈值，分数可以互相抵消——一个词根重复 4 次 + 缺核心词，总分仍可能过线，
///   于是这条作废标题反而混进了优先候选。硬约束绝不能“抵消”。
///
/// 循环防护
///   Fix 文本会被反馈回生成器驱动下一轮重生（ValidationReport.FeedbackForRegeneration）。
///   Fix 必须是【可执行的具体动作】（“删掉 3 个字符”），
///   不能是泛泛的“请优化”——否则生成器不知道该改哪里，
///   会原样输出或来回震荡。所有约束的 Fix 都遵守这一点。
/// </summary>
public sealed class ConstraintVerdict
{
    /// <summary>通过？</summary>
    public bool Passed { get; init; }

    /// <summary>
    /// 是否硬约束。
    /// ★ 注意：“通过了”不等于“硬约束”。
    ///   一个满足硬约束的标题依然可能只有很低的软约束得分。
    /// </summary>
    public bool IsHard { get; init; }

    /// <summary>
    /// 得分，0~1。
    /// 取值作用：同一轮校验通过的多个候选之间排序（只有软约束参与平均）。
    /// </summary>
    public double Score { get; init; }

    /// <summary>
    /// 判定依据——写给用户看的自然语言。
    /// 例如：“停顿词「和」占 5 字符，会稀释相邻词的权重”
    /// 不得写成：“engine: low-stopword-ratio”（那是写给程序员的）。
    /// </summary>
    public string Reason { get; init; }

    /// <summary>
    /// 修正指引——给【下一轮生成器】看的，也必须具体可执行。
    /// 例如：“把“怎么样”换成「性价比高」，腾出 5 字符给长尾词”
    /// 以及：“删掉末尾的「包邮」，用于加 2 个属性词”
    /// 禁止：“请优化”、“提高质量”、“让标题更好”——这些不可执行，会造成反馈震荡。
    /// </summary>
    public string Fix { get; init; }

    /// <summary>
    /// 约束名
    /// </summary>
    public string ConstraintName { get; init; } = "";

    //  便捷创建
    public static ConstraintVerdict Ok(string name, bool hard = true, double score = 1.0)
        => new() { ConstraintName = name, Passed = true, IsHard = hard, Score = score };

    /// <summary>
    /// A failed verdict always scores 0 and keeps the caller's hard flag, so a failing soft
    /// constraint still lowers the soft average instead of blocking the title.
    /// </summary>
    public static ConstraintVerdict Fail(string name, string reason, string fix = null, bool hard = true)
        => new() { ConstraintName = name, Passed = false, IsHard = hard, Reason = reason, Fix = fix, Score = 0 };

    /// <summary>
    /// Soft verdicts always count as passed; only the clamped 0 to 1 score carries the result, so a
    /// raw 1.3 is stored as 1.0.
    /// </summary>
    public static ConstraintVerdict Soft(string name, double score, string reason = null, string fix = null)
        => new() { ConstraintName = name, Passed = true, IsHard = false,
                   Score = Math.Clamp(score, 0, 1), Reason = reason, Fix = fix };

    /// <summary>
    /// Reason is left off when null, so Ok verdicts print just the pass marker and the name.
    /// </summary>
    public override string ToString()
        => (Passed ? "通过" : "★不通过") + " " + ConstraintName + (Reason == null ? "" : "：" + Reason);
}
