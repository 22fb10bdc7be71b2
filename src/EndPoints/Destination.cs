/*
 * Holds a destination's Id, Name and CurrentSource; only code in this assembly can set them.
 */
namespace MelreRex.EndPoints;

public class Destination
{
    public ushort Id { get; internal set; }
    public string Name { get; internal set; } = "";

    public ushort CurrentSource { get; internal set; }
}
