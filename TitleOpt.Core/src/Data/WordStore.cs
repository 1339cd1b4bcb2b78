/*
 * Stores core words and modifier words per seed word in SQLite using idempotent upserts, and reads
 * them back for listing and statistics. The two upserts build their column lists, parameter names
 * and update clauses from the static CoreFields and ModFields tables. The conflict-key columns are
 * excluded from the update clause, so adding a column to a table changes both the INSERT and the
 * UPDATE. Readers map rows by ordinal, so each SELECT column order must match its mapper.
 */
using Microsoft.Data.Sqlite;
using TitleOpt.Core.Domain;

namespace TitleOpt.Core.Data;

/// <summary>核心词 / 修饰词知识库的增量持久化（幂等 upsert）。</summary>
public sealed class WordStore
{
    private readonly AppDatabase _db;

    public WordStore(AppDatabase db) => _db = db;

    /// <summary>
    /// Used for collected_at, which CoreFields writes as a round-trip "o" string. A non-string
    /// value or unparseable text falls back to the current UTC time.
    /// </summary>
    private static DateTime ParseUtc(object v)
        => DateTime.TryParse(v as string, null, System.Globalization.DateTimeStyles.RoundtripKind, out var d) ? d : DateTime.UtcNow;

    /// <summary>
    /// An empty or null input returns 0 without opening a connection. All rows share one
    /// transaction, so a failure before Commit persists none of them. The return value sums
    /// ExecuteNonQuery results, so skipped blank words are not counted.
    /// </summary>
    public int UpsertCoreWords(IEnumerable<CoreWord> words)
    {
        var list = (words ?? []).ToList();
        if (list.Count == 0) return 0;
        using var conn = _db.OpenConnection();
        using var tx = conn.BeginTransaction();
        int n = 0;
        var cols = string.Join(", ", CoreFields.Select(f => f.Col));
        var vals = string.Join(", ", CoreFields.Select(f => "$" + f.Col));
        // word and seed_word form the conflict key, so they are left out of the update. This means
        // rank, raw_weight and collected_at are overwritten when a word is collected again.
        var update = string.Join(", ", CoreFields.Where(f => f.Col is not ("word" or "seed_word")).Select(f => f.Col + " = excluded." + f.Col));
        foreach (var w in list)
        {
            if (string.IsNullOrWhiteSpace(w.Word)) continue;
            using var cmd = conn.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText =
                $"INSERT INTO core_words ({cols}, updated_at) VALUES ({vals}, $updated_at)\n" +
                $"                                 ON CONFLICT(seed_word, word) DO UPDATE SET {update}, updated_at = excluded.updated_at;";
            foreach (var f in CoreFields) cmd.Parameters.AddWithValue("$" + f.Col, f.Get(w) ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("$updated_at", AppDatabase.NowUtc());
            n += cmd.ExecuteNonQuery();
        }
        tx.Commit();
        return n;
    }

    /// <summary>
    /// The seed word comes from the parameter and not from each modifier, so every row in one call
    /// is stored under the same seed. seed_word and collected_at are not in ModFields, so on
    /// conflict they are not updated and collected_at keeps the time of the first insert.
    /// </summary>
    public int UpsertModifiers(IEnumerable<ModifierWord> mods, string seedWord)
    {
        var list = (mods ?? []).ToList();
        if (list.Count == 0) return 0;
        using var conn = _db.OpenConnection();
        using var tx = conn.BeginTransaction();
        int n = 0;
        var cols = string.Join(", ", ModFields.Select(f => f.Col));
        var vals = string.Join(", ", ModFields.Select(f => "$" + f.Col));
        var update = string.Join(", ", ModFields.Where(f => f.Col is not ("title" or "bound_core_word")).Select(f => f.Col + " = excluded." + f.Col));
        foreach (var m in list)
        {
            if (string.IsNullOrWhiteSpace(m.Title)) continue;
            using var cmd = conn.CreateCommand();
            cmd.Transaction = tx;
            // 联合唯一键为 (seed_word, bound_core_word, title)：title 会被多个词根绑定，
            // 绑定 bound_core_word 必须一起构成身份，否则同一 title 会冲突（SQLite：有 WHERE 的唯一索引不能用作冲突目标）。
            cmd.CommandText =
                $"INSERT INTO modifier_words ({cols}, seed_word, collected_at, updated_at)\n" +
                $"                                 VALUES ({vals}, $seed_word, $collected_at, $updated_at)\n" +
                $"                                 ON CONFLICT(seed_word, bound_core_word, title)\n" +
                $"                                 DO UPDATE SET {update}, updated_at = excluded.updated_at;";
            foreach (var f in ModFields) cmd.Parameters.AddWithValue("$" + f.Col, f.Get(m) ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("$seed_word", seedWord);
            cmd.Parameters.AddWithValue("$collected_at", AppDatabase.NowUtc());
            cmd.Parameters.AddWithValue("$updated_at", AppDatabase.NowUtc());
            n += cmd.ExecuteNonQuery();
        }
        tx.Commit();
        return n;
    }

    /// <summary>
    /// When seedWord is null, all seeds are returned. Results are ordered by seed and rank and
    /// paged with limit and offset; for example, limit 2000 and offset 2000 return the second page.
    /// A NULL raw_weight is read as an empty string.
    /// </summary>
    public List<CoreWord> CoreWords(string? seedWord = null, int limit = 2000, int offset = 0)
    {
        var list = new List<CoreWord>();
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        var filter = seedWord is null ? "" : "WHERE seed_word = $seed ";
        cmd.CommandText = "SELECT word, seed_word, rank, raw_weight, collected_at FROM core_words " + filter + "ORDER BY seed_word, rank LIMIT $n OFFSET $o;";
        if (seedWord is not null) cmd.Parameters.AddWithValue("$seed", seedWord);
        cmd.Parameters.AddWithValue("$n", limit);
        cmd.Parameters.AddWithValue("$o", offset);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(new CoreWord
        {
            Word = r.GetString(0), SeedWord = r.GetString(1), Rank = r.GetInt32(2),
            RawWeight = r.IsDBNull(3) ? "" : r.GetString(3), CollectedAt = ParseUtc(r.GetString(4)),
        });
        return list;
    }

    /// <summary>
    /// Matches on bound_core_word across every seed. Hot modifiers come first, then those with more
    /// occurrences, then titles alphabetically. A blank core word returns an empty list without
    /// querying.
    /// </summary>
    public List<ModifierWord> ModifiersOf(string coreWord)
    {
        var list = new List<ModifierWord>();
        if (string.IsNullOrWhiteSpace(coreWord)) return list;
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT title, bound_core_word, is_hot, magic_index, unbound, group_ordinal,\n" +
                          "                                   multi_group_hint, occurrence_count, dimension\n" +
                          "                            FROM modifier_words WHERE bound_core_word = $c\n" +
                          "                            ORDER BY is_hot DESC, occurrence_count DESC, title;";
        cmd.Parameters.AddWithValue("$c", coreWord);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(ReadModifier(r));
        return list;
    }

    /// <summary>
    /// Uses the same column list and ordering as ModifiersOf, but filters by seed instead of by
    /// core word.
    /// </summary>
    public List<ModifierWord> ModifiersOfSeed(string seedWord)
    {
        var list = new List<ModifierWord>();
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT title, bound_core_word, is_hot, magic_index, unbound, group_ordinal,\n" +
                          "                                   multi_group_hint, occurrence_count, dimension\n" +
                          "                            FROM modifier_words WHERE seed_word = $s\n" +
                          "                            ORDER BY is_hot DESC, occurrence_count DESC, title;";
        cmd.Parameters.AddWithValue("$s", seedWord);
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(ReadModifier(r));
        return list;
    }

    /// <summary>
    /// The ordinals must match the SELECT lists in ModifiersOf and ModifiersOfSeed. Flags stored as
    /// 0 or 1 are treated as true when non-zero, and dimension is cast back to the enum from its
    /// stored integer.
    /// </summary>
    private static ModifierWord ReadModifier(Microsoft.Data.Sqlite.SqliteDataReader r) => new()
    {
        Title = r.GetString(0), BoundCoreWord = r.IsDBNull(1) ? "" : r.GetString(1),
        IsHot = r.GetInt64(2) != 0, MagicIndex = r.GetInt32(3), Unbound = r.GetInt64(4) != 0,
        GroupOrdinal = r.GetInt32(5), MultiGroupHint = r.GetInt64(6) != 0,
        OccurrenceCount = r.GetInt32(7), Dimension = (AttributeDimension)r.GetInt32(8),
    };

    /// <summary>
    /// Seeds are taken from core_words only, so a seed that has modifiers but no core words does
    /// not appear. The modifier count comes from a correlated subquery over all modifier rows for
    /// that seed.
    /// </summary>
    public List<(string Seed, int CoreCount, int ModCount)> Seeds()
    {
        var list = new List<(string, int, int)>();
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT c.seed_word, COUNT(DISTINCT c.word),\n" +
                          "                                   (SELECT COUNT(*) FROM modifier_words m WHERE m.seed_word = c.seed_word)\n" +
                          "                            FROM core_words c GROUP BY c.seed_word ORDER BY c.seed_word;";
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add((r.GetString(0), r.GetInt32(1), r.GetInt32(2)));
        return list;
    }

    /// <summary>
    /// Runs four scalar queries on one connection. ModTitles counts a title once even when it is
    /// bound to several core words or seeds, and SeedCount only counts seeds that have core words.
    /// </summary>
    public (int Core, int Mod, int ModTitles, int SeedCount) Stats()
    {
        using var conn = _db.OpenConnection();
        int One(string sql) { using var c = conn.CreateCommand(); c.CommandText = sql; return Convert.ToInt32(c.ExecuteScalar()); }
        return (
            One("SELECT COUNT(*) FROM core_words;"),
            One("SELECT COUNT(*) FROM modifier_words;"),
            One("SELECT COUNT(DISTINCT title) FROM modifier_words;"),
            One("SELECT COUNT(DISTINCT seed_word) FROM core_words;"));
    }

    /// <summary>
    /// Each Col value is used both as a column name and, with a "$" prefix, as a parameter name,
    /// and the array order sets the INSERT column order. collected_at is written with ToString("o")
    /// so that ParseUtc can read it back with RoundtripKind.
    /// </summary>
    private static readonly (string Col, Func<CoreWord, object?> Get)[] CoreFields =
    {
        ("word", c => c.Word), ("seed_word", c => c.SeedWord), ("rank", c => c.Rank),
        ("raw_weight", c => c.RawWeight), ("collected_at", c => c.CollectedAt.ToString("o")),
    };

    /// <summary>
    /// Booleans are stored as 1 or 0 and the dimension enum as its integer value, which is the form
    /// ReadModifier expects when it reads them back.
    /// </summary>
    private static readonly (string Col, Func<ModifierWord, object?> Get)[] ModFields =
    {
        ("title", m => m.Title), ("bound_core_word", m => m.BoundCoreWord),
        ("is_hot", m => m.IsHot ? 1 : 0), ("magic_index", m => m.MagicIndex),
        ("unbound", m => m.Unbound ? 1 : 0), ("group_ordinal", m => m.GroupOrdinal),
        ("multi_group_hint", m => m.MultiGroupHint ? 1 : 0), ("occurrence_count", m => m.OccurrenceCount),
        ("dimension", m => (int)m.Dimension),
    };
}
