/*
 * Hard constraint that compares the candidate's width with the context's maximum and, on overflow,
 * says how much to cut.
 */
using TitleOpt.Core.Generation;

namespace TitleOpt.Core.Validation;

/// <summary>
/// 【硬约束：字数上限】
///
/// 为什么不能超：淘宝标题字段有硬上限。超出的部分不会报错——只会被默默截断，
/// 截断点之后的词不会被索引，而你付出了准备词的成本。
/// </summary>
public sealed class MaxCharsConstraint : ITitleConstraint
{
    /// <summary>约束名</summary>
    public string Name => "字数上限";
    public bool IsHard => true;

    public ConstraintVerdict Check(TitleCandidate c, TitleContext ctx)
    {
        int width = c.Width;
        int max = ctx.MaxChars;

        if (width <= max)
            return ConstraintVerdict.Ok(Name);

        // A width equal to the maximum already passed above. The suggested cut halves the
        // overflow, rounding up: an overflow of 5 asks for about 3, and 4 asks for 2.
        int over = width - max;

        // 提示词要“换算成具体要删/要换的量”，这是闭环修复的核心。
        int charToCut = (over + 1) / 2; // 粗估：修饰词多为 2 字/词
        return ConstraintVerdict.Fail(Name,
            $"{width} 字符，超出上限 {max} 字符（超 {over}）",
            $"删掉约 {charToCut} 个汉字，优先删价值最低的修饰词");
    }
}
