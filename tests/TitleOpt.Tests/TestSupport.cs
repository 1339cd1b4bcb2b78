/*
 * Shared test fixtures: throwaway databases, an in-process suggestion server, and modifier pools.
 * TestDb puts each database in its own GUID-named file, so tests never share rows. Pools.Of turns
 * a compact word list into ModifierWords, with a trailing * marking a hot word. Pools.Dress is the
 * expected dimension for each dress word, which the tests compare against the builder's own
 * classification.
 */
using Microsoft.AspNetCore.Builder;
using TitleOpt.Core.Data;
using TitleOpt.Core.Domain;
using TitleOpt.Stubs.SugServer;

namespace TitleOpt.Tests;

/// <summary>A fresh database file under the temp folder, created as the program does.</summary>
static class TestDb
{
    public static AppDatabase Create()
    {
        // The "N" format gives 32 hex digits with no dashes, one new file per call.
        var db = new AppDatabase(Path.Combine(Path.GetTempPath(), "titleopt-tests", Guid.NewGuid().ToString("N") + ".db"));
        db.EnsureCreated();
        return db;
    }
}

/// <summary>The suggestion stand-in, started in this process on a free loopback port.</summary>
sealed class SugStub : IAsyncDisposable
{
    private readonly WebApplication _app;
    public string Endpoint { get; }

    private SugStub(WebApplication app)
    {
        _app = app;
        // Read after the app has started: with port 0 the OS picks the port, and Urls then holds
        // the bound address.
        Endpoint = app.Urls.First().TrimEnd('/') + "/sug";
    }

    public static async Task<SugStub> StartAsync(params string[] args)
    {
        // Port 0 lets the OS choose a free port, so parallel tests never collide. Any extra args
        // follow and can override the defaults.
        var app = SugApp.Build(["--urls", "http://127.0.0.1:0", .. args]);
        await app.StartAsync();
        return new SugStub(app);
    }

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}

/// <summary>Modifier pools as the store hands them over: titles only, dimension still Unknown.</summary>
static class Pools
{
    /// <summary>Words ending in * are hot.</summary>
    public static List<ModifierWord> Of(params string[] words) => words.Select(w => new ModifierWord
    {
        Title = w.TrimEnd('*'), IsHot = w.EndsWith('*'), OccurrenceCount = w.EndsWith('*') ? 3 : 1,
    }).ToList();

    public static readonly Dictionary<string, AttributeDimension> Dress = new()
    {
        ["夏季"] = AttributeDimension.Season, ["秋冬"] = AttributeDimension.Season,
        ["宽松"] = AttributeDimension.Fit, ["修身"] = AttributeDimension.Fit, ["收腰"] = AttributeDimension.Fit,
        ["法式"] = AttributeDimension.Style, ["复古"] = AttributeDimension.Style, ["韩版"] = AttributeDimension.Style,
        ["中长款"] = AttributeDimension.Length, ["长款"] = AttributeDimension.Length,
        ["短袖"] = AttributeDimension.Sleeve, ["长袖"] = AttributeDimension.Sleeve, ["无袖"] = AttributeDimension.Sleeve,
        ["雪纺"] = AttributeDimension.Material, ["纯棉"] = AttributeDimension.Material,
        ["学生"] = AttributeDimension.Audience, ["妈妈"] = AttributeDimension.Audience,
        ["通勤"] = AttributeDimension.Occasion, ["约会"] = AttributeDimension.Occasion,
        ["碎花"] = AttributeDimension.Color, ["两件套"] = AttributeDimension.Packaging,
        ["15.6寸"] = AttributeDimension.SizeSpec,
    };

    public static List<ModifierWord> DressPool() =>
        Of("夏季*", "秋冬", "宽松", "修身*", "收腰", "法式*", "复古", "韩版", "中长款*", "长款", "短袖*", "长袖",
           "无袖", "雪纺*", "纯棉", "学生", "妈妈", "通勤", "约会", "碎花*", "两件套");
}
