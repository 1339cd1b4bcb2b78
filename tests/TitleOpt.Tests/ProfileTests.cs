/*
 * Tests for CategoryPresets lookup and for CategoryProfile's Describe and Validate. Guessing from
 * a seed word prefers the longest matching preset word and ignores surrounding spaces. Describe is
 * checked against the exact Chinese text the UI shows.
 */
using TitleOpt.Core.Domain;

namespace TitleOpt.Tests;

public class ProfileTests
{
    [Fact]
    public void Guessing_and_lookup_pick_the_right_preset()
    {
        Assert.Same(CategoryPresets.Thermos, CategoryPresets.GuessBySeedWord("跑步鞋保温杯套"));   // 保温杯套 is longer
        Assert.Same(CategoryPresets.Sneaker, CategoryPresets.GuessBySeedWord(" 跑步鞋男款 "));
        Assert.Same(CategoryPresets.DigitalLaptopBag, CategoryPresets.GuessBySeedWord("电脑"));
        // A blank seed gives null. GuessOrGeneric turns both null and an unmatched seed into
        // Generic.
        Assert.Null(CategoryPresets.GuessBySeedWord("  "));
        Assert.Same(CategoryPresets.Generic, CategoryPresets.GuessOrGeneric(""));
        Assert.Same(CategoryPresets.Generic, CategoryPresets.GuessOrGeneric("螺丝刀"));

        Assert.Same(CategoryPresets.FaceMask, CategoryPresets.ById("BEAUTY-MASK"));
        Assert.Same(CategoryPresets.Generic, CategoryPresets.ById("generic"));
        // Unlike GuessOrGeneric, ById gives null for an unknown or empty id instead of falling
        // back to Generic.
        Assert.Null(CategoryPresets.ById("通用/未识别品类"));
        Assert.Null(CategoryPresets.ById(""));
    }

    [Fact]
    public void Describe_and_Validate_report_the_profile()
    {
        var text = CategoryPresets.WomenDress.Describe();
        Assert.StartsWith("女装/连衣裙（非标品）｜字符预算 55 到 60 字符", text);
        Assert.Contains("维度权重：版型身材 2.0 > 季节 1.8", text);
        Assert.Contains("禁用维度（出现即当噪声剔除）：尺寸规格、型号兼容、配置参数", text);
        Assert.Contains("依据与放行条件：", text);

        // Every shipped preset, Generic included, must validate with no errors.
        Assert.All(CategoryPresets.All.Append(CategoryPresets.Generic), p => Assert.Empty(p.Validate()));
        var bad = new CategoryProfile
        {
            Id = "x", Name = "x", MinChars = 60, MaxChars = 60,
            RequiredDimensions = [AttributeDimension.Color], ForbiddenDimensions = [AttributeDimension.Color],
        };
        // Both errors are reported in this order: the budget check comes before the dimension
        // contradiction check.
        Assert.Equal(["MinChars(60) 必须小于 MaxChars(60)", "维度 颜色 同时被列为必备和禁用，自相矛盾"], bad.Validate());
    }
}
