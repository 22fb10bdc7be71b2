/*
 * Holds a source's Id and Name; only code in this assembly can set them.
 */
namespace MelreRex.EndPoints;

public class Source
{
    public ushort Id { get; internal set; }
    public string Name { get; internal set; } = "";
}
