using System;

namespace DorreVan.Common.Utility
{
    /// <summary>
    /// Content (texts) of a pillar
    /// </summary>
    public interface IPillarContent
    {
        String GetNodeValue(String nodeName);
        String EnumFormatter(String enumType, Object value);
        String StringFormatter(String key, Object value);
        String ContentFormatter(String key);
    }
}
