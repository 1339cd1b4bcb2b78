// 平台下拉联想服务的本机替身（stand-in）：不是平台本身，只按 phrases.txt 计算出 SugParser 读得懂的回答。
namespace TitleOpt.Stubs.SugServer;

/// <summary>
/// GET /sug?q=...：result 为以 q 开头的搜索词（热度降序、最多 10 条，[词, 热度]）；
/// magic 为每条带分组的搜索词的修饰词分组（index 从 1 起，hot 词 type 为 "hot"）。
/// --block-after N：应答 N 次之后只回带 x5secdata 标记的拦截页，模拟平台风控。
/// </summary>
public static class SugApp
{
    public const int MaxResults = 10;

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var phrases = Phrase.Load(Path.Combine(AppContext.BaseDirectory, "phrases.txt"));
        var blockAfter = app.Configuration.GetValue<int?>("block-after");
        var answered = 0;

        app.MapGet("/sug", (string? q) =>
        {
            if (blockAfter is int limit && Interlocked.Increment(ref answered) > limit)
                return Results.Content(
                    "<html><body>访问被拒绝，请完成验证<script>var x5secdata='" + Guid.NewGuid().ToString("N") + "';</script></body></html>",
                    "text/html; charset=utf-8");

            var query = (q ?? "").Trim();
            var hits = query.Length == 0
                ? new List<Phrase>()
                : phrases.Where(p => p.Text.StartsWith(query, StringComparison.OrdinalIgnoreCase))
                         .OrderByDescending(p => p.Popularity)
                         .Take(MaxResults)
                         .ToList();
            return Results.Json(new
            {
                result = hits.Select(p => new[] { p.Text, p.Popularity.ToString() }),
                magic = hits.Select((p, i) => (p, index: i + 1))
                            .Where(x => x.p.Groups.Count > 0)
                            .Select(x => new
                            {
                                x.index,
                                data = x.p.Groups.Select(g => g.Select(w => w.Hot
                                    ? new Dictionary<string, string> { ["title"] = w.Title, ["type"] = "hot" }
                                    : new Dictionary<string, string> { ["title"] = w.Title })),
                            }),
            });
        });
        return app;
    }
}

/// <summary>数据文件里的一条搜索词：词、热度与修饰词分组。</summary>
public sealed record Phrase(string Text, long Popularity, List<List<(string Title, bool Hot)>> Groups)
{
    /// <summary>
    /// 每行：搜索词 TAB 热度 TAB 分组；分组之间用 | 分隔，组内词用 , 分隔，词尾 * 表示 hot；# 开头为注释。
    /// </summary>
    public static List<Phrase> Load(string path)
    {
        var list = new List<Phrase>();
        foreach (var line in File.ReadLines(path))
        {
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith('#')) continue;
            var cols = line.Split('\t');
            var groups = (cols.Length > 2 ? cols[2] : "")
                .Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(g => g.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                              .Select(w => (w.TrimEnd('*'), w.EndsWith('*')))
                              .ToList())
                .ToList();
            list.Add(new Phrase(cols[0].Trim(), cols.Length > 1 ? long.Parse(cols[1]) : 0, groups));
        }
        return list;
    }
}
