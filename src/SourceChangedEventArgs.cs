/*
 * Carries a source's number and new name to SourceChanged handlers.
 */
namespace MelreRex
{
    public class SourceChangedEventArgs : EventArgs
    {
        public ushort Id { get; internal set; }
        public string Name { get; internal set; } = "";
    }
}
