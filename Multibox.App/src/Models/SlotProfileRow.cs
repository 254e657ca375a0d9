/*
 * Plain data for one slot's profile row: a slot number and editable text fields, each defaulting
 * to empty.
 */
namespace Multibox.App.Models;

public sealed class SlotProfileRow
{
    public int Slot { get; set; }

    public string Label { get; set; } = "";

    public string AccountName { get; set; } = "";

    public string CharacterName { get; set; } = "";

    public string Notes { get; set; } = "";
}
