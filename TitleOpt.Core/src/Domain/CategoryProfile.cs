/*
 * Describes how titles in one product category should be built: which attribute dimensions are
 * required, forbidden or weighted, extra banned words, terms that must stay unbroken, and a
 * character budget. All data is set through init properties. The methods then answer questions
 * from it. WeightOf zeroes forbidden dimensions before consulting the weight table.
 * MissingRequired diffs a covered set against the required list. Validate reports internal
 * contradictions as readable messages. Describe renders everything into multi-line text, with
 * weights sorted from high to low.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TitleOpt.Core.Domain;

/// <summary>
/// 一个商品类目的"标题长什么样才对"的完整说明书：
/// 必备维度、禁用维度、维度权重、额外禁词、不可拆开的词与字符预算。
/// </summary>
public sealed class CategoryProfile
{
    /// <summary>维度权重的免责语：权重是经验默认值，需按类目实测调整。</summary>
    public const string WeightDisclaimer =
        "★维度权重是经验默认值，没有数据支撑，建议按你自己的类目实测调整";

    /// <summary>建议档案里权重的免责语——词是真的，权重是频率，两者要分开说。</summary>
    public const string SuggestedWeightDisclaimer =
        "★维度权重由样本词频推得，只是相对热度，不是搜索量也不是转化率，建议按你自己的类目实测调整";

    /// <summary>淘宝标题字符上限。</summary>
    public const int DefaultMaxChars = 60;
    /// <summary>软下限。低于它就算"空洞"，但不强制。</summary>
    public const int DefaultMinChars = 55;

    /// <summary>是否标品。</summary>
    public bool IsStandardProduct { get; init; }

    /// <summary>
    /// 是否是自动发现的建议档案。
    /// true 时描述里带 <see cref="SuggestedWeightDisclaimer"/>，未经确认不应保存。
    /// </summary>
    public bool IsSuggestion { get; init; }

    /// <summary>
    /// Used by CategoryPresets.ById for case-insensitive lookup. Validate flags it when blank.
    /// </summary>
    public string Id { get; init; } = "";

    /// <summary>
    /// Besides being displayed, the name is split on "/" to supply extra keywords for guessing a
    /// category from a seed word.
    /// </summary>
    public string Name { get; init; } = "";

    public string[] SeedWords { get; init; } = Array.Empty<string>();

    public AttributeDimension[] RequiredDimensions { get; init; } = Array.Empty<AttributeDimension>();

    public AttributeDimension[] ForbiddenDimensions { get; init; } = Array.Empty<AttributeDimension>();

    /// <summary>
    /// Dimensions missing from this table fall back to DefaultWeight, unless they are forbidden.
    /// </summary>
    public IReadOnlyDictionary<AttributeDimension, double> DimensionWeights { get; init; }
        = new Dictionary<AttributeDimension, double>();

    public double DefaultWeight { get; init; } = 1.0;

    public string[] ExtraBannedWords { get; init; } = Array.Empty<string>();

    public string ComplianceNote { get; init; } = "";

    /// <summary>
    /// Terms that title building should keep as one unbroken run of characters. Describe lists
    /// them.
    /// </summary>
    public string[] MustKeepContiguous { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Validate rejects values above DefaultMaxChars (60) and any MinChars that is not below this
    /// value.
    /// </summary>
    public int MaxChars { get; init; } = DefaultMaxChars;

    public int MinChars { get; init; } = DefaultMinChars;

    public AttributeDimension[] AutoDiscoveredDimensions { get; init; } = Array.Empty<AttributeDimension>();

    public string EvidenceNote { get; init; } = "";

    /// <summary>
    /// 某维度该被优先考虑的权重。禁用维度恒为 0（不是"低优先级"，是"不该出现"）。
    /// 没出现在权重表里的维度返回 <see cref="DefaultWeight"/>。
    /// </summary>
    public double WeightOf(AttributeDimension d)
    {
        // The forbidden check runs first, so a dimension that is both forbidden and weighted still
        // gets 0. WomenDress forbids Compatibility, so it returns 0.
        if (!IsDimensionUseful(d)) return 0.0; // 禁用维度恒为 0，优先于所有权重
        // For WomenDress, Occasion returns 1.2 from the table, while Form is not listed and
        // returns DefaultWeight (1.0).
        return DimensionWeights.TryGetValue(d, out var w) ? w : DefaultWeight;
    }

    /// <summary>
    /// Linear search over a small array. A dimension counts as useful unless it is listed as
    /// forbidden.
    /// </summary>
    public bool IsDimensionUseful(AttributeDimension d)
        => Array.IndexOf(ForbiddenDimensions, d) < 0;

    /// <summary>是否必备维度。</summary>
    public bool IsRequired(AttributeDimension d)
        => Array.IndexOf(RequiredDimensions, d) >= 0;

    /// <summary>
    /// 给定一组已覆盖的维度，返回缺失的必备维度。
    /// </summary>
    public AttributeDimension[] MissingRequired(IEnumerable<AttributeDimension> covered)
    {
        // A null covered set is treated as empty, so every required dimension is reported missing.
        // Duplicates in covered are harmless.
        var have = new HashSet<AttributeDimension>(covered ?? Enumerable.Empty<AttributeDimension>());
        // The result keeps the order of RequiredDimensions and is a new array each call.
        return RequiredDimensions.Where(d => !have.Contains(d)).ToArray();
    }

    /// <summary>
    /// 自检一个档案内部是否自洽。返回空列表 = 没发现明显问题。
    /// </summary>
    public IReadOnlyList<string> Validate()
    {
        // Checks are independent, so one profile can collect several messages. An empty list means
        // no issue was detected.
        var issues = new List<string>();
        if (string.IsNullOrWhiteSpace(Id))
            issues.Add("Id 为空");
        if (string.IsNullOrWhiteSpace(Name))
            issues.Add("Name 为空");
        if (MinChars <= 0)
            issues.Add($"MinChars 必须大于 0（当前 {MinChars}）");
        if (MinChars >= MaxChars)
            issues.Add($"MinChars({MinChars}) 必须小于 MaxChars({MaxChars})");
        if (MaxChars > DefaultMaxChars)
            issues.Add($"MaxChars({MaxChars}) 超过淘宝上限 {DefaultMaxChars}");

        // 必备却又被禁用——自相矛盾。
        foreach (var d in RequiredDimensions
                     .Where(d => !IsDimensionUseful(d)))
            issues.Add($"维度 {DimensionName(d)} 同时被列为必备和禁用，自相矛盾");

        // 权重必须非负；允许 0（表示"知道有但不值得占字数"）
        foreach (var (d, w) in DimensionWeights)
            if (w < 0) issues.Add($"维度 {DimensionName(d)} 权重为负（{w}）");

        return issues;
    }

    /// <summary>生成可读的档案说明，维度权重按从高到低排列。</summary>
    public string Describe()
    {
        // Builds the text in a fixed section order, and optional sections are skipped when empty.
        var sb = new System.Text.StringBuilder();
        sb.Append(Name).Append('（').Append(IsStandardProduct ? "标品" : "非标品")
          .Append("）｜字符预算 ").Append(MinChars).Append(" 到 ").Append(MaxChars).Append(" 字符");
        if (IsSuggestion) sb.Append("｜★建议档案，未经确认不应保存");
        sb.AppendLine();

        sb.Append("必备维度（尽量各占一席）：").AppendLine(Join(RequiredDimensions));
        sb.Append("禁用维度（出现即当噪声剔除）：").AppendLine(
            ForbiddenDimensions.Length == 0 ? "无" : Join(ForbiddenDimensions));

        if (DimensionWeights.Count > 0)
        {
            // Sorts highest weight first, breaking ties by enum order. The "0.0##" format prints 2
            // as "2.0" and 1.25 as "1.25".
            var ordered = DimensionWeights
                .OrderByDescending(kv => kv.Value)
                .ThenBy(kv => kv.Key)
                .Select(kv => $"{DimensionName(kv.Key)} {kv.Value:0.0##}");
            sb.Append("维度权重：").AppendLine(string.Join(" > ", ordered));
        }
        // A disclaimer is always printed. Suggested profiles get the frequency-based wording
        // instead of the default one.
        sb.AppendLine(IsSuggestion ? SuggestedWeightDisclaimer : WeightDisclaimer);

        if (MustKeepContiguous.Length > 0)
            sb.Append("不可拆开的词：").AppendLine(string.Join("、", MustKeepContiguous));

        if (ExtraBannedWords.Length > 0)
        {
            sb.Append("额外禁词/高风险词 ")
              .Append(ExtraBannedWords.Length)
              .Append(" 个：")
              .AppendLine(string.Join("、", ExtraBannedWords));
            // The compliance note is printed only inside the banned-words section, so it does not
            // appear when the profile has no banned words.
            if (!string.IsNullOrWhiteSpace(ComplianceNote))
                sb.AppendLine("依据与放行条件：" + ComplianceNote);
        }

        if (AutoDiscoveredDimensions.Length > 0)
            sb.Append("自动发现的维度（来自真实采集数据统计，需你确认）：")
              .AppendLine(Join(AutoDiscoveredDimensions));

        if (!string.IsNullOrWhiteSpace(EvidenceNote))
            sb.AppendLine(EvidenceNote);

        if (SeedWords.Length > 0)
            sb.Append("建议种子词：").AppendLine(string.Join("、", SeedWords));

        // TrimEnd removes the newline left by the last AppendLine.
        return sb.ToString().TrimEnd();
    }

    private static string Join(AttributeDimension[] dims)
        => dims.Length == 0 ? "无" : string.Join("、", dims.Select(DimensionName));

    /// <summary>
    /// Maps each dimension to its display label. Any value not listed, such as an unnamed numeric
    /// enum value, shows as "未识别".
    /// </summary>
    public static string DimensionName(AttributeDimension d) => d switch
    {
        AttributeDimension.Length => "长度",
        AttributeDimension.Sleeve => "袖长",
        AttributeDimension.Season => "季节",
        AttributeDimension.Fit => "版型身材",
        AttributeDimension.Material => "材质",
        AttributeDimension.Style => "风格",
        AttributeDimension.Audience => "人群",
        AttributeDimension.Occasion => "场景",
        AttributeDimension.Color => "颜色",
        AttributeDimension.SizeSpec => "尺寸规格",
        AttributeDimension.Brand => "品牌",
        AttributeDimension.Compatibility => "型号兼容",
        AttributeDimension.Spec => "配置参数",
        AttributeDimension.Function => "功能功效",
        AttributeDimension.Form => "形态款式",
        AttributeDimension.Packaging => "数量包装",
        AttributeDimension.PriceTier => "价位促销",
        _ => "未识别",
    };

    /// <summary>
    /// For example, WomenDress renders as "women-dress 女装/连衣裙（必备 7 维 / 禁用 3 维）".
    /// </summary>
    public override string ToString()
        => $"{Id} {Name}（必备 {RequiredDimensions.Length} 维 / 禁用 {ForbiddenDimensions.Length} 维）"
           + (IsSuggestion ? " ★建议" : "");
}
