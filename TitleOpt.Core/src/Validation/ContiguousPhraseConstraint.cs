/*
 * Holds two hard constraints on title wording. The first takes every must-be-contiguous phrase
 * from the context and reports a phrase only when it is missing as an ordinal substring while all
 * of its characters still appear somewhere in the title. The second asks a word-root extractor for
 * repeated roots and fails with the total number of wasted characters. Both pass when they find
 * nothing, and both name each offending phrase or root in the failure message.
 */
using System.Linq;
using TitleOpt.Core.Generation;
using TitleOpt.Core.Text;

namespace TitleOpt.Core.Validation;

/// <summary>
/// 【硬约束：关键词必须保持连续 ——不能被其它词拆开】+ 【词域紧密排列】
///
/// 搜索词中间插入的噪音相当于分词边界，整体词会失效。
///
/// 例：目标是整体词「中小学课外书」。
///   「中小学 1-6 年级课外正版书籍…」→ 中间插了别的字 → 整体词失效。
///   应写成「中小学课外书 1-6年级 课外正版书籍阅读…」。
///
/// 本约束校验：给定的每个「必须连续」短语，在标题里是否原样出现。
/// 本约束不假设分隔符号，只校验短语本身的连续出现。
/// </summary>
public sealed class ContiguousPhraseConstraint : ITitleConstraint
{
    /// <summary> 约束名 </summary>
    public string Name => "紧密排列";
    public bool IsHard => true;

    public ConstraintVerdict Check(Generation.TitleCandidate c, Generation.TitleContext ctx)
    {
        var phrases = ctx.AllContiguous();
        if (phrases.Count == 0) return ConstraintVerdict.Ok(Name);

        var broken = new System.Collections.Generic.List<string>();
        foreach (var p in phrases)
        {
            if (c.Title.Contains(p, System.StringComparison.Ordinal)) continue;

            // 每个字都在，但顺序被打散，才判为不连续
            bool allCharsPresent = p.All(ch => c.Title.Contains(ch));
            // A phrase with any character absent from the title is skipped, not reported. Only a
            // phrase whose characters are all present but not adjacent counts as broken; for
            // example, 课外书 is broken in a title that holds 课外正版书籍.
            if (!allCharsPresent)
                continue;

            broken.Add(p);
        }

        if (broken.Count == 0) return ConstraintVerdict.Ok(Name);

        return ConstraintVerdict.Fail(Name,
            "这些词被拆开了：" + string.Join("、", broken),
            "把它们各自拼成连续的一段，中间不要插入其它词",
            hard: true);
    }
}

/// <summary>
/// 【硬约束：无重复词根】
///
/// 同一词根重复出现只占一个匹配位，多写的字符换不来新的匹配。
///
/// 结论——这不是风格偏好，是【付出了字符、换不来匹配】的机制性浪费。
///</summary>
public sealed class NoRepeatedRootConstraint : ITitleConstraint
{
    private readonly WordRootExtractor _roots;

    public NoRepeatedRootConstraint(WordRootExtractor roots = null) =>
        _roots = roots ?? new WordRootExtractor();

    /// <summary>约束名</summary>
    public string Name => "无重复词根";
    public bool IsHard => true;

    public ConstraintVerdict Check(TitleCandidate c, TitleContext ctx)
    {
        var repeats = _roots.FindRepeats(c.Title);
        if (repeats.Count == 0) return ConstraintVerdict.Ok(Name);

        // Sums WastedChars across all repeated roots, so two roots wasting 2 and 3 give 5.
        int wasted = repeats.Sum(r => r.WastedChars);
        return ConstraintVerdict.Fail(Name,
            $"重复词根 {string.Join("、", repeats.Select(r => $"「{r.Root}」×{r.Count}"))}，浪费 {wasted} 字符",
            $"删掉重复的那些，腾出的 {wasted} 字符用来加新词（词根重复不会提升匹配）",
            hard: true);
    }
}
