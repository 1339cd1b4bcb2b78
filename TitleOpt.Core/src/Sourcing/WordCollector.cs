/*
 * Runs collection for one seed word. It expands the seed into query variants, or picks up the
 * remaining variants of a stored job that is still RUNNING, then queries each variant through
 * IKeywordSource and upserts core and modifier words into WordStore. CollectJobStore records done
 * counts after each variant so that an interrupted run can be resumed. A transport exception on
 * one variant is counted and skipped. A risk or unparseable page, or a cancellation, ends the run
 * with the job finished as STOPPED. Progress events are raised at the start, after most variants,
 * and at the end.
 */
using TitleOpt.Core.Data;
using TitleOpt.Core.Domain;
using TitleOpt.Core.Text;

namespace TitleOpt.Core.Sourcing;

/// <summary>
/// 采集编排：种子词变体展开、风控即停、可续采。
/// 进度通过 Progress 事件上报。
/// </summary>
public sealed class WordCollector
{
    private readonly IKeywordSource _source;
    private readonly WordStore _words;
    private readonly CollectJobStore _jobs;
    private readonly DimensionClassifier _classifier;

    public WordCollector(IKeywordSource source, WordStore words, CollectJobStore jobs,
        DimensionClassifier? classifier = null)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
        _words = words ?? throw new ArgumentNullException(nameof(words));
        _jobs = jobs ?? throw new ArgumentNullException(nameof(jobs));
        // If no classifier is given, a default DimensionClassifier is created, so _classifier is
        // never null.
        _classifier = classifier ?? new DimensionClassifier();
    }

    /// <summary>
    /// Handlers may run on a thread-pool thread, because the query awaits use
    /// ConfigureAwait(false).
    /// </summary>
    public event Action<CollectProgress>? Progress;

    public async Task<CollectResult> CollectAsync(string seedWord, CollectOptions? options = null,
        bool resume = true, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(seedWord))
            throw new ArgumentException("种子词不能为空", nameof(seedWord));
        // The seed is trimmed before the job lookup, so " x " and "x" share one job record.
        seedWord = seedWord.Trim();
        options ??= new CollectOptions();

        // 续采：只补本种子词上次没完成的变体，保证"断点可续"而不是"从头再来"。
        List<string> queue;
        List<string> all;
        var done = 0;
        var priorJob = resume ? _jobs.Get(seedWord) : null;
        // A job is resumed only when resume is true, its state is exactly "RUNNING", and DoneCount
        // is below TotalCount; otherwise a new variant list is built and a new job is started.
        if (priorJob is not null && priorJob.State == "RUNNING" && priorJob.DoneCount < priorJob.TotalCount)
        {
            // 续采复用当时的变体列表与顺序，总量也沿用起始值，避免进度条跳变。
            all = priorJob.Variants;
            queue = priorJob.Remaining();
            done = priorJob.DoneCount;
        }
        else
        {
            // Math.Max means a MaxVariants of 0 or below still yields one variant. The job is
            // recorded before any query so that a run interrupted midway has something to resume.
            all = SugClient.ExpandSeed(seedWord, options.UseLetters, options.UseDigits, options.Suffixes)
                .Take(Math.Max(1, options.MaxVariants)).ToList();
            queue = new List<string>(all);
            _jobs.Start(seedWord, all);
        }

        // TotalVariants counts the full variant list even when resuming, so Done/Total keeps the
        // original scale.
        var result = new CollectResult { SeedWord = seedWord, TotalVariants = all.Count };
        Report(new CollectProgress
        {
            SeedWord = seedWord, Done = done, Total = all.Count,
            Message = queue.Count == all.Count ? "开始采集" : $"续采（已完成 {done} 个变体）",
        });

        foreach (var variant in queue)
        {
            // Cancellation is checked before each variant, so variants already upserted stay in
            // the store.
            if (ct.IsCancellationRequested)
            {
                _jobs.Finish(seedWord, "STOPPED", "用户取消");
                result.Stopped = true;
                result.StopReason = "用户取消";
                Report(new CollectProgress { SeedWord = seedWord, Done = done, Total = all.Count, Message = "已取消" });
                return result;
            }

            SugResult page;
            try
            {
                page = await _source.QueryAsync(variant, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // A cancellation raised inside the query records STOPPED but, unlike the check
                // above, raises no Progress event.
                _jobs.Finish(seedWord, "STOPPED", "用户取消");
                result.Stopped = true;
                result.StopReason = "用户取消";
                return result;
            }
            catch (Exception ex)
            {
                // 单个变体的传输失败不污染整批；记为异常后跳过该变体。
                result.ErrorCount++;
                result.LastError = ex.Message;
                // A variant that failed still advances the done count, so the job counts it as
                // finished and it is not queried again on resume.
                done++;
                _jobs.Advance(seedWord, done);
                Report(new CollectProgress
                {
                    SeedWord = seedWord, Done = done, Total = all.Count, Variant = variant,
                    Message = $"「{variant}」异常：{ex.Message}", IsWarning = true,
                });
                continue;
            }

            // Either condition ends the whole run without advancing done, so the failing variant
            // is not counted as finished.
            if (page.RiskDetected || page.ParseFailed)
            {
                var reason = page.RiskDetected
                    ? $"触发平台风控（{page.RiskMarker}），已停止采集以保护你的网络"
                    : $"接口返回无法解析的内容（可能已改版）：{page.Note}";
                _jobs.Finish(seedWord, "STOPPED", reason);
                result.Stopped = true;
                result.StopReason = reason;
                // 不把拦截页/异常页落进词库 —— 这是数据真实性的底线。
                Report(new CollectProgress
                {
                    SeedWord = seedWord, Done = done, Total = all.Count, Variant = variant,
                    Message = reason, IsError = true,
                });
                return result;
            }

            if (page.CoreWords.Count > 0)
            {
                // 维度判断在入库前写进修饰词。
                _classifier.Annotate(page.Modifiers);
                // SeedWord is overwritten with this run's seed word, whatever the page recorded,
                // so stored core words link to the user's seed rather than to the variant.
                var linked = page.CoreWords.Select(c => new CoreWord
                {
                    Word = c.Word, SeedWord = seedWord, Rank = c.Rank, RawWeight = c.RawWeight, CollectedAt = c.CollectedAt,
                }).ToList();
                _words.UpsertCoreWords(linked);
                _words.UpsertModifiers(page.Modifiers, seedWord);
                // These are sums of rows passed to the store, so a word returned by two variants
                // is counted twice.
                result.CoreWordCount += page.CoreWords.Count;
                result.ModifierCount += page.Modifiers.Count;
            }
            else
            {
                // An empty page is not an error; it is counted here and still advances the job
                // below.
                result.EmptyCount++;
            }

            done++;
            _jobs.Advance(seedWord, done);
            Report(new CollectProgress
            {
                SeedWord = seedWord, Done = done, Total = all.Count, Variant = variant,
                Message = page.CoreWords.Count > 0
                    ? $"「{variant}」+{page.CoreWords.Count} 词 / +{page.Modifiers.Count} 修饰词"
                    : $"「{variant}」无结果",
            });
        }

        _jobs.Finish(seedWord, "DONE", null);
        result.Completed = true;
        // Library totals are read only after a completed run; a stopped run leaves them at 0.
        var stats = _words.Stats();
        result.LibraryCoreWords = stats.Core;
        result.LibraryModifiers = stats.Mod;
        Report(new CollectProgress
        {
            SeedWord = seedWord, Done = done, Total = all.Count,
            Message = $"完成：新增下拉词 {result.CoreWordCount}、修饰词 {result.ModifierCount}",
        });
        return result;
    }

    /// <summary>上次异常退出留下的未完成任务，供启动时提示续采。</summary>
    public List<CollectJob> PendingJobs() => _jobs.Unfinished();

    private void Report(CollectProgress p)
    {
        // Any exception from a handler is swallowed, so a faulty subscriber cannot abort or
        // corrupt a run.
        try { Progress?.Invoke(p); }
        catch { /* 进度回调异常不能中断采集 */ }
    }
}

/// <summary>
/// With the defaults, seeds are expanded with letters but not digits, and the default suffix set is
/// used, capped at 40 variants.
/// </summary>
public sealed class CollectOptions
{
    public bool UseDigits { get; init; } = false;
    /// <summary>null 表示用默认后缀集。</summary>
    public IEnumerable<string>? Suffixes { get; init; }
    public bool UseLetters { get; init; } = true;
    public int MaxVariants { get; init; } = 40;
}

public sealed class CollectResult
{
    public string SeedWord { get; init; } = "";
    public int TotalVariants { get; init; }
    public int CoreWordCount { get; set; }
    public int ModifierCount { get; set; }
    public int EmptyCount { get; set; }
    public int ErrorCount { get; set; }
    public string? LastError { get; set; }
    public bool Completed { get; set; }
    public bool Stopped { get; set; }
    public string? StopReason { get; set; }
    public int LibraryCoreWords { get; set; }
    public int LibraryModifiers { get; set; }

    public override string ToString()
        => Stopped
            ? $"{SeedWord}：已停止 — {StopReason}"
            : $"{SeedWord}：下拉词 {CoreWordCount}，修饰词 {ModifierCount}，空结果 {EmptyCount}，异常 {ErrorCount}";
}

/// <summary>
/// One progress snapshot: Done and Total count variants, and IsWarning or IsError marks a skipped
/// variant or a stopping condition.
/// </summary>
public sealed class CollectProgress
{
    public string SeedWord { get; init; } = "";
    public string? Variant { get; init; }
    public int Done { get; init; }
    public int Total { get; init; }
    public string Message { get; init; } = "";
    public bool IsWarning { get; init; }
    public bool IsError { get; init; }

    /// <summary>
    /// The ratio is clamped to at most 1 and is 0 when Total is 0; for example, Done 5 with Total
    /// 40 gives 0.125.
    /// </summary>
    public double Ratio => Total > 0 ? Math.Min(1.0, Done / (double)Total) : 0;
}
