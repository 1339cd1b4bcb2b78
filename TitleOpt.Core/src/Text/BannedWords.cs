/*
 * Maps each BannedCategory to a Chinese label and a default explanation, and defines
 * BannedWordEntry, an immutable banned-word record whose word, suggestion and reason are
 * normalised on construction. ReasonOrDefault uses the category's default text when an entry has
 * no reason of its own. ToString joins the category label, the word and any suggestion for
 * display. Categories not listed in either switch get a generic label and reason from the discard
 * arms.
 */
using System;

namespace TitleOpt.Core.Text;

/// <summary>
/// 【违禁词类别说明】
/// 给每个违禁词类别提供中文标签和默认理由。
/// </summary>
public static class BannedCategoryInfo
{
    /// <summary>
    /// 类别的中文标签
    /// </summary>
    public static string Label(BannedCategory category) => category switch
    {
        BannedCategory.Superlative => "极限词",
        BannedCategory.FakeAuthority => "虚假权威",
        BannedCategory.AbsoluteEffect => "绝对功效承诺",
        BannedCategory.MedicalClaim => "医疗用语",
        BannedCategory.Superstition => "迷信用语",
        BannedCategory.InducedAction => "诱导行为",
        _ => "其它禁用词"
    };

    /// <summary>无自定义理由时用的说明文。每条都给出【为什么不许用】，
    /// 而不是只喊“禁止使用”。</summary>
    public static string DefaultReason(BannedCategory category) => category switch
    {
        BannedCategory.Superlative =>
            "《广告法》第九条禁止“国家级/最高级/最佳”等绝对化用语。新法起罚点 20 万元，且有职业索赔人专门盯电商标题。",
        BannedCategory.FakeAuthority =>
            "虚假权威背书。《广告法》明令禁止“国家免检/驰名商标/央视认证”一类表述，无法举证即属虚假宣传。",
        BannedCategory.AbsoluteEffect =>
            "绝对化功效承诺。做不到即构成虚假宣传，也是买家退款纠纷里最容易被判卖家责任的表述。",
        BannedCategory.MedicalClaim =>
            "非药品/医疗器械类目不得使用医疗用语。若本类目确有资质（如消毒产品备案），请把该词加入白名单放行。",
        BannedCategory.Superstition =>
            "封建迷信内容。平台会下架商品并扣分，属于内容违规而非广告违规。",
        BannedCategory.InducedAction =>
            "诱导互动/站外引流（点赞、收藏、关注、转发、好评返现）。平台按恶意营销处理，会限流甚至下架。",
        _ => "平台或本品类规则禁用词。"
    };
}
/// <summary>
/// Immutable once built: all four properties are set only in the constructor.
/// </summary>
public sealed class BannedWordEntry
{
    public BannedWordEntry(string word, BannedCategory category,
                           string suggestion = null, string reason = null)
    {
        // A null word becomes an empty string, so Word is never null.
        Word = (word ?? "").Trim();
        Category = category;
        // 建议词、理由统一 Trim，避免调用方传入带首尾空格的串时
        // 导致"建议改「XX 」"与原文不一致、或等价性判断漏检。
        Suggestion = string.IsNullOrWhiteSpace(suggestion) ? null : suggestion.Trim();
        // Reason follows the same rule as Suggestion: a whitespace-only value becomes null, which
        // makes ReasonOrDefault fall back to the category text.
        Reason = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();
    }

    /** 词条字面 */
    public string Word { get; }
    /** 分类 */
    public BannedCategory Category { get; }
    /** 替换建议 */
    public string Suggestion { get; }
    /** 反馈理由 给调用方/用户看为什么不能用这个词*/
    public string Reason { get; }

    /// <summary>
    /// 命中后展示给调用方/用户的理由。自定义理由优先，否则给出该类别的
    /// 【通用】说明（不是该词的特定原因 —— 调用方若要给出词级理由，应填 Reason）。
    /// </summary>
    public string ReasonOrDefault => !string.IsNullOrWhiteSpace(Reason)
        ? Reason
        : BannedCategoryInfo.DefaultReason(Category);

    /// <summary>
    /// Example: word 最好, category Superlative and suggestion 优选 print as [极限词] 最好 → 优选. Without a
    /// suggestion the arrow part is dropped.
    /// </summary>
    public override string ToString()
        => "[" + BannedCategoryInfo.Label(Category) + "] " + Word +
           (Suggestion == null ? "" : " → " + Suggestion);
}
