using System.Threading.Channels;

namespace TitleOpt.Core.Data;

/// <summary>操作日志条目。</summary>
public sealed class OpLogEntry
{
    /// <summary>时间（UTC）。</summary>
    public DateTime CreatedAtUtc { get; init; }
    /// <summary>时间（本地）。</summary>
    public DateTime CreatedAtLocal => CreatedAtUtc.ToLocalTime();

    /// <summary>分类（如"采集"、"拼接"、"评估"）。</summary>
    public string Category { get; init; } = "";
    /// <summary>级别。</summary>
    public OpLevel Level { get; init; }
    /// <summary>对象（通常是当前选定种子词），NULL/空 = 全局事件。</summary>
    public string? Target { get; init; }
    /// <summary>正文。</summary>
    public string Message { get; init; } = "";
}
