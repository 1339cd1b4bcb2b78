/*
 * Hard constraint that runs a banned-word detector over the title. It fails with one entry per
 * hit, and each entry shows the matched text, its category label and any suggested replacement.
 */
using System.Linq;
using TitleOpt.Core.Generation;
using TitleOpt.Core.Text;

namespace TitleOpt.Core.Validation;

/// <summary>
/// 【硬约束：违禁词】
///
/// 极限词按《广告法》处罚，起点 20 万元。
///
/// 这里扫的是两类词：
/// ① 法定的极限词/虚假权威词/医疗用语
/// ② 本类目额外禁用词（CategoryProfile.ExtraBannedWords，例如护肤排斥医疗词）
/// </summary>
public sealed class BannedWordConstraint : ITitleConstraint
{
    // 可外部注入已装好词库的检测器（生产装配时避免重复构建）；
    // 未注入则按“法定词表 + 本品类额外禁用词”现场构建。
    private readonly BannedWordDetector _injected;

    /// <summary>
    /// A null detector is stored as is, and Check then builds its own detector on each call.
    /// </summary>
    public BannedWordConstraint(BannedWordDetector detector = null) => _injected = detector;

    /// <summary>约束名</summary>
    public string Name => "违禁词";
    public bool IsHard => true;

    public ConstraintVerdict Check(TitleCandidate c, TitleContext ctx)
    {
        var detector = _injected
            ?? new BannedWordDetector(ctx.Profile.ExtraBannedWords, null);
        var hits = detector.Detect(c.Title);
        if (hits.Count == 0) return ConstraintVerdict.Ok(Name);

        // Each hit renders like 「X」(极限词→建议改「Y」), with the suggestion part left out when the hit
        // has none. Hits are joined with 、 in the order the detector returned them.
        var shown = hits.Select(h =>
            "「" + h.MatchedText + "」(" + BannedCategoryInfo.Label(h.Category) +
            (h.Suggestion == null ? "" : $"→建议改「{h.Suggestion}」") + ")");

        return ConstraintVerdict.Fail(Name,
            $"命中 {hits.Count} 处：{string.Join("、", shown)}",
            "换成建议词或删除。极限词处罚起点是 20 万元，别赌",
            hard: true);
    }
}
