namespace TitleOpt.Core.Sourcing;

/// <summary>关键词来源：查询一个词，返回解析后的下拉结果。</summary>
public interface IKeywordSource
{
    /// <summary>查询一个词的下拉联想。</summary>
    Task<SugResult> QueryAsync(string keyword, CancellationToken ct = default);
}
