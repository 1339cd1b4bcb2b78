/*
 * Carries generation settings; character limits are read through from the profile, and
 * AllContiguous merges the profile's contiguous phrases with the pinned phrases.
 */
using TitleOpt.Core.Domain;

namespace TitleOpt.Core.Generation;

/// <summary>
/// 标题生成的业务上下文：类目画像、固定词与授权品牌词。
/// </summary>
public sealed class TitleContext
{
    /// <summary>类目画像（决定最大字符数、维度与固定要素）。</summary>
    public CategoryProfile Profile { get; init; } = CategoryPresets.Generic;

    /// <summary>输出最大字符数。承载在 <c>Profile.MaxChars</c>，避免两处规则漂移。</summary>
    public int MaxChars => Profile.MaxChars;

    /// <summary>输出最小字符数。承载在 <c>Profile.MinChars</c>。</summary>
    public int MinChars => Profile.MinChars;

    /// <summary>行业固定必须出现的词（如"运动服""蛋白粉""A4纸"），可按策略调整顺序。</summary>
    public List<string> PinnedPhrases { get; init; } = new();

    /// <summary>品牌授权识别词。只有调用方确认的品牌词才会被当作品牌 token。</summary>
    public List<string> AuthorizedBrands { get; init; } = new();

    /// <summary>
    /// 必须连续出现的短语——来自 <c>Profile.MustKeepContiguous</c> 与
    /// <c>PinnedPhrases</c>（如"运动服""保温杯"），去空白、去重后返回。
    /// </summary>
    public List<string> AllContiguous()
    {
        var list = new List<string>();
        // Profile phrases come first, so they keep precedence when pinned phrases duplicate them.
        foreach (var phrase in Profile.MustKeepContiguous.Concat(PinnedPhrases))
        {
            if (string.IsNullOrWhiteSpace(phrase)) continue;
            var p = phrase.Trim();
            // Ordinal deduplication after trimming: MustKeepContiguous ["保温杯"] plus PinnedPhrases
            // [" 保温杯 ", ""] gives ["保温杯"].
            if (!list.Contains(p, StringComparer.Ordinal)) list.Add(p);
        }
        return list;
    }
}
