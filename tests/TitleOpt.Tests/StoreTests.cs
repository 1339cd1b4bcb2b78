/*
 * Tests for the SQLite-backed stores over a fresh TestDb file. WordStore upserts core words and
 * modifiers keyed by word and bound core word, and reads them back by seed or by core word.
 * CollectJobStore keeps one job row per seed from Start through Advance to Finish.
 */
using TitleOpt.Core.Data;
using TitleOpt.Core.Domain;

namespace TitleOpt.Tests;

public class StoreTests
{
    [Fact]
    public void WordStore_reads_back_what_it_upserts_and_updates_on_a_second_upsert()
    {
        var db = TestDb.Create();
        // A second EnsureCreated on a file that already has its schema must not fail or wipe
        // anything.
        db.EnsureCreated();   // again: harmless on an existing file
        var store = new WordStore(db);
        var at = DateTime.UtcNow;
        CoreWord Core(string w, int rank) => new() { Word = w, SeedWord = "连衣裙", Rank = rank, RawWeight = "100", CollectedAt = at };

        // The blank word is skipped, so only 2 rows are written.
        Assert.Equal(2, store.UpsertCoreWords([Core("连衣裙女", 0), Core("连衣裙夏季", 1), Core(" ", 2)]));
        store.UpsertModifiers([
            new ModifierWord { Title = "法式", BoundCoreWord = "连衣裙女", IsHot = true, Dimension = AttributeDimension.Style },
            new ModifierWord { Title = "法式", BoundCoreWord = "连衣裙夏季" },
            new ModifierWord { Title = "雪纺", BoundCoreWord = "连衣裙女", OccurrenceCount = 2 },
        ], "连衣裙");
        // Same word again: Rank goes from 0 to 5 rather than adding a row.
        store.UpsertCoreWords([Core("连衣裙女", 5)]);
        store.UpsertModifiers([new ModifierWord { Title = "雪纺", BoundCoreWord = "连衣裙女", Dimension = AttributeDimension.Material }], "连衣裙");

        // Core words come back ordered by rank: 连衣裙夏季 (rank 1) before 连衣裙女 (rank 5).
        Assert.Equal(["连衣裙夏季", "连衣裙女"], store.CoreWords("连衣裙").Select(c => c.Word));
        Assert.Equal(5, store.CoreWords("连衣裙", limit: 1, offset: 1).Single().Rank);
        var mods = store.ModifiersOf("连衣裙女");
        Assert.Equal(["法式", "雪纺"], mods.Select(m => m.Title));
        Assert.Equal((AttributeDimension.Style, true), (mods[0].Dimension, mods[0].IsHot));
        // The row holds the second upsert's values, Material and count 1, not the earlier count of
        // 2; an upsert overwrites rather than accumulates.
        Assert.Equal((AttributeDimension.Material, 1), (mods[1].Dimension, mods[1].OccurrenceCount));
        Assert.Equal(3, store.ModifiersOfSeed("连衣裙").Count);
        // The seed row counts 2 core words and 3 modifiers. 法式 counts twice because it is bound to
        // two core words.
        Assert.Equal([("连衣裙", 2, 3)], store.Seeds());
        Assert.Equal((2, 3, 2, 1), store.Stats());
    }

    [Fact]
    public void CollectJobStore_tracks_a_job_until_it_finishes()
    {
        var jobs = new CollectJobStore(TestDb.Create());
        jobs.Start("连衣裙", ["连衣裙", "连衣裙女", "连衣裙a"]);
        jobs.Advance("连衣裙", 2);

        // Done 2 of 3 leaves exactly the last word, 连衣裙a, to resume from.
        var job = Assert.Single(jobs.Unfinished());
        Assert.Equal(("RUNNING", 2, 3), (job.State, job.DoneCount, job.TotalCount));
        Assert.Equal(["连衣裙a"], job.Remaining());

        jobs.Finish("连衣裙", "STOPPED", "触发平台风控");
        Assert.Empty(jobs.Unfinished());
        Assert.Equal(("STOPPED", "触发平台风控"), (jobs.Get("连衣裙")!.State, jobs.Get("连衣裙")!.StopReason));

        // Restarting a finished seed resets it to RUNNING, with the done count and stop reason
        // cleared.
        jobs.Start("连衣裙", ["连衣裙"]);
        Assert.Equal(("RUNNING", 0, null), (jobs.Get("连衣裙")!.State, jobs.Get("连衣裙")!.DoneCount, jobs.Get("连衣裙")!.StopReason));
    }
}
