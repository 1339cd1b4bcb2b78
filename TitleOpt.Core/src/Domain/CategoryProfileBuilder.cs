/*
 * Turns collected modifier words into per-dimension statistics and a suggested category profile.
 * AnalyzeDimensions deduplicates by exact title and keeps the best-scoring copy, then groups by
 * dimension and reports word counts, hot counts, share and up to five sample words. SuggestProfile
 * builds on that result to derive required dimensions, weights, a standard-product guess and an
 * evidence note. The forbidden-dimension list is always empty, and nothing is saved.
 */
using TitleOpt.Core.Text;

namespace TitleOpt.Core.Domain;

/// <summary>
/// 把"样本里实际出现的修饰词"归纳成一份 <see cref="CategoryProfile"/>（供档案编辑器回填默认值）。
///
/// 接口一次只回 10 条下拉词，所以"样本里没出现 = 用户不需要"的推断会一刀砍掉大量可用词。
/// 档案（标题能写成什么样）是用户自己才知道的，程序无法正确推断，顶多给默认值。
/// 因此本类 **只做数据归纳，不做判断**：
/// <list type="bullet">
///   <item><description>✗ 没出现在样本里就判定禁用——样本只有 10 条，出现不了绝不代表不能用</description></item>
/// </list>
/// 因此这里 **绝不输出 <see cref="CategoryProfile.ForbiddenDimensions"/> 的非空结果**，只能是空数组。
/// </summary>
public static class CategoryProfileBuilder
{
    /// <summary>每个维度最多列出的样本词数。</summary>
    public const int MaxSampleWords = 5;

    /// <summary>
    /// 必备维度的阈值：同一维度下出现的不同词数 ≥ 此值（或含 hot 词）才建议写入必备。
    /// 一次查询最多只有 10 条下拉词，所以"恰好 2 个不同词"已是能辨认的合理下限。
    /// </summary>
    public const int MinWordsForRequired = 2;

    /// <summary>
    /// 把样本词按维度归纳。
    /// 归纳前先按词名去重，同一个词取已识别维度的那条、其次取 hot 的那条（同分再取次数多的）——
    /// 字典序第一不能拿来当结果，否则查询次序会左右归纳结果。
    /// </summary>
    public static List<DimensionUsage> AnalyzeDimensions(IEnumerable<ModifierWord> modifiers)
    {
        // A recognized dimension scores 4 and hot scores 2, so a recognized non-hot copy (4) beats
        // an unrecognized hot one (2); the maximum score is 6.
        static int Score(ModifierWord w) => (w.Dimension != AttributeDimension.Unknown ? 4 : 0) + (w.IsHot ? 2 : 0);

        var result = new List<DimensionUsage>();
        if (modifiers is null) return result;

        // ★hot 是置顶加权，不是排除。
        // ★去重：同词在不同种子下可能一次是 hot、一次不是，按得分取一条，保证结果与查询次序无关。
        var byTitle = new Dictionary<string, ModifierWord>(StringComparer.Ordinal);
        foreach (var m in modifiers)
        {
            // Titles are compared ordinally, so differing case, width or trailing spaces count as
            // separate words.
            if (m is null || String.IsNullOrWhiteSpace(m.Title)) continue;
            if (byTitle.TryGetValue(m.Title, out var prev))
            {
                // Example: title X is seen first as Unknown, hot, count 3 (score 2), then as
                // Brand, not hot, count 1 (score 4), and ends up as the Brand copy. When score and
                // count both tie, the copy seen first stays.
                if (Score(m) > Score(prev) || (Score(m) == Score(prev) && m.OccurrenceCount > prev.OccurrenceCount))
                    byTitle[m.Title] = m;
            }
            else byTitle[m.Title] = m;
        }
        // ★候选词数必须用去重后的，否则和下面的 WordCount 是两套口径。
        var candidateCount = byTitle.Count;

        foreach (var grp in byTitle.Values.GroupBy(w => w.Dimension))
        {
            // Hot words come first, then higher counts, then ordinal title, so SampleWords is the
            // same for the same set of words.
            var words = grp.OrderByDescending(w => w.IsHot)
                           .ThenByDescending(w => w.OccurrenceCount)
                           .ThenBy(w => w.Title, StringComparer.Ordinal)
                           .ToList();
            // Share example: 10 distinct words with 4 in SizeSpec gives 0.4. The zero guard cannot
            // trigger inside the loop, because a group implies at least one word.
            result.Add(new DimensionUsage
            {
                Dimension = grp.Key,
                WordCount = words.Count,
                HotCount = words.Count(w => w.IsHot),
                Share = candidateCount == 0 ? 0 : (double)words.Count / candidateCount,
                SampleWords = words.Take(MaxSampleWords).Select(w => w.Title).ToArray(),
            });
        }
        // Ties on word count and hot count fall back to the enum's numeric order.
        return result.OrderByDescending(u => u.WordCount)
                     .ThenByDescending(u => u.HotCount)
                     .ThenBy(u => u.Dimension)
                     .ToList();
    }

    /// <summary>
    /// 生成一份建议档案。<b>不落库</b>（由调用方决定走"保存"还是"应用"），
    /// 且 <see cref="CategoryProfile.IsSuggestion"/> 恒为 <c>true</c>。
    /// </summary>
    public static CategoryProfile SuggestProfile(string id, string name, string seedWord,
        IEnumerable<ModifierWord> modifiers)
    {
        var dims = AnalyzeDimensions(modifiers);
        var known = dims.Where(u => u.Dimension != AttributeDimension.Unknown).ToList();

        // ---- 必备维度：词数 ≥ 阈值 或 含 hot 词 ----
        // ★Unknown 被排除：它是全部"未识别词"的大桶，不是一个可做搭配的维度。
        var required = known.Where(u => u.WordCount >= MinWordsForRequired || u.HotCount > 0)
                            .Select(u => u.Dimension)
                            .ToArray();

        // ---- 维度权重：1 + 该维度样本词数相对最大值的比例，含 hot 词再 +0.2 ----
        // ★这是"由样本词频推得的相对比例"，不是搜索量或成交金额。
        var maxWords = known.Count == 0 ? 0 : known.Max(u => u.WordCount);
        var weights = new Dictionary<AttributeDimension, double>();
        foreach (var u in known)
        {
            // Example: the largest known dimension has 4 words. A dimension with 2 words and a hot
            // word gets 1 + 0.5 + 0.2 = 1.7, and the largest one without a hot word gets 2.0.
            // Values lie above 1.0 and at most 2.2, and Unknown gets no weight.
            var w = 1.0 + (maxWords <= 0 ? 0 : (double)u.WordCount / maxWords) + (u.HotCount > 0 ? 0.2 : 0);
            weights[u.Dimension] = Math.Round(w, 2);
        }

        // ---- 标品判定：是否出现规格/品牌/兼容/配置维度（启发式） ----
        var isStandard = known.Any(u => u.Dimension is AttributeDimension.SizeSpec
                                                    or AttributeDimension.Brand
                                                    or AttributeDimension.Compatibility
                                                    or AttributeDimension.Spec);

        // ---- 禁用维度：不推断，恒为空 ----
        var forbidden = Array.Empty<AttributeDimension>();

        // total equals the deduplicated word count, since every kept word lands in exactly one
        // group.
        var total = dims.Sum(u => u.WordCount);
        var unknown = dims.FirstOrDefault(u => u.Dimension == AttributeDimension.Unknown)?.WordCount ?? 0;
        // Example: 10 words with 3 Unknown gives 0.7, shown through P0 as 70% (formatting follows
        // the current culture).
        var recognized = total == 0 ? 0 : (double)(total - unknown) / total;

        var evidence = new System.Text.StringBuilder();
        evidence.Append("★建议档案，必须经用户确认才保存。");
        evidence.Append($"统计口径：{total} 个去重修饰词，其中 {unknown} 个未识别维度（维度识别率 {recognized:P0}）；");
        evidence.Append($"必备维度阈值：同维度不同词数 ≥ {MinWordsForRequired} 或含 hot 词。");
        evidence.Append("不推断禁用维度：一次查询只有 10 条下拉词，没出现不等于不适用，硬判禁用会白砍可用词。");
        evidence.Append("权重由样本词频推得，只是相对热度，不是搜索量或转化率。");
        evidence.Append($"标品判定（{(isStandard ? "标品" : "非标品")}）是启发式，按是否出现规格/品牌/兼容/配置维度推的，可能判错。");
        if (total == 0)
            evidence.Append("★本次没有任何修饰词（部分品类确实没有 magic 字段，如实测的保温杯、婴儿推车），此档案无数据支撑，等同空白模板。");

        // A blank seed word yields empty SeedWords and MustKeepContiguous. RequiredDimensions and
        // AutoDiscoveredDimensions receive the same array instance.
        return new CategoryProfile
        {
            Id = id, Name = name,
            SeedWords = String.IsNullOrWhiteSpace(seedWord) ? Array.Empty<string>() : new[] { seedWord },
            IsStandardProduct = isStandard,
            RequiredDimensions = required,
            ForbiddenDimensions = forbidden,
            DimensionWeights = weights,
            MustKeepContiguous = String.IsNullOrWhiteSpace(seedWord) ? Array.Empty<string>() : new[] { seedWord },
            MaxChars = CategoryProfile.DefaultMaxChars,
            MinChars = CategoryProfile.DefaultMinChars,
            AutoDiscoveredDimensions = required,
            IsSuggestion = true,
            EvidenceNote = evidence.ToString(),
        };
    }
}
