namespace Lorlara.PowerAssist.SnmpProcessor.Parsers;
#nullable enable

/// <summary>
/// Base class for all data value parsers
/// </summary>
public class ValueParserBase
{
}
