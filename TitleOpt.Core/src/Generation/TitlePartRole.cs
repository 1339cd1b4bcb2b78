namespace TitleOpt.Core.Generation;

/// <summary>标题成分的角色。</summary>
public enum TitlePartRole
{
    /// <summary>核心词。</summary>
    Core,
    /// <summary>固定词。</summary>
    Pinned,
    /// <summary>修饰词。</summary>
    Modifier,
}
