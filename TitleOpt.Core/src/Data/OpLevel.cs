namespace TitleOpt.Core.Data;

/// <summary>操作日志级别，存于 op_logs.level。</summary>
public enum OpLevel
{
    /// <summary>信息。</summary>
    Info = 0,
    /// <summary>警告。</summary>
    Warning,
    /// <summary>错误。</summary>
    Error,
}
