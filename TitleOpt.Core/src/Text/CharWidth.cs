namespace TitleOpt.Core.Text;

/// <summary>
/// 标题宽度：一个汉字（或全角字符）占 2 字符，其它字符占 1 字符——淘宝 60 字符上限按此计。
/// </summary>
public static class CharWidth
{
    /// <summary>文本的标题宽度；null 或空串为 0。</summary>
    public static int Of(string? text)
    {
        if (string.IsNullOrEmpty(text)) return 0;
        var w = 0;
        foreach (var c in text) w += IsWide(c) ? 2 : 1;
        return w;
    }

    private static bool IsWide(char c)
        => (c >= '\u2E80' && c <= '\u9FFF')     // CJK 部首、标点、假名、注音与统一汉字
        || (c >= '\uAC00' && c <= '\uD7A3')     // 韩文音节
        || (c >= '\uF900' && c <= '\uFAFF')     // 兼容汉字
        || (c >= '\uFE30' && c <= '\uFE4F')     // 兼容形式
        || (c >= '\uFF00' && c <= '\uFF60')     // 全角 ASCII
        || (c >= '\uFFE0' && c <= '\uFFE6');    // 全角符号
}
