/*
 * Tests for TitleBuilder, which turns a core word and a modifier pool into candidate titles, and
 * the rules around it. Most tests build titles from Pools.DressPool() under the WomenDress
 * profile. The candidates are then checked part by part, or ranked with TitleValidator. The last
 * test covers CategoryProfileBuilder, which reads required dimensions, weights and the
 * standard-product flag from a classified pool.
 */
using TitleOpt.Core.Domain;
using TitleOpt.Core.Generation;
using TitleOpt.Core.Sourcing;
using TitleOpt.Core.Text;
using TitleOpt.Core.Validation;

namespace TitleOpt.Tests;

public class GenerationTests
{
    /// <summary>
    /// Shared context: the WomenDress preset gives the character budget, required and forbidden
    /// dimensions, and banned words for every test here.
    /// </summary>
    private static readonly TitleContext Dress = new() { Profile = CategoryPresets.WomenDress };
    /// <summary>
    /// Sleeve words are mutually exclusive, so a title may carry at most one of them.
    /// </summary>
    private static readonly string[] Sleeves = { "长袖", "短袖", "无袖" };

    [Fact]
    public void Build_gives_dimensioned_titles_one_of_which_passes_every_hard_rule()
    {
        var builder = new TitleBuilder();
        var candidates = builder.Build("连衣裙女", Pools.DressPool(), Dress);

        Assert.NotEmpty(candidates);
        foreach (var c in candidates)
        {
            Assert.StartsWith("连衣裙女", c.Title);
            foreach (var p in c.Parts.Where(p => p.Role == TitlePartRole.Modifier))
                Assert.Equal(Pools.Dress[p.Text], p.Dimension);
            Assert.True(c.Parts.Count(p => Sleeves.Contains(p.Text)) <= 1, c.Title);
            // Parts the builder could not classify (Unknown) are exempt from the per-dimension cap
            // of MaxWordsPerDimension.
            Assert.All(c.Parts.Where(p => p.Dimension != AttributeDimension.Unknown).GroupBy(p => p.Dimension),
                g => Assert.True(g.Count() <= builder.MaxWordsPerDimension, c.Title));
        }
        var ranked = new TitleValidator().ValidateAndRank(candidates, Dress);
        // Only the top-ranked candidate must pass every hard rule, not each one; its report text
        // is the assertion message, so a failure shows why.
        Assert.True(ranked[0].Report!.Passed, ranked[0].Report!.Describe());
        Assert.InRange(ranked[0].Width, 55, 60);
    }

    [Fact]
    public void Build_leaves_out_forbidden_dimensions_repeated_roots_and_taken_slots()
    {
        var pool = Pools.DressPool();
        // 15.6寸 is a size-spec word, a dimension WomenDress forbids. 修身显瘦 shares the root 修身 with
        // a pool word, so the two must not appear together.
        pool.AddRange(Pools.Of("15.6寸*", "修身显瘦*"));
        foreach (var c in new TitleBuilder().Build("连衣裙女", pool, Dress))
        {
            Assert.DoesNotContain("15.6寸", c.Title);
            Assert.False(c.Parts.Any(p => p.Text == "修身") && c.Parts.Any(p => p.Text == "修身显瘦"), c.Title);
            Assert.False(c.Parts.Any(p => p.Text == "中长款") && c.Parts.Any(p => p.Text == "长款"), c.Title);
            Assert.False(c.Parts.Any(p => p.Text == "秋冬") && c.Parts.Any(p => p.Text == "夏季"), c.Title);
        }

        // The core word already holds 短袖, so the sleeve slot is taken and the other sleeve words
        // must be left out.
        var shortSleeve = new TitleBuilder().Build("短袖连衣裙", Pools.DressPool(), Dress);
        Assert.NotEmpty(shortSleeve);
        Assert.All(shortSleeve, c => Assert.DoesNotContain(c.Parts, p => p.Text == "长袖" || p.Text == "无袖"));

        // 连衣裙 already repeats between the core word and the pinned phrase; modifiers still go in, adding no repeat.
        var pinned = new TitleContext { Profile = CategoryPresets.WomenDress, PinnedPhrases = ["雪纺连衣裙"] };
        Assert.All(new TitleBuilder().Build("连衣裙女", Pools.DressPool(), pinned), c =>
        {
            Assert.Contains(c.Parts, p => p.Role == TitlePartRole.Modifier);
            Assert.Equal(["连衣裙"], new WordRootExtractor().FindRepeats(c.Title).Select(r => r.Root));
        });
    }

    [Fact]
    public void BuildMerged_draws_on_the_sibling_core_words()
    {
        const string body = """
            {"result":[["连衣裙女","100"],["连衣裙女夏","100"]],
             "magic":[{"index":1,"data":[[{"title":"法式"},{"title":"宽松"}]]},
                      {"index":2,"data":[[{"title":"雪纺","type":"hot"},{"title":"宽松"}]]}]}
            """;
        // Each magic entry's index points at the result row it belongs to. As the next two asserts
        // show, index 1 is 连衣裙女 and index 2 is 连衣裙女夏, so 雪纺 reaches only the sibling.
        var result = SugParser.Parse(body, "连衣裙", DateTime.UtcNow);
        var builder = new TitleBuilder();

        Assert.DoesNotContain(builder.Build("连衣裙女", result.ModifiersOf("连衣裙女"), Dress), c => c.Title.Contains("雪纺"));
        // BuildMerged pools the sibling's modifiers with the core word's own, which is the only
        // way 雪纺 gets in.
        Assert.Contains(builder.BuildMerged("连衣裙女", result, ["连衣裙女夏"], Dress), c => c.Title.Contains("雪纺"));
    }

    [Fact]
    public void SuggestProfile_reads_required_dimensions_weights_and_standard_products()
    {
        var classifier = new DimensionClassifier();
        var dress = Pools.DressPool();
        classifier.Annotate(dress);
        // The pool must be annotated first, since SuggestProfile reads the dimensions the
        // classifier wrote.
        var suggested = CategoryProfileBuilder.SuggestProfile("s1", "连衣裙", "连衣裙", dress);

        Assert.Contains(AttributeDimension.Fit, suggested.RequiredDimensions);
        Assert.Contains(AttributeDimension.Color, suggested.RequiredDimensions);   // one word, but hot
        Assert.DoesNotContain(AttributeDimension.Packaging, suggested.RequiredDimensions);
        // Fit weighs 2.2 in the suggested profile.
        Assert.Equal(2.2, suggested.DimensionWeights[AttributeDimension.Fit]);
        Assert.False(suggested.IsStandardProduct);
        Assert.Empty(suggested.ForbiddenDimensions);

        var bag = Pools.Of("15.6寸", "手提", "双肩");
        classifier.Annotate(bag);
        // A pool with a size-spec word marks the category as a standard product.
        Assert.True(CategoryProfileBuilder.SuggestProfile("s2", "电脑包", "笔记本电脑包", bag).IsStandardProduct);
    }
}
