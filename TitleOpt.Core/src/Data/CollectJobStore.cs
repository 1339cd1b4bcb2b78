/*
 * Keeps one resumable collection job per seed word in the collect_jobs table, so an interrupted
 * run can be picked up from the store. A caller opens a job with Start, records progress with
 * Advance, and closes it with Finish; Unfinished, Get and All read jobs back through the shared
 * Read mapper. Each call opens and disposes its own connection, so no state is held between calls
 * other than the database handle.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using TitleOpt.Core.Domain;

namespace TitleOpt.Core.Data;

/// <summary>采集任务状态（store-first 续跑依据）。</summary>
public sealed class CollectJobStore
{
    private readonly AppDatabase _db;

    public CollectJobStore(AppDatabase db) => _db = db;

    /// <summary>
    /// Upserts on seed_word, so restarting a seed resets done_count to 0, state to RUNNING and
    /// clears stop_reason, while created_at keeps its first value because the update set leaves it
    /// alone. A null variants sequence becomes an empty list, giving total_count 0.
    /// </summary>
    public void Start(string seedWord, IEnumerable<string> variants)
    {
        var list = (variants ?? []).ToList();
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "INSERT INTO collect_jobs (seed_word, variants_json, done_count, total_count, state, stop_reason, created_at, updated_at)\n" +
                          "                            VALUES ($s, $v, 0, $t, 'RUNNING', NULL, $at, $at)\n" +
                          "                            ON CONFLICT(seed_word) DO UPDATE SET\n" +
                          "                              variants_json = excluded.variants_json,\n" +
                          "                              done_count = 0, total_count = excluded.total_count,\n" +
                          "                              state = 'RUNNING', stop_reason = NULL, updated_at = excluded.updated_at;";
        cmd.Parameters.AddWithValue("$s", seedWord);
        cmd.Parameters.AddWithValue("$v", JsonSerializer.Serialize(list));
        cmd.Parameters.AddWithValue("$t", list.Count);
        cmd.Parameters.AddWithValue("$at", AppDatabase.NowUtc());
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Writes doneCount as an absolute value rather than adding to it. If no row exists for the
    /// seed, the update matches nothing and nothing happens.
    /// </summary>
    public void Advance(string seedWord, int doneCount)
    {
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "UPDATE collect_jobs SET done_count = $d, updated_at = $at WHERE seed_word = $s;";
        cmd.Parameters.AddWithValue("$d", doneCount);
        cmd.Parameters.AddWithValue("$at", AppDatabase.NowUtc());
        cmd.Parameters.AddWithValue("$s", seedWord);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// The state string is stored as given. A null reason is bound as DBNull so that stop_reason
    /// becomes SQL NULL.
    /// </summary>
    public void Finish(string seedWord, string state, string? reason = null)
    {
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "UPDATE collect_jobs SET state = $st, stop_reason = $r, updated_at = $at WHERE seed_word = $s;";
        cmd.Parameters.AddWithValue("$st", state);
        cmd.Parameters.AddWithValue("$r", (object?)reason ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$at", AppDatabase.NowUtc());
        cmd.Parameters.AddWithValue("$s", seedWord);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns only RUNNING jobs with work left, oldest update first. A job whose done_count has
    /// reached total_count, or whose total is 0, is left out even if its state is still RUNNING.
    /// </summary>
    public List<CollectJob> Unfinished()
    {
        var list = new List<CollectJob>();
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT seed_word, variants_json, done_count, total_count, state, stop_reason, updated_at\n" +
                          "                            FROM collect_jobs\n" +
                          "                            WHERE state = 'RUNNING' AND done_count < total_count\n" +
                          "                            ORDER BY updated_at;";
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(Read(r));
        return list;
    }

    /// <summary>
    /// Returns null when no row matches the seed word.
    /// </summary>
    public CollectJob? Get(string seedWord)
    {
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT seed_word, variants_json, done_count, total_count, state, stop_reason, updated_at\n" +
                          "                            FROM collect_jobs WHERE seed_word = $s;";
        cmd.Parameters.AddWithValue("$s", seedWord);
        using var r = cmd.ExecuteReader();
        return r.Read() ? Read(r) : null;
    }

    public List<CollectJob> All()
    {
        var list = new List<CollectJob>();
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT seed_word, variants_json, done_count, total_count, state, stop_reason, updated_at\n" +
                          "                            FROM collect_jobs ORDER BY updated_at DESC;";
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(Read(r));
        return list;
    }

    /// <summary>
    /// The ordinals 0 to 6 must match the column order of the three SELECT statements above.
    /// Malformed variants JSON yields an empty list instead of throwing, and an unparseable
    /// timestamp falls back to the current UTC time.
    /// </summary>
    private static CollectJob Read(SqliteDataReader r)
    {
        List<string> variants;
        try
        {
            variants = System.Text.Json.JsonSerializer.Deserialize<List<string>>(r.GetString(1)) ?? new();
        }
        catch
        {
            variants = new();
        }
        return new CollectJob
        {
            SeedWord = r.GetString(0),
            Variants = variants,
            DoneCount = r.GetInt32(2),
            TotalCount = r.GetInt32(3),
            State = r.GetString(4),
            StopReason = r.IsDBNull(5) ? null : r.GetString(5),
            UpdatedAtUtc = DateTime.TryParse(r.GetString(6), null, System.Globalization.DateTimeStyles.RoundtripKind, out var d) ? d : DateTime.UtcNow,
        };
    }
}
