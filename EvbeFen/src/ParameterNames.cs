/*
 * Holds localized display names, each loaded once from resource text when the class initializes,
 * and maps numeric codes to them through a fixed dictionary. GetNameByCode is the only lookup, and
 * it throws on unknown codes rather than returning a fallback. The numeric suffix of each NameFor
 * field is the decimal form of a code that maps to it, so NameFor256 belongs to 0x0100. Several
 * codes share one name.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal static class ParameterNames
{
  public static readonly string NameFor256 = ResourceText.GetString(40546);
  public static readonly string NameFor257 = ResourceText.GetString(40016);
  public static readonly string NameFor768 = ResourceText.GetString(40003);
  public static readonly string NameFor12547 = ResourceText.GetString(40780);
  public static readonly string NameFor512 = ResourceText.GetString(40755);
  public static readonly string NameFor513 = ResourceText.GetString(40540);
  public static readonly string NameFor514 = ResourceText.GetString(40520);
  public static readonly string NameFor515 = ResourceText.GetString(39946);
  public static readonly string NameFor516 = ResourceText.GetString(39942);
  public static readonly string NameFor517 = ResourceText.GetString(40707);
  public static readonly string NameFor4609 = ResourceText.GetString(40176);
  public static readonly string NameFor4625 = ResourceText.GetString(39997);
  public static readonly string NameFor4643 = ResourceText.GetString(39973);
  public static readonly string NameFor4610 = ResourceText.GetString(40907);
  public static readonly string NameFor4611 = ResourceText.GetString(40892);
  public static readonly string NameFor8706 = ResourceText.GetString(40948);
  public static readonly string NameFor8707 = ResourceText.GetString(40934);
  public static readonly string NameFor8708 = ResourceText.GetString(40056);
  /// <summary>
  /// UnmappedName is not a value of any dictionary entry, so GetNameByCode never returns it.
  /// </summary>
  public static readonly string UnmappedName = ResourceText.GetString(40045);
  public static readonly string NameFor8723 = ResourceText.GetString(40403);
  public static readonly string NameFor12801 = ResourceText.GetString(40389);
  public static readonly string NameFor12803 = ResourceText.GetString(40115);
  public static readonly string NameFor16897 = ResourceText.GetString(40088);
  public static readonly string NameFor16913 = ResourceText.GetString(40152);
  public static readonly string NameFor16898 = ResourceText.GetString(40142);
  public static readonly string NameFor16899 = ResourceText.GetString(40751);
  public static readonly string NameFor16900 = ResourceText.GetString(40727);
  public static readonly string NameFor20995 = ResourceText.GetString(40362);
  public static readonly string NameFor25089 = ResourceText.GetString(40351);
  public static readonly string NameFor29186 = ResourceText.GetString(40816);
  public static readonly string NameFor37376 = ResourceText.GetString(40803);
  public static readonly string NameFor37377 = ResourceText.GetString(40321);
  public static readonly string NameFor37378 = ResourceText.GetString(40298);
  public static readonly string NameFor37408 = ResourceText.GetString(40494);
  public static readonly string NameFor37409 = ResourceText.GetString(40459);
  public static readonly string NameFor37410 = ResourceText.GetString(40868);
  public static readonly string NameFor29185 = ResourceText.GetString(40832);
  public static readonly string NameFor29440 = ResourceText.GetString(40426);
  public static readonly string NameFor21248 = ResourceText.GetString(40423);
  public static readonly string NameFor33280 = ResourceText.GetString(40516);
  public static readonly string NameFor33282 = ResourceText.GetString(40499);
  public static readonly string NameFor33283 = ResourceText.GetString(40077);
  /// <summary>
  /// This dictionary must stay declared after the name fields. Static field initializers run in
  /// textual order, so declaring it earlier would store null for every name. Some codes share a
  /// name: 0x1202 and 0x1212 both give NameFor4610, 0x2202 and 0x2212 both give NameFor8706, and
  /// 0x0201, 0x1221 and 0x1222 all give NameFor513.
  /// </summary>
  private static Dictionary<uint, string> _namesByCode = new Dictionary<uint, string> {
    { 0x0100, NameFor256 },
    { 0x0101, NameFor257 },
    { 0x0300, NameFor768 },
    { 0x3103, NameFor12547 },
    { 0x0200, NameFor512 },
    { 0x0201, NameFor513 },
    { 0x0202, NameFor514 },
    { 0x0203, NameFor515 },
    { 0x0204, NameFor516 },
    { 0x0205, NameFor517 },
    { 0x1201, NameFor4609 },
    { 0x1202, NameFor4610 },
    { 0x1203, NameFor4611 },
    { 0x1211, NameFor4625 },
    { 0x1212, NameFor4610 },
    { 0x1213, NameFor4611 },
    { 0x1221, NameFor513 },
    { 0x1222, NameFor513 },
    { 0x1223, NameFor4643 },
    { 0x2202, NameFor8706 },
    { 0x2203, NameFor8707 },
    { 0x2204, NameFor8708 },
    { 0x2212, NameFor8706 },
    { 0x2213, NameFor8723 },
    { 0x3201, NameFor12801 },
    { 0x3203, NameFor12803 },
    { 0x4201, NameFor16897 },
    { 0x4211, NameFor16913 },
    { 0x4202, NameFor16898 },
    { 0x4203, NameFor16899 },
    { 0x4204, NameFor16900 },
    { 0x5203, NameFor20995 },
    { 0x6201, NameFor25089 },
    { 0x7201, NameFor29185 },
    { 0x7202, NameFor29186 },
    { 0x7300, NameFor29440 },
    { 0x5300, NameFor21248 },
    { 0x8200, NameFor33280 },
    { 0x8202, NameFor33282 },
    { 0x8203, NameFor33283 },
    { 0x9200, NameFor37376 },
    { 0x9201, NameFor37377 },
    { 0x9202, NameFor37378 },
    { 0x9220, NameFor37408 },
    { 0x9221, NameFor37409 },
    { 0x9222, NameFor37410 },
  };

  /// <summary>
  /// Codes are matched exactly. For example, 0x5300 (21248) returns NameFor21248, the name
  /// ExtendedLogSession exposes, and 0x0101 returns NameFor257, the name LogSession uses. A code
  /// such as 0x0400 has no entry and throws.
  /// </summary>
  public static string GetNameByCode(uint code)
  {
    string name;
    // TryGetValue is used so that a missing code raises the localized message here instead of a
    // KeyNotFoundException from the indexer.
    if (!_namesByCode.TryGetValue(code, out name))
    {
      throw new Exception(ResourceText.GetString(40571));
    }

    return name;
  }
}
