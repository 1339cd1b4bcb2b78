/*
 * Records one root that repeats in a title, with its positions sorted ascending; a null root
 * becomes empty and null positions an empty list. WastedChars charges every copy after the first
 * at the root's CharWidth: 修身 appearing three times wastes 2 × 4 = 8.
 */
namespace TitleOpt.Core.Text;

/// <summary>标题里重复出现的一个词根及其位置。</summary>
public sealed class RootRepeat
{
    public RootRepeat(string root, IEnumerable<int> positions)
    {
        Root = root ?? "";
        Positions = (positions ?? []).OrderBy(p => p).ToList();
    }

    /// <summary>词根。</summary>
    public string Root { get; }

    /// <summary>每次出现的位置，按标题顺序。</summary>
    public List<int> Positions { get; }

    /// <summary>出现次数。</summary>
    public int Count => Positions.Count;

    /// <summary>多出来的副本白白占用的宽度。</summary>
    public int WastedChars => Math.Max(0, Count - 1) * CharWidth.Of(Root);

    public override string ToString() => $"「{Root}」×{Count}";
}
