/*
 * Builds candidate titles for one core word. PrepareCandidates first annotates the modifiers with
 * dimensions, drops unusable ones and scores the rest. BuildOne then runs once per strategy: it
 * places the core word and any pinned phrases that fit, then repeatedly adds the best-ranked
 * modifier that still fits the width limit, conflicts with no exclusive slot, stays within its
 * dimension quota and repeats no root. Arrange finally orders the chosen parts. Build collects one
 * title per strategy and discards identical ones. BuildMerged pools the modifiers of
 * caller-confirmed sibling core words before calling Build.
 */
using System.Globalization;
using TitleOpt.Core.Domain;
using TitleOpt.Core.Sourcing;
using TitleOpt.Core.Text;

namespace TitleOpt.Core.Generation;

/// <summary>
/// 标题生成引擎。
///
/// <para><b>要点</b>：旧库生成的"标题 2"<c>电脑包适用于R系列R514IWPSA</c>，
/// 是运营后台噪点、"适用于"、"R系列"、规格串全堆在一起——
/// 它根本无法指导生成高质量标题。本引擎用**结构化分层生成**：</para>
///
/// <list type="number">
/// <item>按维度分类（DimensionClassifier）。</item>
/// <item>按价值打分（搜索量对数 × 热门标记 × 类目维度权重）。</item>
/// <item>贪心按类目字数上限装填：核心词在最前，最高价值修饰词紧随其后，次高价值修饰词放在末尾。</item>
/// <item>落筛：垃圾词、互斥词、词根重复都过一遍关。</item>
/// </list>
///
/// <para><b>核心原则</b>：这是<b>结构化标题生成</b>（按买家搜索意图排列关键词），
/// 不是关键词堆砌——每个词都必须有查询量。用罕见专业词凑字数会让搜索无法命中，
/// 因此维度不明的词价值一律折半——宁可短一点，不要编一个买家搜不到的词。</para>
/// </summary>
public sealed class TitleBuilder
{
    private readonly DimensionClassifier _classifier;
    private readonly WordRootExtractor _roots;

    /// <summary>高价值修饰词放两端——标题开头结尾更易被读取。</summary>
    public bool PlaceHighValueAtBothEnds { get; init; } = true;

    /// <summary>单一维度最多出现几个修饰词（防同义词堆砌），默认 2。</summary>
    public int MaxWordsPerDimension { get; init; } = 2;

    /// <summary>维度不明的修饰词价值折半（默认 0.5）。</summary>
    public double UnknownDimensionDiscount { get; init; } = 0.5;

    /// <summary>
    /// Either dependency may be omitted; a default instance is created, so a builder can be made
    /// with no arguments.
    /// </summary>
    public TitleBuilder(DimensionClassifier? classifier = null, WordRootExtractor? roots = null)
    {
        _classifier = classifier ?? new DimensionClassifier();
        _roots = roots ?? new WordRootExtractor();
    }

    // ────────────────────────── 公共入口 ──────────────────────────

    /// <summary>
    /// 为一个核心词生成多套候选标题。
    /// <paramref name="modifiers"/> 应当已经过语法切分（<see cref="WordTokenizer"/>）。
    /// </summary>
    public List<TitleCandidate> Build(
        string coreWord,
        IEnumerable<ModifierWord> modifiers,
        TitleContext context)
    {
        // A blank core word throws, unlike null modifiers, which PrepareCandidates treats as an
        // empty list.
        if (string.IsNullOrWhiteSpace(coreWord))
            throw new ArgumentException("核心词不能为空——生成必须围绕一条下拉词（商品意图）", nameof(coreWord));

        // Scoring happens once; every strategy reads the same pool, which BuildOne never modifies.
        var scored = PrepareCandidates(coreWord, modifiers, context);
        var results = new List<TitleCandidate>();

        foreach (var strategy in Strategies)
        {
            var candidate = BuildOne(coreWord, scored, context, strategy);
            // Different strategies can arrive at the same text; only the first copy is kept, so
            // fewer than Strategies.Count titles may come back.
            if (candidate is not null && !results.Any(r => string.Equals(r.Title, candidate.Title, StringComparison.Ordinal)))
                results.Add(candidate);
        }
        return results;
    }

    /// <summary>
    /// <b>相同产品智能判断——修饰词合并</b>。
    ///
    /// <para>SUG 通常有很多与当前核心词相关的搜索词(如「笔记本电脑包」「PC包」「电脑手拉包」),
    /// 它们底下的修饰词往往就是同一商品的属性。合并它们能给标题加填充量：
    /// 本方法把当前核心词与调用方指定核心词的修饰词合成一个候选池再生成标题。</para>
    ///
    /// <para><b>判定责任由上游承担,不在这里做</b>:这里接收调用方已确认是同款的关键词。
    /// 如果不确认大家是同一个商品,把修饰词合到一块会导致标题包含对不上商品的属性。</para>
    /// </summary>
    /// <param name="coreWord">当前要生成的核心词。</param>
    /// <param name="result">整体 SUG 查询结果,用于查同款词的完整修饰词链。</param>
    /// <param name="mergeCoreWords">由调用方按业务判断为「同款」的核心词集合。
    /// 调用方可在用户交互中收集决策。</param>
    /// <param name="context">生成上下文(类目、间隔、固定词)。</param>
    public List<TitleCandidate> BuildMerged(
        string coreWord, SugResult result,
        IEnumerable<string> mergeCoreWords,
        TitleContext context)
    {
        // Throws on a null result, whereas SameProductAdvisor returns an empty list for one.
        if (result is null) throw new ArgumentNullException(nameof(result));

        // The pool may hold the same title several times; PrepareCandidates keeps the first, which
        // is the core word's own modifier.
        var pool = new List<ModifierWord>(result.ModifiersOf(coreWord));
        foreach (var sibling in mergeCoreWords ?? Enumerable.Empty<string>())
        {
            if (string.IsNullOrWhiteSpace(sibling)) continue;
            if (string.Equals(sibling, coreWord, StringComparison.Ordinal)) continue;
            pool.AddRange(result.ModifiersOf(sibling));
        }

        return Build(coreWord, pool, context);
    }

    /// <summary>
    /// 为一个核心词准备按「价值」排序的候选修饰词池。
    /// 滤掉垃圾词、上下文禁用词、维度无效词。
    /// </summary>
    public List<ScoredModifier> PrepareCandidates(
        string coreWord,
        IEnumerable<ModifierWord> modifiers,
        TitleContext context)
    {
        var list = modifiers?.ToList() ?? new List<ModifierWord>();
        // Dimensions are annotated before the loop reads m.Dimension, both for the profile filter
        // and for the discount.
        _classifier.Annotate(list);

        var banned = new BannedWordDetector(context.Profile.ExtraBannedWords);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var scored = new List<ScoredModifier>();

        foreach (var m in list)
        {
            if (string.IsNullOrWhiteSpace(m.Title)) continue;
            if (!seen.Add(m.Title)) continue;                           // 去重
            // Drops modifiers already inside the core word, e.g. 电脑 for 笔记本电脑包; a modifier that
            // merely contains the core word is not dropped here.
            if (coreWord.Contains(m.Title, StringComparison.Ordinal))   // 已包含在核心词里
                continue;

            if (!banned.IsClean(m.Title)) continue;                     // 垃圾词
            if (!context.Profile.IsDimensionUseful(m.Dimension)) continue;

            var value = ValueOf(m, context);
            // Example: weight 1.0, not hot, count 1 gives value 1.0, halved to 0.5 by the default
            // discount.
            if (m.Dimension == AttributeDimension.Unknown)
                value *= UnknownDimensionDiscount;
            // Zero or negative values, such as from a zero dimension weight, never enter the pool.
            if (value <= 0) continue;
            scored.Add(new ScoredModifier(m, value));
        }
        return scored;
    }

    /// <summary>候选修饰词的装填价值：搜索量对数 × 热门倍率 × 类目维度权重。</summary>
    public static double ValueOf(ModifierWord m, TitleContext context)
    {
        var dimWeight = context.Profile.WeightOf(m.Dimension);
        var hot = m.IsHot ? 1.6 : 1.0;
        // Counts 0 and 1 both give volume 1.0 because ln 1 = 0; count 10 gives 1 + 2.303×0.3 ≈
        // 1.69, and a hot word then scores about 2.70 × the dimension weight.
        var volume = 1.0 + Math.Log(Math.Max(1, m.OccurrenceCount)) * 0.3;
        return dimWeight * hot * volume;
    }

    // ────────────────────────── 单个策略 ──────────────────────────

    public TitleCandidate? BuildOne(
        string coreWord,
        List<ScoredModifier> pool,
        TitleContext context,
        BuildStrategy strategy)
    {
        // The core word is always the first part, with Unknown dimension and value 0.
        var fixedParts = new List<TitlePart>
        {
            new() { Text = coreWord, Role = TitlePartRole.Core, Dimension = AttributeDimension.Unknown, Value = 0 }
        };
        var used = CharWidth.Of(coreWord);
        var max = context.MaxChars;

        // 先放入固定词。
        foreach (var pinned in context.PinnedPhrases)
        {
            if (string.IsNullOrWhiteSpace(pinned)) continue;
            // Pinned phrases are trimmed and placed in list order, so an earlier phrase can use up
            // width that a later one needed.
            var pt = pinned.Trim();
            if (coreWord.Contains(pt, StringComparison.Ordinal)) continue;
            var w = CharWidth.Of(pt);
            if (used + w > max) continue;
            fixedParts.Add(new TitlePart
            {
                Text = pt,
                Role = TitlePartRole.Pinned,
                Dimension = _classifier.Classify(pt),
                Value = double.MaxValue / 4
            });
            used += w;
        }

        // 贪心装填。
        var chosen = new List<ScoredModifier>();
        // Dimensions of pinned phrases count as covered, so DimensionCoverage gives no bonus for
        // repeating them.
        var coveredDimensions = new HashSet<AttributeDimension>(fixedParts.Select(p => p.Dimension).Where(d => d != AttributeDimension.Unknown));
        // Exclusive slots mentioned anywhere in the core word or pinned text are reserved before
        // any modifier is chosen.
        var occupiedSlots = OccupiedSlots(coreWord);
        foreach (var pinned in fixedParts.Where(p => p.Role == TitlePartRole.Pinned))
            foreach (var slot in OccupiedSlots(pinned.Text)) occupiedSlots.Add(slot);
        // Pinned phrases use up their dimension's quota too.
        var dimCount = new Dictionary<AttributeDimension, int>();
        foreach (var p in fixedParts.Where(p => p.Dimension != AttributeDimension.Unknown))
            dimCount[p.Dimension] = dimCount.GetValueOrDefault(p.Dimension) + 1;

        // Each pass adds one word and excludes it from later passes, so the loop ends once no
        // remaining candidate passes every filter.
        while (true)
        {
            // chosen.Contains compares references, since ScoredModifier does not override Equals.
            var candidate = pool
                .Where(c => !chosen.Contains(c))
                .Where(c => used + c.Word.Width <= max)
                .Where(c => !ConflictsWithChosen(c, chosen))
                .Where(c => !ConflictsWithOccupied(c, occupiedSlots))
                .Where(c => !ExceedsDimensionQuota(c, dimCount))
                .Where(c => !WouldRepeatRoot(fixedParts, chosen, c))
                .OrderByDescending(c => SortKey(c, strategy, coveredDimensions))
                .FirstOrDefault();

            if (candidate is null) break;

            chosen.Add(candidate);
            used += candidate.Word.Width;
            var d = candidate.Word.Dimension;
            if (d != AttributeDimension.Unknown)
            {
                coveredDimensions.Add(d);
                dimCount[d] = dimCount.GetValueOrDefault(d) + 1;
            }
            // Recording the slot makes ConflictsWithOccupied reject later words that map to the
            // same slot.
            var slot = _classifier.MutexSlotOf(candidate.Word.Title);
            if (!string.IsNullOrEmpty(slot)) occupiedSlots.Add(slot);
        }

        foreach (var c in chosen)
            fixedParts.Add(new TitlePart
            {
                Text = c.Word.Title,
                Role = TitlePartRole.Modifier,
                Dimension = c.Word.Dimension,
                IsHot = c.Word.IsHot,
                OccurrenceCount = c.Word.OccurrenceCount,
                Value = c.Value
            });

        // Parts are joined with no separator; the arranged order, not the pick order, becomes the
        // title.
        var arranged = Arrange(fixedParts);
        return new TitleCandidate
        {
            Title = string.Concat(arranged.Select(p => p.Text)),
            Parts = arranged,
            CoreWord = coreWord,
            Strategy = StrategyName(strategy)
        };
    }

    /// <summary>
    /// The bonuses of 1000 and 500 dominate only while values stay below them. CostEffective
    /// example: value 2.0 at width 4 scores 0.5, value 1.2 at width 2 scores 0.6, so the shorter
    /// word wins. LongTail adds 10 for count 1 but only 1 for count 10.
    /// </summary>
    private static double SortKey(ScoredModifier c, BuildStrategy strategy,
        HashSet<AttributeDimension> covered) => strategy switch
    {
        // 覆盖：优先补没出现过的维度。
        BuildStrategy.DimensionCoverage =>
            (c.Word.Dimension != AttributeDimension.Unknown && !covered.Contains(c.Word.Dimension) ? 1000 : 0) + c.Value,

        // 热词优先：先把热门词装满。
        BuildStrategy.HotFirst => (c.Word.IsHot ? 1000 : 0) + c.Value,

        // 性价比：单位字符的价值。字越短越值。
        BuildStrategy.CostEffective => c.Value / Math.Max(1, c.Word.Width),

        // 长尾精准：专门保留"低频但精准"的词。
        BuildStrategy.LongTail =>
            (c.Word.IsHot ? 0 : 500) + 10.0 / Math.Max(1, c.Word.OccurrenceCount) + c.Value,

        _ => c.Value
    };

    /// <summary>策略名。</summary>
    private static string StrategyName(BuildStrategy s) => s switch
    {
        BuildStrategy.DimensionCoverage => "维度覆盖",
        BuildStrategy.HotFirst => "热词优先",
        BuildStrategy.CostEffective => "性价比",
        BuildStrategy.LongTail => "长尾精准",
        _ => "默认"
    };

    /// <summary>生成策略集合——每个策略优先不同的修饰词。</summary>
    public static readonly IReadOnlyList<BuildStrategy> Strategies = new[]
    {
        BuildStrategy.DimensionCoverage,
        BuildStrategy.HotFirst,
        BuildStrategy.CostEffective,
        BuildStrategy.LongTail,
    };

    // ────────────────────────── 互斥 / 重复判定 ──────────────────────────

    private bool ConflictsWithChosen(ScoredModifier cand, List<ScoredModifier> chosen)
    {
        // Every chosen word is checked pairwise against the candidate.
        foreach (var c in chosen)
            if (_classifier.AreMutuallyExclusive(cand.Word, c.Word)) return true;
        return false;
    }

    /// <summary>候选词的互斥槽位是否已被占用——已占槽位在 <paramref name="occupiedSlots"/> 里。</summary>
    private bool ConflictsWithOccupied(ScoredModifier cand, HashSet<string> occupiedSlots)
    {
        // With no slots taken, the slot lookup is skipped.
        if (occupiedSlots.Count == 0) return false;
        var slot = _classifier.MutexSlotOf(cand.Word.Title);
        return !string.IsNullOrEmpty(slot) && occupiedSlots.Contains(slot);
    }

    /// <summary>维度修饰词每个维度最多取 <see cref="MaxWordsPerDimension"/> 个；维度不明的不计。</summary>
    private bool ExceedsDimensionQuota(ScoredModifier cand, Dictionary<AttributeDimension, int> dimCount)
    {
        var d = cand.Word.Dimension;
        // Unknown-dimension words are never limited by the quota.
        if (d == AttributeDimension.Unknown) return false;
        // With the default of 2, a third word in one dimension is rejected.
        return dimCount.GetValueOrDefault(d) >= MaxWordsPerDimension;
    }

    /// <summary>一段文字里全部 2~4 字子串命中的互斥槽位——核心词先占位(材质与核心词打架也得防)。</summary>
    private HashSet<string> OccupiedSlots(string text)
    {
        var set = new HashSet<string>(StringComparer.Ordinal);
        if (string.IsNullOrEmpty(text)) return set;
        // Every substring of length 4, 3 and 2 is looked up; a 6-character text needs 3+4+5=12
        // lookups, and text shorter than 2 occupies nothing.
        for (int len = 4; len >= 2; len--)
        {
            for (int i = 0; i + len <= text.Length; i++)
            {
                var sub = text.Substring(i, len);
                var slot = _classifier.MutexSlotOf(sub);
                if (!string.IsNullOrEmpty(slot)) set.Add(slot);
            }
        }
        return set;
    }

    /// <summary>
    /// <b>防词根重复守卫。</b>
    /// 「前缀 / 非字母数字边界」检测会漏掉后缀重复如「键盘」+「全键盘」、
    /// 部分重叠如「缓解腰背」+「腰背」。这里把<b>整条标题</b>连同新词拼起来找重复词根，
    /// 新词带来任何新的重复就拦。
    /// </summary>
    private bool WouldRepeatRoot(List<TitlePart> fixedParts, List<ScoredModifier> chosen, ScoredModifier cand)
    {
        // The whole title is checked, not just adjacent pairs, so suffix and partial overlaps
        // anywhere are caught. A repeat already among the fixed parts (a pinned phrase sharing a
        // root with the core word) is not the candidate's, so only the waste it adds counts.
        var joined = string.Concat(fixedParts.Select(p => p.Text))
                   + string.Concat(chosen.Select(c => c.Word.Title));
        // The text is checked in pick order (core, pinned, chosen), which can differ from the
        // final arranged order.
        return _roots.WastedChars(joined + cand.Word.Title) > _roots.WastedChars(joined);
    }

    // ────────────────────────── 排版 ──────────────────────────

    /// <summary>
    /// 排版：核心词在前、固定词随后；修饰词按价值降序排列，
    /// 修饰词不少于 3 个时把次高价值词挪到末尾，使标题两端都有高价值词。
    /// </summary>
    private List<TitlePart> Arrange(List<TitlePart> parts)
    {
        // Core and pinned parts keep insertion order; modifiers with equal value keep pick order.
        var core = parts.Where(p => p.Role == TitlePartRole.Core).ToList();
        var pinned = parts.Where(p => p.Role == TitlePartRole.Pinned).ToList();
        var modifiers = parts.Where(p => p.Role == TitlePartRole.Modifier).OrderByDescending(p => p.Value).ToList();

        var ordered = new List<TitlePart>();
        ordered.AddRange(core);                     // 核心词在最前
        ordered.AddRange(pinned);                   // 固定词不动

        // With two modifiers, moving the runner-up to the end would not change the order, so it is
        // skipped.
        if (!PlaceHighValueAtBothEnds || modifiers.Count < 3)
        {
            ordered.AddRange(modifiers);
            return ordered;
        }

        // Example: values A 3.0, B 2.5, C 2.0, D 1.0 give core, pinned, A, C, D, B.
        var runnerUp = modifiers[1];                // 次高价值词放到末尾
        var front = new List<TitlePart> { modifiers[0] };
        front.AddRange(modifiers.Skip(2));

        ordered.AddRange(front);
        ordered.Add(runnerUp);
        return ordered;
    }
}

/// <summary>已排序候选修饰词。</summary>
public sealed class ScoredModifier
{
    /// <summary>
    /// Both properties are fixed at construction; equality is by reference.
    /// </summary>
    public ModifierWord Word { get; }
    public double Value { get; }

    public ScoredModifier(ModifierWord word, double value)
    {
        Word = word;
        Value = value;
    }

    public override string ToString() => $"{Word.Title}({Value:0.00})";
}
