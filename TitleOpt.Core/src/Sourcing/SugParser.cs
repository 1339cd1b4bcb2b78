/*
 * Turns one suggestion-API response body into a SugResult, returning early with a single status
 * flag and a Note when the body is blank, contains a risk marker, or is not a JSON object. The raw
 * text is checked for risk markers before any JSON parsing. After that, the "result" array becomes
 * ranked core words, and the "magic" array becomes modifier words bound by a 1-based index to
 * those core words. Once the JsonDocument is released, each modifier gets a count of the distinct
 * core words its title appears under, and the result is marked Empty when no core words were read.
 */
using System.Text.Json;
using TitleOpt.Core.Domain;

namespace TitleOpt.Core.Sourcing;

/// <summary>解析下拉联想接口的响应：下拉词、修饰词与风控标记。</summary>
public static class SugParser
{
    /// <summary>
    /// Each marker is matched case-insensitively as a substring of the whole raw body, and the
    /// first match in array order becomes RiskMarker.
    /// </summary>
    private static readonly string[] RiskMarkers =
        ["x5secdata", "_____tmd_____", "punish", "rgv587", "wait_h5", "captcha"];

    /// <summary>
    /// Problems with the input are reported through RiskDetected, ParseFailed, Empty and Note
    /// rather than thrown, and seedWord and collectedAt are copied onto every core word.
    /// </summary>
    public static SugResult Parse(string body, string seedWord, DateTime collectedAt)
    {
        var result = new SugResult { SeedWord = seedWord, CollectedAt = collectedAt };

        if (string.IsNullOrWhiteSpace(body))
        {
            result.Empty = true;
            result.Note = "响应体为空";
            return result;
        }

        // 空结果与拦截页都可能不是 JSON，先用原始文本判一遍风控标记。
        foreach (var marker in RiskMarkers)
        {
            // A match anywhere in the body ends parsing, whether the body is JSON or not, and it
            // leaves CoreWords and Modifiers empty.
            if (body.Contains(marker, StringComparison.OrdinalIgnoreCase))
            {
                result.RiskDetected = true;
                result.RiskMarker = marker;
                result.Note = $"命中风控标记 {marker}，本次结果不可用";
                return result;
            }
        }

        JsonDocument doc;
        try
        {
            doc = JsonDocument.Parse(body);
        }
        catch (JsonException ex)
        {
            // Only JsonException is caught here, so a body that is not JSON comes back with
            // ParseFailed set and the parser's message added to Note.
            result.ParseFailed = true;
            result.Note = "响应不是合法 JSON（可能接口改版或新型拦截页）：" + ex.Message;
            return result;
        }

        // Every value read from the document is extracted as a new string before disposal, so the
        // returned result does not depend on the document's buffers.
        using (doc)
        {
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                result.ParseFailed = true;
                result.Note = $"顶层不是对象而是 {root.ValueKind}";
                return result;
            }

            // result：["词","权重", ...]，第一列为词、第二列为权重。
            if (root.TryGetProperty("result", out var arr) && arr.ValueKind == JsonValueKind.Array)
            {
                // The rank counts only rows that were accepted, so skipped rows leave no gaps. For
                // example, rows [["a","9"], 5, ["b"]] give "a" rank 0 with RawWeight "9", and "b"
                // rank 1 with RawWeight "".
                var rank = 0;
                foreach (var item in arr.EnumerateArray())
                {
                    if (item.ValueKind != JsonValueKind.Array) continue;
                    var cells = new List<string>();
                    foreach (var c in item.EnumerateArray())
                        cells.Add(c.ValueKind == JsonValueKind.String ? (c.GetString() ?? "") : c.ToString());
                    if (cells.Count == 0) continue;

                    var word = cells[0];
                    // 兼容性设计：多出来的列与未知类型一律忽略，不影响核心结构。
                    if (string.IsNullOrWhiteSpace(word)) continue;
                    result.CoreWords.Add(new CoreWord
                    {
                        Word = word.Trim(),
                        SeedWord = seedWord,
                        Rank = rank,
                        RawWeight = cells.Count > 1 ? cells[1] : "",
                        CollectedAt = collectedAt,
                    });
                    // The rank is incremented only after a word is added, so Rank always equals
                    // the word's position in CoreWords, which is what makes magic index n map to
                    // CoreWords[n-1].
                    rank++;
                }
            }

            // magic：每个下拉词的修饰词分组，按 index（从 1 开始）绑定到 result 中的下拉词；
            // index 越界时修饰词仍保留，但标记为未绑定。
            if (root.TryGetProperty("magic", out var magic) && magic.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in magic.EnumerateArray())
                {
                    if (item.ValueKind != JsonValueKind.Object) continue;
                    var magicIndex = ReadIndex(item);
                    // This check relies on CoreWords already being filled above. With 3 core
                    // words, index 3 binds to CoreWords[2]; index 0, index 4, or a missing index
                    // (-1) gives Unbound with BoundCoreWord "".
                    var indexValid = magicIndex >= 1 && magicIndex <= result.CoreWords.Count;
                    var boundWord = indexValid ? result.CoreWords[magicIndex - 1].Word : "";

                    if (!item.TryGetProperty("data", out var data) || data.ValueKind != JsonValueKind.Array) continue;
                    var groupCount = 0;
                    // A first pass counts only the array-typed groups, so each modifier can carry
                    // MultiGroupHint before the groups themselves are read.
                    foreach (var g in data.EnumerateArray()) if (g.ValueKind == JsonValueKind.Array) groupCount++;
                    var multiGroup = groupCount > 1;

                    var groupOrdinal = 0;
                    foreach (var group in data.EnumerateArray())
                    {
                        if (group.ValueKind != JsonValueKind.Array) continue;
                        foreach (var w in group.EnumerateArray())
                        {
                            if (w.ValueKind != JsonValueKind.Object) continue;
                            var title = w.TryGetProperty("title", out var t) && t.ValueKind == JsonValueKind.String
                                ? (t.GetString() ?? "") : "";
                            if (string.IsNullOrWhiteSpace(title)) continue;

                            // A modifier is hot only when "type" is the string "hot" in any letter
                            // case; a missing or non-string type means not hot.
                            var isHot = w.TryGetProperty("type", out var tp) && tp.ValueKind == JsonValueKind.String
                                && string.Equals(tp.GetString(), "hot", StringComparison.OrdinalIgnoreCase);

                            result.Modifiers.Add(new ModifierWord
                            {
                                Title = title.Trim(),
                                IsHot = isHot,
                                BoundCoreWord = boundWord,
                                MagicIndex = magicIndex,
                                Unbound = !indexValid,
                                GroupOrdinal = groupOrdinal,
                                MultiGroupHint = multiGroup,
                            });
                        }
                        // The ordinal advances once per array group, even when that group yields
                        // no modifiers, so it matches the group's position among the array
                        // entries.
                        groupOrdinal++;
                    }
                }
            }

            if (root.TryGetProperty("tmall", out var tmall) && tmall.ValueKind == JsonValueKind.String)
                result.TmallEcho = tmall.GetString() ?? "";
        }

        // 出现次数：同一修饰词在几个核心词下出现。
        var occurrence = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        // This counts the distinct BoundCoreWord values per title, and all unbound entries share
        // "" as one value. A title under core words A and B plus one unbound entry gets 3. Titles
        // are compared ordinally after trimming, so case variants are counted separately.
        foreach (var m in result.Modifiers)
        {
            if (!occurrence.TryGetValue(m.Title, out var set))
                occurrence[m.Title] = set = new HashSet<string>(StringComparer.Ordinal);
            set.Add(m.BoundCoreWord);
        }
        foreach (var m in result.Modifiers)
            m.OccurrenceCount = occurrence[m.Title].Count;

        // Empty depends only on core words, so a page that has modifiers but no core words still
        // counts as empty.
        result.Empty = result.CoreWords.Count == 0;
        if (result.Empty && string.IsNullOrEmpty(result.Note))
            result.Note = "解析成功但 result 为空（可能 code=utf-8 参数缺失）";

        return result;
    }

    /// <summary>
    /// The index may be a JSON integer or a numeric string. A missing index, any other kind, a
    /// non-integer, or a value outside the int range yields -1, which always fails the 1-based
    /// bound check.
    /// </summary>
    private static int ReadIndex(JsonElement item)
    {
        if (!item.TryGetProperty("index", out var v)) return -1;
        return v.ValueKind switch
        {
            JsonValueKind.Number => v.TryGetInt32(out var n) ? n : -1,
            JsonValueKind.String => int.TryParse(v.GetString(), out var n) ? n : -1,
            _ => -1,
        };
    }
}
