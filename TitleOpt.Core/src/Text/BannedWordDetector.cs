/*
 * Finds banned terms in a title. At construction, a fixed statutory table and the category's extra
 * words are merged into one case-insensitive list, and whitelisted words are removed from it.
 * Detect scans the title for every entry and lets longer matches claim their characters first. It
 * returns the surviving matches in title order as BannedWordHit objects, which expose the entry's
 * category and suggested replacement.
 */
namespace TitleOpt.Core.Text;

/// <summary>
/// 违禁词检测：法定的六类违禁词 + 本品类额外禁用词，支持逐词放行（白名单）。
/// </summary>
public sealed class BannedWordDetector
{
    // ------------------------------------------------------------------
    //  法定违禁词表
    // ------------------------------------------------------------------
    private static readonly BannedWordEntry[] Statutory =
    {
        // 极限词
        new("最", BannedCategory.Superlative),
        new("最佳", BannedCategory.Superlative, "优选"),
        new("最好", BannedCategory.Superlative, "好用"),
        new("最低", BannedCategory.Superlative, "实惠"),
        new("最高", BannedCategory.Superlative),
        new("第一", BannedCategory.Superlative),
        new("顶级", BannedCategory.Superlative, "高品质"),
        new("顶尖", BannedCategory.Superlative, "高品质"),
        new("极品", BannedCategory.Superlative, "精选"),
        new("极致", BannedCategory.Superlative, "出色"),
        new("国家级", BannedCategory.Superlative),
        new("世界级", BannedCategory.Superlative),
        new("全网最低", BannedCategory.Superlative, "实惠"),
        new("全网第一", BannedCategory.Superlative),
        new("首选", BannedCategory.Superlative, "推荐"),
        new("唯一", BannedCategory.Superlative),
        new("独家", BannedCategory.Superlative),
        new("绝无仅有", BannedCategory.Superlative),
        new("史无前例", BannedCategory.Superlative),
        new("销量冠军", BannedCategory.Superlative, "热销"),
        // 虚假权威
        new("国家免检", BannedCategory.FakeAuthority),
        new("质量免检", BannedCategory.FakeAuthority),
        new("驰名商标", BannedCategory.FakeAuthority),
        new("央视认证", BannedCategory.FakeAuthority),
        new("央视推荐", BannedCategory.FakeAuthority),
        new("特供", BannedCategory.FakeAuthority),
        new("专供", BannedCategory.FakeAuthority),
        // 绝对功效承诺
        new("100%有效", BannedCategory.AbsoluteEffect),
        new("保证有效", BannedCategory.AbsoluteEffect),
        new("永不褪色", BannedCategory.AbsoluteEffect, "不易褪色"),
        new("永不变形", BannedCategory.AbsoluteEffect, "不易变形"),
        new("根治", BannedCategory.AbsoluteEffect),
        new("一次见效", BannedCategory.AbsoluteEffect),
        new("立竿见影", BannedCategory.AbsoluteEffect),
        new("零风险", BannedCategory.AbsoluteEffect),
        new("万能", BannedCategory.AbsoluteEffect, "多用途"),
        // 医疗用语
        new("治疗", BannedCategory.MedicalClaim),
        new("治愈", BannedCategory.MedicalClaim),
        new("消炎", BannedCategory.MedicalClaim),
        new("药用", BannedCategory.MedicalClaim),
        new("杀菌", BannedCategory.MedicalClaim),
        new("抗病毒", BannedCategory.MedicalClaim),
        new("止痛", BannedCategory.MedicalClaim),
        new("疗效", BannedCategory.MedicalClaim),
        // 迷信用语
        new("招财", BannedCategory.Superstition),
        new("辟邪", BannedCategory.Superstition),
        new("转运", BannedCategory.Superstition),
        new("开光", BannedCategory.Superstition),
        new("旺夫", BannedCategory.Superstition),
        new("化煞", BannedCategory.Superstition),
        new("镇宅", BannedCategory.Superstition),
        // 诱导行为
        new("点赞", BannedCategory.InducedAction),
        new("收藏", BannedCategory.InducedAction),
        new("关注", BannedCategory.InducedAction),
        new("转发", BannedCategory.InducedAction),
        new("好评返现", BannedCategory.InducedAction),
        new("晒图返现", BannedCategory.InducedAction),
    };

    /// <summary>
    /// Holds the merged statutory and extra entries minus the whitelist; it is fixed once the
    /// constructor finishes, and Detect only reads it.
    /// </summary>
    private readonly List<BannedWordEntry> _entries;

    /// <param name="extraWords">本品类额外禁用词（归入"其它禁用词"）。</param>
    /// <param name="allowedWords">逐词放行的白名单：名单里的词永不报出。</param>
    public BannedWordDetector(IEnumerable<string>? extraWords = null, IEnumerable<string>? allowedWords = null)
    {
        // Whitelist words are trimmed and compared case-insensitively; blank ones are ignored.
        var allowed = new HashSet<string>(
            (allowedWords ?? []).Where(w => !string.IsNullOrWhiteSpace(w)).Select(w => w.Trim()),
            StringComparer.OrdinalIgnoreCase);
        var byWord = new Dictionary<string, BannedWordEntry>(StringComparer.OrdinalIgnoreCase);
        // A statutory entry comes first, so an extra word that repeats it keeps its own category.
        foreach (var e in Statutory) byWord.TryAdd(e.Word, e);
        // Blank extra words are skipped. Each extra is keyed by its trimmed form, so two extras
        // that differ only in case or surrounding spaces count once.
        foreach (var w in extraWords ?? [])
            if (!string.IsNullOrWhiteSpace(w)) byWord.TryAdd(w.Trim(), new BannedWordEntry(w, BannedCategory.Other));
        // The whitelist is applied after merging, so it removes a word whether it came from the
        // statutory table or from the extras.
        _entries = byWord.Values.Where(e => !allowed.Contains(e.Word)).ToList();
    }

    /// <summary>
    /// 标题里每一处违禁词，按标题顺序；大小写不敏感；互相重叠时取最长的那条（"全网最低"只算一处）。
    /// </summary>
    public List<BannedWordHit> Detect(string? title)
    {
        // A null or empty title gives an empty list instead of throwing.
        if (string.IsNullOrEmpty(title)) return new List<BannedWordHit>();

        var all = new List<(int Pos, BannedWordEntry Entry)>();
        // Every occurrence of every entry is collected. The search restarts one character after
        // each hit, so overlapping occurrences are found too, e.g. 最 in 「最好最好」 at positions 0 and
        // 2.
        foreach (var e in _entries)
            for (var i = title.IndexOf(e.Word, StringComparison.OrdinalIgnoreCase); i >= 0;
                 i = title.IndexOf(e.Word, i + 1, StringComparison.OrdinalIgnoreCase))
                all.Add((i, e));

        // Longest matches claim their span first; a shorter match inside a claimed span is dropped.
        var taken = new bool[title.Length];
        var hits = new List<(int Pos, BannedWordEntry Entry)>();
        // Trace for 「全网最低价」: the candidates are 全网最低 at 0 (length 4), 最低 at 2 and 最 at 2. 全网最低
        // claims positions 0–3 first, and both shorter candidates overlap it and are dropped,
        // leaving one hit. Candidates of equal length are taken left to right.
        foreach (var m in all.OrderByDescending(m => m.Entry.Word.Length).ThenBy(m => m.Pos))
        {
            var span = Enumerable.Range(m.Pos, m.Entry.Word.Length);
            // Even a one-character overlap discards the whole candidate; it is not trimmed down to
            // its free part.
            if (span.Any(k => taken[k])) continue;
            foreach (var k in span) taken[k] = true;
            hits.Add(m);
        }
        // MatchedText is cut from the title itself, so it keeps the title's casing, which may
        // differ from the entry word.
        return hits.OrderBy(h => h.Pos)
                   .Select(h => new BannedWordHit(title.Substring(h.Pos, h.Entry.Word.Length), h.Entry))
                   .ToList();
    }

    /// <summary>没有任何命中。</summary>
    public bool IsClean(string? title) => Detect(title).Count == 0;
}

/// <summary>一处违禁词命中。</summary>
public sealed class BannedWordHit
{
    public BannedWordHit(string matchedText, BannedWordEntry entry)
    {
        MatchedText = matchedText;
        Entry = entry;
    }

    /// <summary>标题里命中的原文。</summary>
    public string MatchedText { get; }

    /// <summary>命中的词条（含理由）。</summary>
    public BannedWordEntry Entry { get; }

    /// <summary>分类。</summary>
    public BannedCategory Category => Entry.Category;

    /// <summary>替换建议。</summary>
    public string? Suggestion => Entry.Suggestion;

    /// <summary>
    /// Prints the matched text in corner brackets, followed by the entry's own ToString.
    /// </summary>
    public override string ToString() => $"「{MatchedText}」{Entry}";
}
