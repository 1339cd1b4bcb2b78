/*
 * Holds the seven built-in category profiles plus a fallback profile, and lets callers find one by
 * Id or guess one from a seed word. Each profile is a fixed, immutable-by-init object whose weight
 * table is built by the small helper W. Lookups walk the All list in its declared order. That
 * order decides both which profile ById returns first and which profile wins a tie in guessing.
 * ById also checks the fallback separately. Guessing never yields it, and GuessOrGeneric supplies
 * it as the default when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TitleOpt.Core.Domain;

/// <summary>
/// 内置七个品类档案 + Generic 兜底。
/// </summary>
public static class CategoryPresets
{
    // ------------------------------------------------------------------
    //  女装/连衣裙
    // ------------------------------------------------------------------
    public static CategoryProfile WomenDress { get; } = new()
    {
        Id = "women-dress",
        Name = "女装/连衣裙",
        SeedWords = new[] { "连衣裙", "女装", "长裙", "半身裙", "碎花裙", "针织裙" },
        IsStandardProduct = false,   // 服装靠季节/材质/袖长等属性区分，不是标品

        RequiredDimensions = new[]
        {
            AttributeDimension.Length,     // 别只写"裙子"，要写中长款/长款
            AttributeDimension.Sleeve,
            AttributeDimension.Season,
            AttributeDimension.Fit,
            AttributeDimension.Style,
            AttributeDimension.Audience,
            AttributeDimension.Material,
        },
        ForbiddenDimensions = new[]
        {
            AttributeDimension.SizeSpec,
            AttributeDimension.Compatibility,
            AttributeDimension.Spec,
        },
        DimensionWeights = W(
            (AttributeDimension.Fit, 2.0),
            (AttributeDimension.Season, 1.8),
            (AttributeDimension.Length, 1.6),
            (AttributeDimension.Style, 1.5),
            (AttributeDimension.Audience, 1.5),
            (AttributeDimension.Sleeve, 1.3),
            (AttributeDimension.Material, 1.2),
            (AttributeDimension.Occasion, 1.2),
            (AttributeDimension.Packaging, 0.9),
            (AttributeDimension.Color, 0.8),
            (AttributeDimension.Brand, 0.6),
            (AttributeDimension.PriceTier, 0.4)
        ),

        ExtraBannedWords = new[]
        {
            "瘦十斤", "减龄十岁",          // 夸张效果
            "纯手工", "抗菌", "防晒", "纯天然", // 未经证明
        },

        ComplianceNote =
            "防晒/抗菌 需 UPF 或抗菌率检测报告才可宣称；瘦十斤/减龄十岁 属绝对化效果承诺；"
            + "纯手工/纯天然 需实证。有资质的商家可在软件里逐词放行。",

        MustKeepContiguous = new[] { "连衣裙" },
    };

    // ------------------------------------------------------------------
    //  数码配件/笔记本电脑包
    // ------------------------------------------------------------------
    public static CategoryProfile DigitalLaptopBag { get; } = new()
    {
        Id = "digital-laptop-bag",
        Name = "数码配件/笔记本电脑包",
        SeedWords = new[] { "笔记本电脑包", "电脑包", "笔记本内胆包", "笔记本电脑支架", "笔记本散热器" },
        IsStandardProduct = true,

        RequiredDimensions = new[]
        {
            AttributeDimension.SizeSpec,    // 屏幕尺寸是硬指标
            AttributeDimension.Form,
            AttributeDimension.Brand,
            AttributeDimension.Compatibility,
        },
        ForbiddenDimensions = new[]
        {
            AttributeDimension.Fit,
            AttributeDimension.Sleeve,
            AttributeDimension.Length,
        },
        DimensionWeights = W(
            (AttributeDimension.SizeSpec, 2.0),
            (AttributeDimension.Brand, 2.0),
            (AttributeDimension.Compatibility, 1.8),
            (AttributeDimension.Form, 1.6),
            (AttributeDimension.Spec, 1.4),
            (AttributeDimension.Material, 1.2),
            (AttributeDimension.Function, 1.2),
            (AttributeDimension.Audience, 1.0),
            (AttributeDimension.Occasion, 0.9),
            (AttributeDimension.Style, 0.8),
            (AttributeDimension.Color, 0.7),
            (AttributeDimension.Packaging, 0.6),
            (AttributeDimension.PriceTier, 0.4)
        ),

        ExtraBannedWords = new[]
        {
            "原装", "原厂", "官方授权", "防水", "军工级", "无辐射",
        },

        ComplianceNote =
            "原装/原厂/官方授权 需品牌授权文件；防水 需 IP 防护等级检测；"
            + "军工级/无辐射 属无法证实的绝对化表述。有授权或检测报告的可放行。",

        MustKeepContiguous = new[]
        {
            "笔记本电脑包", "笔记本电脑", "内胆包", "电脑支架",
        },
    };

    // ------------------------------------------------------------------
    //  鞋类/运动鞋
    //  半标品：品牌与鞋型是强标识，但服装版型维度不适用。
    // ------------------------------------------------------------------
    public static CategoryProfile Sneaker { get; } = new()
    {
        Id = "shoes-sneaker",
        Name = "鞋类/运动鞋",
        SeedWords = new[] { "运动鞋", "跑步鞋", "板鞋", "休闲鞋", "帆布鞋", "篮球鞋" },
        IsStandardProduct = true,

        RequiredDimensions = new[]
        {
            AttributeDimension.Audience,
            AttributeDimension.Function,
            AttributeDimension.Brand,
            AttributeDimension.Form,
            AttributeDimension.Style,
            AttributeDimension.Season,
        },
        ForbiddenDimensions = new[]
        {
            AttributeDimension.Fit,
            AttributeDimension.Sleeve,
            AttributeDimension.Length,
        },
        DimensionWeights = W(
            (AttributeDimension.Function, 1.9),
            (AttributeDimension.Brand, 1.9),
            (AttributeDimension.Form, 1.7),
            (AttributeDimension.Audience, 1.6),
            (AttributeDimension.Style, 1.3),
            (AttributeDimension.Season, 1.3),
            (AttributeDimension.Material, 1.1),
            (AttributeDimension.Occasion, 1.0),
            (AttributeDimension.Color, 0.9),
            (AttributeDimension.SizeSpec, 0.7),
            (AttributeDimension.PriceTier, 0.4)
        ),

        ExtraBannedWords = new[]
        {
            // 仿品暗语与承诺性极限词
            "纯原", "公司级", "顶级复刻", "代购正品", "假一赔十", "外贸原单",
        },

        ComplianceNote =
            "纯原/公司级/顶级复刻/代购正品/外贸原单 是仿品暗语，平台重点打击（下架加扣分）；假一赔十 属承诺性极限词。"
            + "正品授权商家用品牌词本身没问题，不要用这些暗语。",

        MustKeepContiguous = new[] { "运动鞋", "跑步鞋", "板鞋", "休闲鞋" },

        EvidenceNote =
            "半标品判定：品牌与鞋型是强标识（实测样本含 耐克/阿迪达斯/安踏/特步 与 跑步鞋/板鞋/高帮鞋），故 IsStandardProduct 取 true 以启用品牌与型号优先策略；"
            + "但服装版型维度不适用，已列入禁用。",
    };

    // ------------------------------------------------------------------
    //  家居日用/保温杯
    //  置信度偏低（见 EvidenceNote）。
    // ------------------------------------------------------------------
    public static CategoryProfile Thermos { get; } = new()
    {
        Id = "home-thermos",
        Name = "家居日用/保温杯",
        SeedWords = new[] { "保温杯", "保温壶", "焖烧罐", "水杯", "保温杯套", "吸管杯" },
        IsStandardProduct = true,

        RequiredDimensions = new[]
        {
            AttributeDimension.SizeSpec,    // 容量是核心属性（400ml/500ml/1000ml）
            AttributeDimension.Material,    // 不锈钢/真空
            AttributeDimension.Function,   // 保温/保冷时长
            AttributeDimension.Form,
            AttributeDimension.Packaging,
        },
        ForbiddenDimensions = new[]
        {
            AttributeDimension.Fit,
            AttributeDimension.Sleeve,
            AttributeDimension.Length,
        },
        DimensionWeights = W(
            (AttributeDimension.SizeSpec, 2.0),
            (AttributeDimension.Function, 1.9),
            (AttributeDimension.Material, 1.6),
            (AttributeDimension.Form, 1.5),
            (AttributeDimension.Audience, 1.4),
            (AttributeDimension.Packaging, 1.3),
            (AttributeDimension.Occasion, 1.2),
            (AttributeDimension.Style, 1.1),
            (AttributeDimension.Brand, 1.0),
            (AttributeDimension.Color, 0.9),
            (AttributeDimension.PriceTier, 0.4)
        ),

        ExtraBannedWords = new[]
        {
            // 需检测报告或资质的宣称，以及绝对化表述
            "食品级", "无毒无害", "24小时保温", "防摔不碎", "医用级",
        },

        ComplianceNote =
            "食品级/医用级 需相应检测与资质；24小时保温 属具体性能承诺，需检测报告支撑；"
            + "无毒无害/防摔不碎 属绝对化表述。有检测报告的可放行并注明实测条件。",

        MustKeepContiguous = new[] { "保温杯", "保温壶", "焖烧罐" },

        EvidenceNote =
            "★置信度偏低：实测该品类接口没有返回 magic 修饰词（保温杯与婴儿推车都没有），"
            + "本档案的维度是从下拉词本身与品类常识推的，没有修饰词标签组支撑。建议按你自己的类目实测调整。",
    };

    // ------------------------------------------------------------------
    //  食品/宠物食品
    //  食品类目的禁用词来自《食品安全法》《广告法》。
    // ------------------------------------------------------------------
    public static CategoryProfile PetFood { get; } = new()
    {
        Id = "food-petfood",
        Name = "食品/宠物食品",
        SeedWords = new[] { "猫粮", "狗粮", "幼猫猫粮", "成猫猫粮", "冻干猫粮", "猫零食" },
        IsStandardProduct = true,

        RequiredDimensions = new[]
        {
            AttributeDimension.Audience,    // 幼猫/成猫/全价/室内
            AttributeDimension.Packaging,
            AttributeDimension.Function,    // 益生菌/低敏/补钙/化毛
            AttributeDimension.SizeSpec,    // 净含量 400g/2kg
            AttributeDimension.Material,
        },
        ForbiddenDimensions = new[]
        {
            AttributeDimension.Fit,
            AttributeDimension.Sleeve,
            AttributeDimension.Length,
            AttributeDimension.Style,
        },
        DimensionWeights = W(
            (AttributeDimension.Audience, 1.9),
            (AttributeDimension.Material, 1.7),
            (AttributeDimension.Function, 1.7),     // 益生菌/低敏/防应激
            (AttributeDimension.Packaging, 1.6),
            (AttributeDimension.SizeSpec, 1.5),
            (AttributeDimension.Brand, 1.2),
            (AttributeDimension.Occasion, 0.8),
            (AttributeDimension.PriceTier, 0.6),
            (AttributeDimension.Color, 0.3)
        ),

        ExtraBannedWords = new[]
        {
            // 疾病预防、治疗功能与医疗用语
            "增强免疫", "提高免疫力", "治疗", "预防疾病", "疗效", "药用", "无副作用", "包治百病",
            "康复", "抗癌", "壮阳", "解毒",
        },

        ComplianceNote =
            "食品（含宠物食品）不得宣称疾病预防、治疗功能，也不得使用医疗用语（《食品安全法》第七十三条、《广告法》第十七条）；"
            + "保健功能须有注册批件。这类词属法规硬禁，不建议放行——命中请改成可描述的客观事实（如成分含量）。",

        MustKeepContiguous = new[] { "猫粮", "狗粮", "幼猫粮", "成猫粮" },
    };

    // ------------------------------------------------------------------
    //  美妆护肤/面膜
    //  医疗功效用语普通化妆品禁用；特殊宣称须有对应注册证。
    // ------------------------------------------------------------------
    public static CategoryProfile FaceMask { get; } = new()
    {
        Id = "beauty-mask",
        Name = "美妆护肤/面膜",
        SeedWords = new[] { "面膜", "面膜贴", "补水面膜", "睡眠面膜", "涂抹面膜", "精华面膜" },
        IsStandardProduct = false,

        RequiredDimensions = new[]
        {
            AttributeDimension.Function,   // 补水/保湿/面膜类型
            AttributeDimension.Audience,
            AttributeDimension.Packaging,
            AttributeDimension.Material,
        },
        ForbiddenDimensions = new[]
        {
            AttributeDimension.Fit, AttributeDimension.Sleeve, AttributeDimension.Length,
            AttributeDimension.Compatibility,
        },
        DimensionWeights = W(
            (AttributeDimension.Function, 2.0),
            (AttributeDimension.Material, 1.6),
            (AttributeDimension.Packaging, 1.5),
            (AttributeDimension.Audience, 1.4),
            (AttributeDimension.Brand, 1.2),
            (AttributeDimension.SizeSpec, 1.1),
            (AttributeDimension.Occasion, 1.0),
            (AttributeDimension.Season, 0.9),
            (AttributeDimension.Style, 0.8),
            (AttributeDimension.PriceTier, 0.5),
            (AttributeDimension.Color, 0.4)
        ),

        ExtraBannedWords = new[]
        {
            // 医疗功效用语与特殊化妆品宣称
            "消炎", "抗敏", "抗炎", "医用", "械字号", "药妆", "祛痘", "淡斑", "美白", "去皱",
            "修复受损", "无副作用",
            // 虚假/绝对化宣称
            "干细胞", "纯天然",
        },

        ComplianceNote =
            "消炎/抗敏/抗炎/医用/械字号/药妆 属医疗用语，普通化妆品禁用；美白/祛斑/去皱 属特殊化妆品宣称，"
            + "须有注册证方可使用；干细胞/无副作用/纯天然 属虚假或绝对化宣称"
            + "（依据《化妆品监督管理条例》《化妆品标签管理办法》）。有注册证的商家可对相应词逐词放行，医疗用语不建议放行。",

        MustKeepContiguous = new[] { "面膜", "面膜贴" },
    };

    // ------------------------------------------------------------------
    //  母婴/婴儿推车
    //  置信度偏低（见 EvidenceNote）。
    //  婴幼儿推车属国家 CCC 强制性认证产品（GB 14748），宣称须检测支撑。
    // ------------------------------------------------------------------
    public static CategoryProfile BabyStroller { get; } = new()
    {
        Id = "baby-stroller",
        Name = "母婴/婴儿推车",
        SeedWords = new[] { "婴儿推车", "宝宝推车", "遛娃神器", "婴儿伞车", "高景观推车" },
        IsStandardProduct = true,

        RequiredDimensions = new[]
        {
            AttributeDimension.Audience,    // 0-3岁/0-6岁
            AttributeDimension.Form,        // 伞车/高景观/双向轮
            AttributeDimension.Function,    // 可上飞机/一键折叠/减震
            AttributeDimension.SizeSpec,    // 折叠后尺寸/载重
        },
        ForbiddenDimensions = new[]
        {
            AttributeDimension.Fit, AttributeDimension.Sleeve, AttributeDimension.Length,
        },
        DimensionWeights = W(
            (AttributeDimension.Audience, 1.9),
            (AttributeDimension.Form, 1.8),
            (AttributeDimension.Function, 1.8),
            (AttributeDimension.SizeSpec, 1.4),
            (AttributeDimension.Material, 1.3),
            (AttributeDimension.Brand, 1.2),
            (AttributeDimension.Packaging, 1.1),
            (AttributeDimension.Occasion, 1.0),
            (AttributeDimension.Style, 1.0),
            (AttributeDimension.Season, 0.9),
            (AttributeDimension.Color, 0.6),
            (AttributeDimension.PriceTier, 0.4)
        ),

        ExtraBannedWords = new[]
        {
            // 安全类绝对化承诺，以及须检测与资质的宣称
            "绝对安全", "100%安全", "永不侧翻", "防摔", "零甲醛", "医用级", "国家免检",
        },

        ComplianceNote =
            "婴幼儿推车属 CCC 强制性认证产品（GB 14748），不得作绝对化安全承诺；零甲醛/医用级 需检测与资质；"
            + "国家免检 早已废止不得使用。安全类绝对化承诺不建议放行——出事故时这就是证据。",

        MustKeepContiguous = new[] { "婴儿推车", "遛娃神器" },

        EvidenceNote =
            "★置信度偏低：实测该品类接口没有返回 magic 修饰词，维度是从下拉词与品类常识推的。",
    };

    // ------------------------------------------------------------------
    //  保底档案：没有任何先验
    // ------------------------------------------------------------------
    public static CategoryProfile Generic { get; } = new()
    {
        Id = "generic",
        Name = "通用/未识别品类",
        SeedWords = Array.Empty<string>(),
        IsStandardProduct = false,
        RequiredDimensions = Array.Empty<AttributeDimension>(),
        ForbiddenDimensions = Array.Empty<AttributeDimension>(),
        DimensionWeights = new Dictionary<AttributeDimension, double>(),
        DefaultWeight = 1.0,
        MustKeepContiguous = Array.Empty<string>(),
        EvidenceNote =
            "通用兜底档案：没有任何品类先验，只保证字符预算与不可拆词规则。"
            + "建议用真实采集数据跑一次自动发现（CategoryProfileBuilder.SuggestProfile）或自建档案。",
    };

    /// <summary>
    /// Static auto-property initializers run in textual order, so this list must stay below the
    /// seven profiles it references, or it would capture nulls. Generic is deliberately absent:
    /// guessing can never return it, and ById checks it on its own. List order matters, because
    /// both lookups scan front to back.
    /// </summary>
    public static IReadOnlyList<CategoryProfile> All { get; } = new[]
    {
        WomenDress, DigitalLaptopBag, Sneaker,
        Thermos, PetFood, FaceMask, BabyStroller,
    };

    /// <summary>按 Id 取档案；大小写不敏感；找不到返回 null（不是返回 Generic），
    /// 让调用方明确知道"没命中"。</summary>
    public static CategoryProfile? ById(string? id)
    {
        // Null, empty or whitespace-only ids short-circuit to null before any comparison, so they
        // never match a profile whose Id happens to be empty.
        if (string.IsNullOrWhiteSpace(id)) return null;
        // The comparison is ordinal and ignores case, so "WOMEN-DRESS" and "women-dress" both
        // return WomenDress. If two profiles shared an Id, the earlier one in All would win.
        foreach (var p in All)
            if (string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase)) return p;
        // Generic is reached only after all seven built-ins miss. For example, "Generic" returns
        // the fallback, while "unknown" returns null rather than the fallback.
        return string.Equals(Generic.Id, id, StringComparison.OrdinalIgnoreCase) ? Generic : null;
    }

    /// <summary>
    /// 按种子词猜品类；猜不到返回 null。
    ///
    /// 规则：种子词包含某档案的关键词、或档案关键词包含种子词时算命中，
    /// 取最长的那个关键词所属的档案。少于 2 个字的关键词不参与。
    /// 这只是个猜测：短关键词用包含匹配可能误判。
    /// </summary>
    public static CategoryProfile? GuessBySeedWord(string? seedWord)
    {
        // Whitespace-only input returns null here, so GuessOrGeneric turns it into Generic.
        if (string.IsNullOrWhiteSpace(seedWord)) return null;
        // The seed is trimmed before matching, but keywords are compared with ordinal,
        // case-sensitive Contains. Full-width versus half-width characters are not normalised.
        var s = seedWord.Trim();

        // best and bestLen track the single longest matching keyword found across every profile's
        // keywords.
        CategoryProfile? best = null;
        // Every keyword that gets past the length filter has at least 2 characters, so the first
        // match always beats this starting value of 0.
        int bestLen = 0;

        // Profiles are scanned in All order. Because the update below uses a strict greater-than,
        // the earlier profile keeps a tie between equally long keywords.
        foreach (var p in All)
        {
            // Keywords include the seed words and each "/"-separated piece of the profile name.
            // For example, "食品/宠物食品" contributes "食品" and "宠物食品" alongside the PetFood seed words.
            foreach (var kw in KeywordsOf(p))
            {
                // Single-character keywords are skipped because they would match almost any seed
                // by containment.
                if (kw.Length < 2) continue;
                // A match works in either direction. Either the seed contains the keyword, or the
                // keyword contains a seed of at least 2 characters. Either way the keyword's
                // length is what counts. For example, seed "电脑" is contained in "笔记本电脑包" (6
                // characters), so DigitalLaptopBag wins. A 1-character seed such as "鞋" cannot
                // match in either direction and yields null.
                if (!s.Contains(kw, StringComparison.Ordinal) &&
                    !(s.Length >= 2 && kw.Contains(s, StringComparison.Ordinal)))
                    continue;

                // Longest keyword wins. For example, seed "幼猫猫粮冻干" contains both "猫粮" (length 2)
                // and "幼猫猫粮" (length 4). PetFood ends with bestLen 4, and a later 2-character hit
                // in another profile could not replace it.
                if (kw.Length > bestLen)
                {
                    best = p;
                    bestLen = kw.Length;
                }
            }
        }
        // null means no keyword of 2 or more characters matched in either direction.
        return best;
    }

    /// <summary>没猜到就返回 Generic 而不是 null，方便 UI 上直接显示。</summary>
    public static CategoryProfile GuessOrGeneric(string? seedWord)
        => GuessBySeedWord(seedWord) ?? Generic;

    /// <summary>
    /// 单个档案的匹配关键词：种子词本身 + 类目名按 "/" 拆开的每一段。
    /// </summary>
    private static IEnumerable<string> KeywordsOf(CategoryProfile p)
    {
        // Blank seed words are dropped and the rest are trimmed, so padded entries still match.
        foreach (var sw in p.SeedWords)
            if (!string.IsNullOrWhiteSpace(sw)) yield return sw.Trim();
        // RemoveEmptyEntries plus the whitespace check discard empty pieces from names such as
        // "a//b" or a trailing "/". A name with no "/" yields itself as one keyword.
        foreach (var part in p.Name.Split('/', StringSplitOptions.RemoveEmptyEntries))
            if (!string.IsNullOrWhiteSpace(part)) yield return part.Trim();
    }

    /// <summary>
    /// Builds a weight table from dimension/weight pairs. If a dimension is repeated, the later
    /// pair overwrites the earlier one instead of throwing.
    /// </summary>
    private static Dictionary<AttributeDimension, double> W(
        params (AttributeDimension d, double w)[] pairs)
    {
        // The capacity is presized to the pair count, which is an upper bound on the number of
        // distinct keys.
        var dict = new Dictionary<AttributeDimension, double>(pairs.Length);
        // The indexer is used rather than Add so that duplicate dimensions do not raise an
        // exception.
        foreach (var (d, w) in pairs) dict[d] = w;
        return dict;
    }
}
