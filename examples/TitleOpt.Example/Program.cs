// 从采集到排好序的标题：dotnet run --project examples/TitleOpt.Example -- <种子词> <下拉接口地址> [数据库路径]
using TitleOpt.Core.Data;
using TitleOpt.Core.Domain;
using TitleOpt.Core.Generation;
using TitleOpt.Core.Sourcing;
using TitleOpt.Core.Validation;
using TitleOpt.Web;

// The seed word and the suggestion endpoint are required, and the database path is optional.
// Missing arguments end the program with exit code 1.
if (args.Length < 2)
{
    Console.WriteLine("用法：TitleOpt.Example <种子词> <下拉接口地址> [数据库路径]");
    return 1;
}
// Without a path, the database sits under local application data, in the folder named by
// WebHost.AppFolderName.
var dbPath = args.Length > 2 ? args[2] : Path.Combine(
    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), WebHost.AppFolderName, "titleopt.db");
var db = new AppDatabase(dbPath);
// Runs before any store is built on the database.
db.EnsureCreated();
var words = new WordStore(db);
var collector = new WordCollector(new SugClient(args[1]), words, new CollectJobStore(db));
// This only lists unfinished jobs. Collecting the same seed again resumes such a job from its done
// count.
foreach (var job in collector.PendingJobs()) Console.WriteLine("未完成的采集任务：" + job);
collector.Progress += p => Console.WriteLine($"[{p.Done}/{p.Total}] {p.Message}");
CollectResult collected;
try
{
    collected = await collector.CollectAsync(args[0]);
}
catch (ArgumentException e)
{
    // A blank seed is refused with ArgumentException, which is reported here with exit code 1.
    Console.WriteLine(e.Message);
    return 1;
}
Console.WriteLine(collected);

var seed = collected.SeedWord;
var stats = words.Stats();
Console.WriteLine($"词库：核心词 {stats.Core}，修饰词 {stats.Mod}（去重 {stats.ModTitles}），种子词 {stats.SeedCount}");
var cores = words.CoreWords(seed);
Console.WriteLine("核心词：" + string.Join("、", cores));

var profile = CategoryPresets.GuessOrGeneric(seed);
Console.WriteLine(profile.Describe());
Console.WriteLine(CategoryProfileBuilder.SuggestProfile("suggested", seed, seed, words.ModifiersOfSeed(seed)).Describe());

// With no core words for the seed, nothing is built or ranked.
if (cores.Count > 0)
{
    var core = cores[0].Word;
    var siblings = SameProductAdvisor.SuggestFromStore(words, seed, core);
    Console.WriteLine($"「{core}」的相关词：" + string.Join("、", siblings));
    // The candidate pool comes from the first core word together with its related core words.
    var pool = SameProductAdvisor.MergeModifiers(words, core, siblings.Select(s => s.CoreWord));
    var context = new TitleContext { Profile = profile };
    // The same context goes to both building and ranking. The lines below treat each ranked
    // candidate's Report as already set.
    var ranked = new TitleValidator().ValidateAndRank(new TitleBuilder().Build(core, pool, context), context);
    foreach (var c in ranked) Console.Write(c + Environment.NewLine + c.Report!.Describe());
    // Feedback is printed only for the first candidate whose report did not pass.
    if (ranked.FirstOrDefault(c => !c.Report!.Passed) is { } failed)
        Console.WriteLine("重生反馈：" + failed.Report!.FeedbackForRegeneration());
}

Console.WriteLine(WebHost.RuntimeVersion() is { } version
    ? "WebView2 运行时：" + version
    : "没有安装 WebView2 运行时（只有 Windows 提供）");
return 0;
