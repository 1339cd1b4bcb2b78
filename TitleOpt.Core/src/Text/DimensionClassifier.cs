/*
 * Assigns attribute dimensions to modifier words using a built-in lexicon and two unit patterns,
 * and decides whether two modifiers compete for the same single-value slot. The static tables are
 * turned once into three lookups: a case-insensitive word-to-dimension map, a copy of that map
 * sorted longest-first for substring search, and a word-to-slot map. Classify consults these in a
 * fixed order: exact word, size unit, count unit, then the longest contained word. Annotate fills
 * in only Unknown dimensions through Classify. AreMutuallyExclusive compares the slots of two
 * whole, trimmed titles.
 */
using System.Text.RegularExpressions;
using TitleOpt.Core.Domain;

namespace TitleOpt.Core.Text;

/// <summary>
/// 维度识别：按内置词表把修饰词归入属性维度，并给出"一条标题只能写一个值"的互斥槽位。
/// 词表覆盖七个预置品类（连衣裙、笔记本电脑包、运动鞋、保温杯、宠物食品、面膜、婴儿推车）。
/// </summary>
public sealed class DimensionClassifier
{
    // ------------------------------------------------------------------
    //  维度词表
    // ------------------------------------------------------------------
    private static readonly (AttributeDimension Dimension, string[] Words)[] Lexicon =
    {
        (AttributeDimension.Length, new[]
        {
            "长款", "中长款", "短款", "超长款", "中长", "过膝", "及膝", "及踝", "到脚踝", "超短", "迷你",
        }),
        (AttributeDimension.Sleeve, new[]
        {
            "长袖", "短袖", "无袖", "七分袖", "五分袖", "中袖", "吊带", "泡泡袖", "灯笼袖", "喇叭袖",
            "蝙蝠袖", "荷叶袖", "飞飞袖",
        }),
        (AttributeDimension.Season, new[]
        {
            "春季", "夏季", "秋季", "冬季", "春秋", "秋冬", "春夏", "四季", "春款", "夏款", "秋款", "冬款",
            "春天", "夏天", "秋天", "冬天", "新款", "早春", "初秋",
        }),
        (AttributeDimension.Fit, new[]
        {
            "宽松", "修身", "大码", "显瘦", "收腰", "高腰", "A字", "直筒", "紧身", "小个子", "微胖",
            "胖mm", "遮肚", "oversize", "x型", "h型",
        }),
        (AttributeDimension.Material, new[]
        {
            // 服装与箱包
            "纯棉", "雪纺", "真丝", "棉麻", "亚麻", "针织", "蕾丝", "牛仔", "羊毛", "涤纶", "尼龙", "真皮",
            "皮革", "PU", "帆布", "牛津布", "冰丝", "莫代尔", "天丝", "缎面", "丝绒", "醋酸",
            // 鞋
            "网面", "飞织", "透气网", "橡胶底", "EVA",
            // 杯壶与推车
            "不锈钢", "304不锈钢", "316不锈钢", "钛", "玻璃", "陶瓷", "铝合金", "碳纤维",
            // 宠物食品原料
            "鸡肉", "牛肉", "鸭肉", "三文鱼", "鱼肉", "羊奶", "无谷",
            // 面膜成分
            "玻尿酸", "透明质酸", "烟酰胺", "胶原蛋白", "积雪草", "蚕丝", "神经酰胺",
        }),
        (AttributeDimension.Style, new[]
        {
            "法式", "复古", "韩版", "简约", "气质", "温柔", "小清新", "淑女", "仙女", "名媛", "优雅",
            "森系", "甜美", "赫本风", "chic", "ins", "休闲", "商务", "时尚", "潮流", "百搭", "小众",
            "高级感", "港风", "日系", "中国风", "国风", "新中式", "学院风", "运动风", "街头", "极简",
            "轻奢", "可爱", "卡通", "ins风",
        }),
        (AttributeDimension.Audience, new[]
        {
            "女", "男", "女款", "男款", "女士", "男士", "女式", "男式", "学生", "大学生", "学生党", "儿童",
            "男童", "女童", "少女", "青少年", "中老年", "妈妈", "孕妇", "情侣", "上班族",
            "宝宝", "婴儿", "新生儿", "0-3岁", "0-6岁",
            "幼猫", "成猫", "幼犬", "成犬", "老年猫", "老年犬", "全阶段", "全价", "室内", "小型犬",
            "中型犬", "大型犬",
            "敏感肌", "干皮", "油皮", "混油皮",
        }),
        (AttributeDimension.Occasion, new[]
        {
            "通勤", "约会", "户外", "度假", "海边", "沙滩", "旅行", "出游", "旅游", "职场", "上班", "办公",
            "居家", "派对", "婚礼", "伴娘", "宴会", "年会", "健身", "露营", "登山", "出差", "开学",
            "校园", "车载", "外出", "日常",
        }),
        (AttributeDimension.Color, new[]
        {
            "黑色", "白色", "红色", "蓝色", "粉色", "绿色", "黄色", "紫色", "灰色", "杏色", "米色",
            "卡其色", "碎花", "纯色", "印花", "格子", "条纹", "波点", "撞色", "黑白", "酒红", "藏青",
            "莫兰迪", "渐变",
        }),
        (AttributeDimension.SizeSpec, new[]
        {
            "大容量", "小容量", "均码", "加大", "便携小巧",
        }),
        (AttributeDimension.Brand, new[]
        {
            "耐克", "阿迪达斯", "安踏", "特步", "李宁", "匹克", "鸿星尔克", "新百伦", "彪马", "斯凯奇",
            "联想", "惠普", "新秀丽", "瑞士军刀", "膳魔师", "象印", "虎牌", "富光", "哈尔斯",
            "皇家", "渴望", "麦富迪", "比瑞吉", "卫仕", "珀莱雅", "自然堂", "百雀羚", "一叶子", "森田",
            "好孩子", "babycare", "nike", "adidas",
        }),
        (AttributeDimension.Compatibility, new[]
        {
            "适用于", "适用", "苹果", "华为", "小米", "戴尔", "华硕", "荣耀", "macbook", "matebook",
            "ipad", "拯救者", "通用",
        }),
        (AttributeDimension.Spec, new[]
        {
            "i3", "i5", "i7", "i9", "8G", "16G", "32G", "64G", "128G", "256G", "512G", "1T", "2T",
            "固态", "独显", "锐龙", "酷睿", "RTX", "高刷", "2K", "4K",
        }),
        (AttributeDimension.Function, new[]
        {
            "保温", "保冷", "防泼水", "防水", "补水", "保湿", "益生菌", "一键折叠", "防盗", "减震", "透气",
            "防滑", "耐磨", "轻便", "轻量", "可折叠", "可登机", "可上飞机", "可坐可躺", "避震", "缓震",
            "低敏", "补钙", "化毛", "美毛", "控油", "提亮", "舒缓", "修护", "清洁", "紧致", "防摔",
            "防震", "多功能", "USB充电", "静音", "防臭", "吸汗", "速干", "增高", "保暖", "加绒", "加厚",
            "防风", "防晒", "抗菌", "多隔层", "一键收车",
        }),
        (AttributeDimension.Form, new[]
        {
            "手提", "双肩", "单肩", "斜挎", "公文包", "内胆包", "背包", "拉杆", "手拉",
            "伞车", "高景观", "双向轮", "三轮", "四轮", "双胞胎",
            "高帮", "低帮", "跑鞋", "老爹鞋", "小白鞋", "一脚蹬", "魔术贴", "系带",
            "吸管", "直饮", "弹盖", "焖烧", "杯套",
            "贴片", "涂抹", "睡眠", "免洗", "泥膜",
            "冻干", "主粮", "湿粮", "猫条", "罐头", "零食",
            "吊带裙", "衬衫裙", "背心裙", "百褶", "鱼尾", "包臀", "开叉", "裹身", "V领", "圆领", "方领",
            "娃娃领", "翻领", "一字肩", "挂脖", "荷叶边",
        }),
        (AttributeDimension.Packaging, new[]
        {
            "2件套", "3件套", "两件套", "三件套", "套装", "礼盒", "礼盒装", "盒装", "袋装", "罐装",
            "整箱", "组合装", "独立包装", "家庭装", "试吃装", "一对",
        }),
        (AttributeDimension.PriceTier, new[]
        {
            "特价", "清仓", "促销", "折扣", "包邮", "平价", "便宜", "高端", "大牌", "性价比", "低价",
            "秒杀", "特惠", "福利", "捡漏", "亲民", "优惠",
        }),
    };

    // ------------------------------------------------------------------
    //  互斥槽位：一条标题只能写其中一个值
    // ------------------------------------------------------------------
    private static readonly (string Slot, string[] Words)[] MutexSlots =
    {
        ("袖长", new[] { "长袖", "短袖", "七分袖", "五分袖", "中袖", "无袖", "吊带" }),
        ("衣长", new[] { "长款", "中长款", "短款", "超长款" }),
        ("性别", new[] { "男", "女", "男款", "女款", "男士", "女士", "男式", "女式", "男童", "女童" }),
        ("季节", new[]
        {
            "春季", "夏季", "秋季", "冬季", "春款", "夏款", "秋款", "冬款", "春天", "夏天", "秋天", "冬天",
            "春秋", "秋冬", "春夏", "四季", "早春", "初秋",
        }),
        ("主材质", new[]
        {
            "纯棉", "真丝", "雪纺", "棉麻", "亚麻", "针织", "牛仔", "羊毛", "涤纶", "尼龙", "真皮", "皮革",
            "PU", "帆布", "牛津布", "冰丝", "莫代尔", "天丝", "缎面", "不锈钢", "304不锈钢", "316不锈钢",
            "玻璃", "陶瓷",
        }),
        ("年龄段", new[] { "幼猫", "成猫", "老年猫", "幼犬", "成犬", "老年犬" }),
    };

    /// <summary>
    /// Static initializers run in textual order, so ByWord must stay above ByLength, which reads it
    /// during type initialization.
    /// </summary>
    private static readonly Dictionary<string, AttributeDimension> ByWord = BuildByWord();

    // Longest first, so the first contained entry is the longest one.
    private static readonly KeyValuePair<string, AttributeDimension>[] ByLength =
        ByWord.OrderByDescending(kv => kv.Key.Length).ToArray();

    /// <summary>
    /// ToDictionary throws on a repeated key, so each word may belong to only one slot (compared
    /// case-insensitively); otherwise the type fails to initialize.
    /// </summary>
    private static readonly Dictionary<string, string> SlotByWord = MutexSlots
        .SelectMany(s => s.Words.Select(w => (w, s.Slot)))
        .ToDictionary(p => p.w, p => p.Slot, StringComparer.OrdinalIgnoreCase);

    // A capital G is memory (16G), so only a small g counts as grams.
    private static readonly Regex SizeUnit = new(@"\d+(\.\d+)?\s*(英寸|寸|毫升|(?i:ml|kg|cm|l)|升|g|克|斤|码)(?![A-Za-z])",
        RegexOptions.Compiled);

    /// <summary>
    /// The pattern is not anchored, so the count can sit anywhere in the text, e.g. 「10片装」 matches
    /// at 「10片」.
    /// </summary>
    private static readonly Regex CountUnit = new(@"\d+\s*(件套|装|片|盒|袋)", RegexOptions.Compiled);

    /// <summary>
    /// 一个词或短语所属的维度：词表精确命中优先；数字 + 尺寸单位为尺寸规格，
    /// 数字 + 数量单位为数量包装；其次取文本里包含的最长词条；都没有则为未识别。
    /// </summary>
    public AttributeDimension Classify(string text)
    {
        // Blank or null text is Unknown.
        if (string.IsNullOrWhiteSpace(text)) return AttributeDimension.Unknown;
        var t = text.Trim();
        // The exact lookup ignores case, so 「OVERSIZE」 finds oversize under Fit, and 「2k」 finds 2K
        // under Spec before any unit test runs.
        if (ByWord.TryGetValue(t, out var exact)) return exact;
        // Units are tried before the contained search, where 2K would otherwise take 2kg.
        if (SizeUnit.IsMatch(t)) return AttributeDimension.SizeSpec;
        // Reached only when no size unit matched, so 「2袋5kg」 is SizeSpec rather than Packaging.
        if (CountUnit.IsMatch(t)) return AttributeDimension.Packaging;
        // The first contained entry in ByLength wins, which is the longest one; ties go to
        // whichever comes first in ByLength. For example, 「法式吊带裙」 contains 吊带裙 (Form), 吊带 (Sleeve)
        // and 法式 (Style), so it is classified as Form. One-character entries such as 女 make any
        // text containing that character fall back to their dimension: 「女神款」 gives Audience.
        foreach (var (word, dim) in ByLength)
            if (t.Contains(word, StringComparison.OrdinalIgnoreCase)) return dim;
        // Also reached by text with digits but no listed unit, such as 「2024」.
        return AttributeDimension.Unknown;
    }

    /// <summary>给仍为未识别的修饰词标上维度；调用方已设定的维度保留不动。</summary>
    public void Annotate(List<ModifierWord> words)
    {
        // A null list is ignored and null elements are skipped; the words are changed in place.
        if (words is null) return;
        // A word that Classify still leaves Unknown stays Unknown and is classified again on the
        // next call.
        foreach (var w in words)
            if (w is not null && w.Dimension == AttributeDimension.Unknown)
                w.Dimension = Classify(w.Title);
    }

    /// <summary>词所占的互斥槽位（只认整词）；不属于任何槽位返回 null。</summary>
    public string? MutexSlotOf(string word)
        => !string.IsNullOrWhiteSpace(word) && SlotByWord.TryGetValue(word.Trim(), out var slot) ? slot : null;

    /// <summary>两个修饰词是否用不同的词占同一个互斥槽位。</summary>
    public bool AreMutuallyExclusive(ModifierWord a, ModifierWord b)
    {
        // Null modifiers are never exclusive.
        if (a is null || b is null) return false;
        // The slot of a decides the result; b only has to land in the same slot under a different
        // word.
        var slot = MutexSlotOf(a.Title);
        // Titles are trimmed and matched as whole words. 长袖 and 短袖 share the 袖长 slot, so they give
        // true. 长袖 and 「长袖 」 differ only by spaces, so they give false. Two words outside every
        // slot give false because slot is null. A null title on either side also ends here as
        // false, before any Trim runs.
        return slot is not null
            && slot == MutexSlotOf(b.Title)
            && !string.Equals(a.Title.Trim(), b.Title.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Flattens Lexicon into one map; this runs once, from the ByWord initializer.
    /// </summary>
    private static Dictionary<string, AttributeDimension> BuildByWord()
    {
        // The keys are case-insensitive, so 「pu」 hits PU exactly.
        var dict = new Dictionary<string, AttributeDimension>(StringComparer.OrdinalIgnoreCase);
        // An entry listed twice keeps its first dimension.
        foreach (var (dim, words) in Lexicon)
            foreach (var w in words) dict.TryAdd(w, dim);
        return dict;
    }
}
