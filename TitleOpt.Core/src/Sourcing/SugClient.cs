/*
 * Queries the suggestion endpoint for one keyword and hands the raw body to SugParser, stamping
 * the result with the current UTC time. The static ExpandSeed builds the ordered list of variant
 * keywords, which are then queried one at a time.
 */
namespace TitleOpt.Core.Sourcing;

/// <summary>
/// 下拉联想接口客户端：按词请求一次，响应交给 <see cref="SugParser"/> 解析。
/// </summary>
public sealed class SugClient : IKeywordSource
{
    /// <summary>平台的下拉联想接口。</summary>
    public const string DefaultEndpoint = "https://suggest.taobao.com/sug";

    /// <summary>未指定后缀时用的买家常用后缀。</summary>
    private static readonly string[] DefaultSuffixes = { "男", "女", "新款", "夏季", "冬季", "大码", "套装", "儿童" };

    private readonly string _endpoint;
    private readonly HttpClient _http;

    /// <param name="endpoint">接口地址；为空时用 <see cref="DefaultEndpoint"/>。</param>
    /// <param name="http">可注入的 HttpClient；为空时自建。</param>
    public SugClient(string? endpoint = null, HttpClient? http = null)
    {
        // A blank endpoint falls back to DefaultEndpoint; any other value is trimmed.
        _endpoint = string.IsNullOrWhiteSpace(endpoint) ? DefaultEndpoint : endpoint.Trim();
        _http = http ?? new HttpClient();
    }

    /// <summary>
    /// 查询一个词。非成功状态码抛异常（采集器记为该变体异常后继续）；取消抛 OperationCanceledException。
    /// </summary>
    public async Task<SugResult> QueryAsync(string keyword, CancellationToken ct = default)
    {
        // Without code=utf-8 the answer comes back empty; extras=1 asks for the magic groups.
        var url = $"{_endpoint}?code=utf-8&q={Uri.EscapeDataString(keyword ?? "")}&extras=1";
        using var resp = await _http.GetAsync(url, ct).ConfigureAwait(false);
        // A non-2xx status throws HttpRequestException here, before the body is read; a wrong
        // path, for example, surfaces as a 404.
        resp.EnsureSuccessStatusCode();
        var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        // A null keyword becomes an empty string, both in the query string and as the keyword
        // given to the parser.
        return SugParser.Parse(body, keyword ?? "", DateTime.UtcNow);
    }

    /// <summary>
    /// 种子词变体展开：种子词本身在前，然后是种子词 + 每个后缀（null 用默认后缀），
    /// 再按需加 a~z 与 0~9；空白跳过、重复去掉、次序保留。
    /// </summary>
    public static IEnumerable<string> ExpandSeed(string seed, bool useLetters, bool useDigits, IEnumerable<string>? suffixes)
    {
        var s = (seed ?? "").Trim();
        var list = new List<string> { s };
        foreach (var suffix in suffixes ?? DefaultSuffixes)
            if (!string.IsNullOrWhiteSpace(suffix)) list.Add(s + suffix.Trim());
        if (useLetters) for (var c = 'a'; c <= 'z'; c++) list.Add(s + c);
        if (useDigits) for (var c = '0'; c <= '9'; c++) list.Add(s + c);
        // Distinct keeps each value at its first position. With the default suffixes, letters and
        // digits the list has 1 + 8 + 26 + 10 = 45 entries. A blank seed's own entry is filtered
        // out here.
        return list.Where(v => !string.IsNullOrWhiteSpace(v)).Distinct(StringComparer.Ordinal).ToList();
    }
}
