namespace TitleOpt.Core.Text;

/// <summary>违禁词类别。</summary>
public enum BannedCategory
{
    /// <summary>极限词。</summary>
    Superlative,
    /// <summary>虚假权威。</summary>
    FakeAuthority,
    /// <summary>绝对功效承诺。</summary>
    AbsoluteEffect,
    /// <summary>医疗用语。</summary>
    MedicalClaim,
    /// <summary>迷信用语。</summary>
    Superstition,
    /// <summary>诱导行为。</summary>
    InducedAction,
    /// <summary>平台或本品类规则禁用词。</summary>
    Other,
}
