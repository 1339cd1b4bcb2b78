/*
 * Runs WordCollector end to end against a SugStub instance started per test, each time on a fresh
 * test database. The cases are a full run, a run cut off by the stub's block page, the resumption
 * of a half-finished job, an endpoint that returns errors, and a blank seed. Separate tests check
 * SugClient.ExpandSeed and SugParser directly. Collector() wires a SugClient, a WordStore and a
 * CollectJobStore onto one database and records every Progress event in a list, so each test can
 * count and inspect those events.
 */
using TitleOpt.Core.Data;
using TitleOpt.Core.Domain;
using TitleOpt.Core.Sourcing;

namespace TitleOpt.Tests;

public class CollectionTests
{
    private static (WordCollector Collector, WordStore Words, CollectJobStore Jobs, List<CollectProgress> Progress) Collector(string endpoint)
    {
        var db = TestDb.Create();
        var words = new WordStore(db);
        var jobs = new CollectJobStore(db);
        var collector = new WordCollector(new SugClient(endpoint), words, jobs);
        var progress = new List<CollectProgress>();
        collector.Progress += progress.Add;
        return (collector, words, jobs, progress);
    }

    [Fact]
    public async Task CollectAsync_stores_core_words_and_annotated_modifiers()
    {
        await using var stub = await SugStub.StartAsync();
        var (collector, words, jobs, progress) = Collector(stub.Endpoint);

        var result = await collector.CollectAsync("连衣裙");

        Assert.True(result.Completed, result.ToString());
        // 35 fits the seed + 8 default suffixes + 26 letters, so this default run adds no digit
        // variants.
        Assert.Equal(35, result.TotalVariants);
        Assert.Equal(0, result.ErrorCount);
        Assert.True(result.EmptyCount > 0);   // 连衣裙男 and most letters have no phrase
        Assert.Equal("DONE", jobs.Get("连衣裙")!.State);
        var (seed, coreCount, modCount) = Assert.Single(words.Seeds());
        Assert.Equal("连衣裙", seed);
        Assert.True(coreCount >= 15 && modCount > 100, $"{coreCount} / {modCount}");
        var mods = words.ModifiersOf("连衣裙女");
        Assert.Contains(mods, m => m is { Title: "修身", IsHot: true, Dimension: AttributeDimension.Fit });
        Assert.Contains(mods, m => m is { Title: "中长款", Dimension: AttributeDimension.Length });
        // The run raises two more progress events than there are variants, and the last event
        // reports all 35 done.
        Assert.Equal(37, progress.Count);
        Assert.Equal(35, progress[^1].Done);
    }

    [Fact]
    public async Task A_risk_page_stops_the_run_and_stores_nothing_from_it()
    {
        // The stub answers twice and then serves its block page, so the job stops with 2 variants
        // done.
        await using var stub = await SugStub.StartAsync("--block-after", "2");
        var (collector, words, jobs, progress) = Collector(stub.Endpoint);

        var result = await collector.CollectAsync("笔记本电脑包");

        Assert.True(result.Stopped);
        Assert.Contains("x5secdata", result.StopReason);
        var job = jobs.Get("笔记本电脑包")!;
        Assert.Equal(("STOPPED", 2, result.StopReason), (job.State, job.DoneCount, job.StopReason));
        Assert.True(progress[^1].IsError);
        var stored = words.CoreWords("笔记本电脑包");
        // Together with the next line: every stored core word starts with the seed and there are
        // no others, so nothing from the block page was stored.
        Assert.All(stored, c => Assert.StartsWith("笔记本电脑包", c.Word));
        Assert.Equal(words.Stats().Core, stored.Count);
    }

    [Fact]
    public async Task A_half_done_job_is_offered_and_resumed_from_its_count()
    {
        await using var stub = await SugStub.StartAsync();
        var (collector, words, jobs, progress) = Collector(stub.Endpoint);
        // Four variants are recorded and two are marked done, so the resumed run should query only
        // 男 and m.
        jobs.Start("笔记本电脑包", ["笔记本电脑包", "笔记本电脑包女", "笔记本电脑包男", "笔记本电脑包m"]);
        jobs.Advance("笔记本电脑包", 2);

        Assert.Equal("笔记本电脑包", Assert.Single(collector.PendingJobs()).SeedWord);
        var result = await collector.CollectAsync("笔记本电脑包");

        Assert.True(result.Completed);
        Assert.Equal("续采（已完成 2 个变体）", progress[0].Message);
        Assert.Equal(["笔记本电脑包男", "笔记本电脑包m"], progress.Where(p => p.Variant != null).Select(p => p.Variant!));
        Assert.Empty(collector.PendingJobs());
        // The skipped variants are never queried, so no core word that only they would return
        // appears.
        Assert.DoesNotContain(words.CoreWords(), c => c.Word == "笔记本电脑包女");
    }

    [Fact]
    public async Task A_failing_endpoint_counts_an_error_per_variant_and_the_run_goes_on()
    {
        await using var stub = await SugStub.StartAsync();
        // Same stub with a wrong path, so every request gets a 404 status.
        var (collector, _, jobs, progress) = Collector(stub.Endpoint.Replace("/sug", "/missing"));

        // No letters and one suffix leave two variants, the seed and 连衣裙女; digits stay off by
        // default.
        var result = await collector.CollectAsync("连衣裙", new CollectOptions { UseLetters = false, Suffixes = ["女"] });

        // Each failed variant counts as an error and raises a warning event, and the run still
        // completes with the job marked DONE.
        Assert.Equal((true, 2, 2), (result.Completed, result.ErrorCount, result.TotalVariants));
        Assert.Contains("404", result.LastError);
        Assert.Equal("DONE", jobs.Get("连衣裙")!.State);
        Assert.Equal(2, progress.Count(p => p.IsWarning));
    }

    [Fact]
    public async Task An_empty_seed_word_is_refused()
    {
        var (collector, _, _, _) = Collector("http://127.0.0.1:1/sug");
        var ex = await Assert.ThrowsAsync<ArgumentException>(() => collector.CollectAsync("  "));
        Assert.StartsWith("种子词不能为空", ex.Message);
    }

    [Fact]
    public void ExpandSeed_keeps_order_and_drops_blanks_and_duplicates()
    {
        // Trace: the seed trims to 包. 女 gives 包女, the blank suffix is skipped, the second 女 is a
        // duplicate, and a gives 包a.
        Assert.Equal(["包", "包女", "包a"], SugClient.ExpandSeed(" 包 ", false, false, ["女", " ", "女", "a"]));
        var all = SugClient.ExpandSeed("包", true, true, null).ToList();
        Assert.Equal(["包", "包男", "包女", "包新款"], all.Take(4));
        // Index 0 is the seed, 1–8 are the default suffixes, 9–34 the letters and 35–44 the
        // digits.
        Assert.Equal(("包a", "包z", "包0", "包9"), (all[9], all[34], all[35], all[^1]));
        Assert.Equal(45, all.Count);
    }

    [Fact]
    public void SugParser_keeps_unbound_modifiers_and_flags_bodies_that_are_not_json()
    {
        // Magic index 3 points past the single result row, so the modifier is kept as unbound with
        // an empty BoundCoreWord.
        var page = SugParser.Parse("""
            {"result":[["连衣裙女","100"]],"magic":[{"index":3,"data":[[{"title":"法式","type":"hot"}]]}]}
            """, "连衣裙", DateTime.UtcNow);
        var mod = Assert.Single(page.Modifiers);
        Assert.Equal((true, "", 3, true), (mod.Unbound, mod.BoundCoreWord, mod.MagicIndex, mod.IsHot));
        Assert.True(page.Usable);

        // A non-JSON body is flagged ParseFailed and unusable instead of throwing.
        var broken = SugParser.Parse("<html>维护中</html>", "连衣裙", DateTime.UtcNow);
        Assert.True(broken.ParseFailed);
        Assert.False(broken.Usable);
    }
}
