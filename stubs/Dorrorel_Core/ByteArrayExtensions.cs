// Stand-in for the maker's Dorrorel_Core byte formatting used in log lines.
using System.Text;

namespace Dorrorel_Core.Functions;

public static class ByteArrayExtensions
{
    /// <summary>
    /// Printable ASCII bytes as their characters, every other byte as hex, e.g. &lt;10&gt;&lt;02&gt;.
    /// </summary>
    public static string ByteArrayToMixAscii(this byte[] bytes)
    {
        var text = new StringBuilder();
        foreach (var b in bytes)
        {
            text.Append(b >= 0x20 && b < 0x7F ? ((char) b).ToString() : $"<{b:X2}>");
        }
        return text.ToString();
    }
}
