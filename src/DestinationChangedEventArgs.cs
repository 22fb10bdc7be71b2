/*
 * Carries a destination's number, name and routed source to DestinationChanged handlers.
 */
namespace MelreRex
{
    public class DestinationChangedEventArgs : EventArgs
    {
        public ushort Id { get; internal set; }
        public ushort CurrentSource { get; internal set; }
        public string Name { get; internal set; } = "";
    }
}
