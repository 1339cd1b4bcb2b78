/*
 * Tests for TitleValidator and each hard rule. Hand builds a candidate directly, outside the
 * builder, so a test controls the exact title, its parts and their dimensions. Each rule is then
 * shown to fail on the one fault it targets. A banned title is shown to rank last with feedback
 * naming its replacement.
 */
using TitleOpt.Core.Domain;
using TitleOpt.Core.Generation;
using TitleOpt.Core.Text;
using TitleOpt.Core.Validation;

namespace TitleOpt.Tests;

public class ValidationTests
{
    private static readonly TitleContext Dress = new() { Profile = CategoryPresets.WomenDress };

    /// <summary>
    /// The title is just core plus modifiers joined with no separator, so width follows directly
    /// from the words passed in.
    /// </summary>
    private static TitleCandidate Hand(string core, params (string Text, AttributeDimension Dim)[] mods) => new()
    {
        CoreWord = core,
        Title = core + string.Concat(mods.Select(m => m.Text)),
        Parts = [new TitlePart { Text = core, Role = TitlePartRole.Core },
                 .. mods.Select(m => new TitlePart { Text = m.Text, Role = TitlePartRole.Modifier, Dimension = m.Dim })],
    };

    [Fact]
    public void ValidateAndRank_sinks_a_banned_title_and_feeds_back_the_fix()
    {
        var candidates = new TitleBuilder().Build("连衣裙女", Pools.DressPool(), Dress);
        // The banned word sits in an otherwise valid title: 29 hanzi give width 58, inside the
        // 55–60 budget, so the banned word is the only failure.
        var banned = Hand("连衣裙女", ("顶级", AttributeDimension.Unknown), ("夏季", AttributeDimension.Season),
            ("宽松", AttributeDimension.Fit), ("法式", AttributeDimension.Style), ("中长款", AttributeDimension.Length),
            ("短袖", AttributeDimension.Sleeve), ("雪纺", AttributeDimension.Material), ("学生", AttributeDimension.Audience),
            ("通勤", AttributeDimension.Occasion), ("碎花", AttributeDimension.Color), ("秋冬", AttributeDimension.Season),
            ("约会", AttributeDimension.Occasion));
        // The banned title goes in first, so ending last proves ranking moved it.
        candidates.Insert(0, banned);

        var ranked = new TitleValidator().ValidateAndRank(candidates, Dress);

        Assert.True(ranked[0].Report!.Passed);
        Assert.Same(banned, ranked[^1]);
        var failure = Assert.Single(banned.Report!.HardFailures);
        Assert.Equal("违禁词", failure.ConstraintName);
        Assert.Contains("「顶级」", failure.Reason);
        // The reason carries the suggested replacement 高品质 alongside the matched word.
        Assert.Contains("高品质", failure.Reason);
        Assert.Contains("未通过【违禁词】", banned.Report.FeedbackForRegeneration());
        Assert.Contains("换成建议词或删除", banned.Report.FeedbackForRegeneration());
    }

    [Fact]
    public void Detector_catches_category_words_honours_release_and_keeps_the_longest_overlap()
    {
        var mask = new BannedWordDetector(CategoryPresets.FaceMask.ExtraBannedWords);
        // 美白 comes only from the mask preset's extra list. It gets category Other and the default
        // reason text.
        var hit = Assert.Single(mask.Detect("补水美白面膜"));
        Assert.Equal(("美白", BannedCategory.Other), (hit.MatchedText, hit.Category));
        Assert.Equal("平台或本品类规则禁用词。", hit.Entry.ReasonOrDefault);

        Assert.False(new BannedWordDetector().IsClean("消炎面膜"));
        // The second argument is a release list: 消炎 is otherwise banned, but is let through here.
        Assert.True(new BannedWordDetector(null, ["消炎"]).IsClean("消炎面膜"));

        var hits = new BannedWordDetector().Detect("全网最低价 顶级款");
        // Hits come in text order. In "全网最低价" the longest entry wins, so there is a single hit
        // rather than overlapping shorter ones.
        Assert.Equal(["全网最低", "顶级"], hits.Select(h => h.MatchedText));
        Assert.Equal(BannedCategory.Superlative, hits[0].Category);

        var pool = Pools.DressPool();
        pool.AddRange(Pools.Of("防晒*", "顶级*", "最美*"));
        // Even hot banned words in the pool must never reach a built title.
        Assert.All(new TitleBuilder().Build("连衣裙女", pool, Dress),
            c => Assert.True(new BannedWordDetector(CategoryPresets.WomenDress.ExtraBannedWords).IsClean(c.Title), c.Title));
    }

    [Fact]
    public void Each_other_hard_rule_fails_on_its_own_fault()
    {
        var full = Hand("连衣裙女", ("夏季", AttributeDimension.Season), ("宽松", AttributeDimension.Fit),
            ("法式", AttributeDimension.Style), ("中长款", AttributeDimension.Length), ("短袖", AttributeDimension.Sleeve),
            ("雪纺", AttributeDimension.Material), ("学生", AttributeDimension.Audience), ("通勤", AttributeDimension.Occasion),
            ("碎花", AttributeDimension.Color), ("秋冬", AttributeDimension.Season), ("约会", AttributeDimension.Occasion),
            ("两件套", AttributeDimension.Packaging));
        // 30 hanzi at width 2 each give 60, the WomenDress maximum.
        Assert.Equal(60, full.Width);
        Assert.True(new TitleValidator().Validate(full, Dress).Passed);

        // Runs one rule alone, asserts it fails, and returns its reason and fix together for a
        // substring check.
        string Fails(ITitleConstraint rule, TitleCandidate c)
        {
            var v = rule.Check(c, Dress);
            Assert.False(v.Passed, rule.Name);
            return v.Reason + " / " + v.Fix;
        }

        // Adding 纯棉 to the full title gives 32 hanzi = 64 width, 4 over 60, which is about 2 hanzi
        // to delete.
        var tooLong = Hand("连衣裙女", [.. full.Parts.Skip(1).Select(p => (p.Text, p.Dimension)), ("纯棉", AttributeDimension.Material)]);
        Assert.Contains("删掉约 2 个汉字", Fails(new MaxCharsConstraint(), tooLong));
        // 连衣裙女夏季 is 6 hanzi = width 12. Reaching 55 needs 43 more width, about 22 hanzi once
        // rounded up.
        Assert.Contains("再加约 22 个汉字", Fails(new MinCharsConstraint(), Hand("连衣裙女", ("夏季", AttributeDimension.Season))));
        Assert.Contains("「连衣裙女」", Fails(new CoreWordPresentConstraint(),
            new TitleCandidate { CoreWord = "连衣裙女", Title = "连衣裙夏季女", Parts = full.Parts }));
        // 夏季 splits 连衣 from 裙, so the phrase 连衣裙 is no longer contiguous.
        Assert.Contains("连衣裙", Fails(new ContiguousPhraseConstraint(), new TitleCandidate { CoreWord = "裙", Title = "连衣夏季裙" }));
        Assert.Contains("「法式」×2，浪费 4 字符", Fails(new NoRepeatedRootConstraint(),
            Hand("连衣裙女", ("法式", AttributeDimension.Style), ("夏季", AttributeDimension.Season), ("法式", AttributeDimension.Style))));
        Assert.Contains("「15.6寸」(尺寸规格)", Fails(new ForbiddenDimensionConstraint(),
            Hand("连衣裙女", ("15.6寸", AttributeDimension.SizeSpec))));
    }
}
