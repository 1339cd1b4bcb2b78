using Microsoft.Data.Sqlite;
using System.IO;
using TitleOpt.Core.Domain;
using System.Data.Common;

namespace TitleOpt.Core.Data;

/// <summary>
/// SQLite 数据库底层：核心词 + 修饰词 + 采集任务 + 标题历史 + 品类档案 + 操作日志 + 设置。
/// </summary>
public sealed class AppDatabase
{
    public string Path { get; }
    public string ConnectionString { get; }

    public AppDatabase(string dbPath)
    {
        Path = dbPath;
        // GetDirectoryName yields an empty string for a bare file name such as app.db, so nothing
        // is created and SQLite opens the file relative to the current directory; CreateDirectory
        // does nothing if the folder already exists.
        var dir = System.IO.Path.GetDirectoryName(dbPath);
        if (!String.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
        // Mode=ReadWriteCreate, Cache=Shared：允许多连接读，写仍用 WAL
        ConnectionString = new SqliteConnectionStringBuilder
        {
            DataSource = dbPath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Shared,
        }.ToString();
    }

    /// <summary>打开一个已正确设置 PRAGMA 的连接。调用方负责 Dispose。</summary>
    public SqliteConnection OpenConnection()
    {
        // Each call opens a new connection. foreign_keys and busy_timeout are per-connection
        // settings in SQLite, so they are set on every open; without them constraints go unchecked
        // and a locked database fails at once instead of waiting up to 5000 ms. journal_mode=WAL
        // persists in the file once set.
        var conn = new SqliteConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA foreign_keys=ON; PRAGMA busy_timeout=5000;";
        cmd.ExecuteNonQuery();
        return conn;
    }

    public void EnsureCreated()
    {
        // All statements share one connection. IF NOT EXISTS makes repeat calls harmless, but it
        // never alters an existing table, so later columns have to be added through EnsureColumn.
        using var conn = OpenConnection();
        Exec(conn, """
            CREATE TABLE IF NOT EXISTS core_words (
              id           INTEGER PRIMARY KEY AUTOINCREMENT,
              word         TEXT NOT NULL,
              seed_word    TEXT NOT NULL,
              rank         INTEGER NOT NULL,
              raw_weight   TEXT,                       -- 接口原值，实测恒为 100，绝不当热度展示
              collected_at TEXT NOT NULL,              -- 采集时刻(UTC)
              updated_at   TEXT NOT NULL,
              UNIQUE(seed_word, word)
            );
            """);
        // bound_core_word is NOT NULL with default '', so unbound rows still collide under the
        // UNIQUE triple; a NULL value would let duplicates through, because SQLite treats NULLs as
        // distinct in unique constraints.
        Exec(conn, """
            CREATE TABLE IF NOT EXISTS modifier_words (
              id               INTEGER PRIMARY KEY AUTOINCREMENT,
              title            TEXT NOT NULL,
              bound_core_word  TEXT NOT NULL DEFAULT '',
              seed_word        TEXT NOT NULL,
              is_hot           INTEGER NOT NULL DEFAULT 0,
              magic_index      INTEGER NOT NULL DEFAULT 0,
              unbound          INTEGER NOT NULL DEFAULT 0,
              group_ordinal    INTEGER NOT NULL DEFAULT 0,
              multi_group_hint INTEGER NOT NULL DEFAULT 0,
              occurrence_count INTEGER NOT NULL DEFAULT 1,
              dimension        INTEGER NOT NULL DEFAULT 0,   -- AttributeDimension 枚举值
              collected_at     TEXT NOT NULL,
              updated_at       TEXT NOT NULL,
              UNIQUE(seed_word, bound_core_word, title)
            );
            """);
        // seed_word is UNIQUE, so each seed word has at most one job row, and done_count against
        // total_count records how many variants are finished.
        Exec(conn, """
            CREATE TABLE IF NOT EXISTS collect_jobs (
              id            INTEGER PRIMARY KEY AUTOINCREMENT,
              seed_word     TEXT NOT NULL UNIQUE,
              variants_json TEXT NOT NULL,             -- 本次任务要查的全部变体词（ExpandSeed 的产出）
              done_count    INTEGER NOT NULL DEFAULT 0,-- 已完成几个变体（水位线）
              total_count   INTEGER NOT NULL DEFAULT 0,
              state         TEXT NOT NULL DEFAULT 'PENDING',  -- PENDING/RUNNING/DONE/STOPPED/FAILED
              stop_reason   TEXT,                      -- 熔断/风控原因，必须留痕（绝不静默）
              created_at    TEXT NOT NULL,
              updated_at    TEXT NOT NULL
            );
            """);
        Exec(conn, """
            CREATE TABLE IF NOT EXISTS title_history (
              id           INTEGER PRIMARY KEY AUTOINCREMENT,
              title        TEXT NOT NULL,
              core_word    TEXT NOT NULL,
              strategy     TEXT,
              profile_id   TEXT,
              width        INTEGER NOT NULL DEFAULT 0,
              parts_json   TEXT,                       -- 构成成分（可追溯：不可追溯即不合格）
              passed       INTEGER NOT NULL DEFAULT 0,
              soft_score   REAL NOT NULL DEFAULT 0,
              note         TEXT,
              created_at   TEXT NOT NULL
            );
            """);
        Exec(conn, """
            CREATE TABLE IF NOT EXISTS category_profiles (
              id           TEXT PRIMARY KEY,
              name         TEXT NOT NULL,
              json         TEXT NOT NULL,              -- 整个档案序列化
              based_on     TEXT,                       -- 从哪个预置档案派生
              created_at   TEXT NOT NULL,
              updated_at   TEXT NOT NULL
            );
            """);
        Exec(conn, """
            CREATE TABLE IF NOT EXISTS op_logs (
              id         INTEGER PRIMARY KEY AUTOINCREMENT,
              category   TEXT NOT NULL,
              level      INTEGER NOT NULL DEFAULT 0,
              target     TEXT,
              message    TEXT NOT NULL,
              created_at TEXT NOT NULL
            );
            """);
        Exec(conn, """
            CREATE TABLE IF NOT EXISTS settings (
              key   TEXT PRIMARY KEY,
              value TEXT
            );
            """);
        Exec(conn, "CREATE INDEX IF NOT EXISTS ix_core_seed      ON core_words(seed_word, rank);");
        Exec(conn, "CREATE INDEX IF NOT EXISTS ix_core_word      ON core_words(word);");
        Exec(conn, "CREATE INDEX IF NOT EXISTS ix_mod_bound      ON modifier_words(bound_core_word);");
        Exec(conn, "CREATE INDEX IF NOT EXISTS ix_mod_seed       ON modifier_words(seed_word);");
        Exec(conn, "CREATE INDEX IF NOT EXISTS ix_mod_title      ON modifier_words(title);");
        Exec(conn, "CREATE INDEX IF NOT EXISTS ix_jobs_state     ON collect_jobs(state, updated_at);");
        Exec(conn, "CREATE INDEX IF NOT EXISTS ix_hist_created   ON title_history(created_at);");
        Exec(conn, "CREATE INDEX IF NOT EXISTS ix_oplogs_created ON op_logs(created_at);");
    }

    /// <summary>
    /// Takes no parameters, so it suits only fixed SQL text like the DDL above.
    /// </summary>
    private static void Exec(SqliteConnection conn, string sql)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// 给已存在的表补列（CREATE TABLE IF NOT EXISTS 不补新列）。
    /// 先用 PRAGMA table_info 检查列是否已存在，已存在则直接返回（幂等）。
    /// </summary>
    public static void EnsureColumn(SqliteConnection conn, string table, string column, string typeDecl)
    {
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = "PRAGMA table_info(" + QuoteIdent(table) + ");";
            using var rd = cmd.ExecuteReader();
            while (rd.Read())
            {
                if (string.Equals(rd.GetString(1), column, StringComparison.OrdinalIgnoreCase)) return;
            }
        }
        // typeDecl goes into the SQL verbatim and must be a valid column declaration; SQLite
        // rejects ADD COLUMN with NOT NULL unless a non-null default is given. Example:
        // ("core_words", "note", "TEXT") runs ALTER TABLE "core_words" ADD COLUMN "note" TEXT;
        using var alter = conn.CreateCommand();
        alter.CommandText = $"ALTER TABLE {QuoteIdent(table)} ADD COLUMN {QuoteIdent(column)} {typeDecl};";
        alter.ExecuteNonQuery();
    }

    /// <summary>把标识符包成 SQLite 的双引号标识符。</summary>
    private static string QuoteIdent(string name) => "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";

    /// <summary>
    /// The round-trip "o" format of a UTC time ends in Z and has a fixed width, so comparing these
    /// strings as text orders them by time, which keeps the text indexes on created_at usable for
    /// time order.
    /// </summary>
    public static string NowUtc() => DateTime.UtcNow.ToString("o");
}
