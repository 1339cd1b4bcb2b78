namespace TitleOpt.Core.Generation;

/// <summary>标题生成策略：每个策略优先不同的修饰词。</summary>
public enum BuildStrategy
{
    /// <summary>维度覆盖。</summary>
    DimensionCoverage,
    /// <summary>热词优先。</summary>
    HotFirst,
    /// <summary>性价比。</summary>
    CostEffective,
    /// <summary>长尾精准。</summary>
    LongTail,
}
