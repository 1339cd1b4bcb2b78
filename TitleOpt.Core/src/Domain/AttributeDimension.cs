namespace TitleOpt.Core.Domain;

/// <summary>
/// 修饰词的属性维度。<see cref="Unknown"/> 为 0，与 modifier_words.dimension 的默认值一致。
/// </summary>
public enum AttributeDimension
{
    /// <summary>未识别。</summary>
    Unknown = 0,
    /// <summary>长度。</summary>
    Length,
    /// <summary>袖长。</summary>
    Sleeve,
    /// <summary>季节。</summary>
    Season,
    /// <summary>版型身材。</summary>
    Fit,
    /// <summary>材质。</summary>
    Material,
    /// <summary>风格。</summary>
    Style,
    /// <summary>人群。</summary>
    Audience,
    /// <summary>场景。</summary>
    Occasion,
    /// <summary>颜色。</summary>
    Color,
    /// <summary>尺寸规格。</summary>
    SizeSpec,
    /// <summary>品牌。</summary>
    Brand,
    /// <summary>型号兼容。</summary>
    Compatibility,
    /// <summary>配置参数。</summary>
    Spec,
    /// <summary>功能功效。</summary>
    Function,
    /// <summary>形态款式。</summary>
    Form,
    /// <summary>数量包装。</summary>
    Packaging,
    /// <summary>价位促销。</summary>
    PriceTier,
}
