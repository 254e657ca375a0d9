/*
 * Maps a slot number to a ProxyProfile Id, which may be null.
 */
namespace Multibox;

public sealed class SlotProxyBinding
{
    public int Slot { get; set; }
    public string? ProxyId { get; set; }
}
