/*
 * Hard constraint that mirrors the upper limit: a width below the context's minimum fails and
 * reports the shortfall.
 */
using TitleOpt.Core.Generation;
using TitleOpt.Core.Text;

namespace TitleOpt.Core.Validation;

/// <summary>
/// 【硬约束：字数下限】
///
/// 只要没写够字符数，标题就不算及格生成结果——不是“软提醒”，是返工红线。
///
/// 为什么下限也要硬：
///   淘宝标题字段里，凡没用满的部分都等于白扔——
///   写少了就是自己把长尾入口关掉一部分。
/// </summary>
public sealed class MinCharsConstraint : ITitleConstraint
{
    /// <summary>约束名</summary>
    public string Name => "字数下限";
    public bool IsHard => true;

    public ConstraintVerdict Check(TitleCandidate c, TitleContext ctx)
    {
        int width = c.Width;
        int min = ctx.MinChars;

        if (width >= min)
            return ConstraintVerdict.Ok(Name);

        // A width equal to the minimum passes. The suggested addition halves the shortfall,
        // rounding up, so a shortfall of 7 asks for about 4.
        int need = min - width;
        return ConstraintVerdict.Fail(Name,
            $"只有 {width} 字符，低于下限 {min} 字符（淘宝标题要用满，短了等于白扔流量入口）",
            $"再加约 {(need + 1) / 2} 个汉字的修饰词，优先补未覆盖的必备维度");
    }
}
