/*
 * Describes one footer button: its text, an optional glyph, emphasis and a click handler that is
 * either async or plain. Only IsEnabled can change after creation.
 */
namespace Multibox.App.Helpers;

/// <summary>Status-bar action shown in the shell footer.</summary>
public sealed class ShellFooterAction
{
    public required string Label { get; init; }
    public string? Glyph { get; init; }
    public bool IsPrimary { get; init; }
    public bool IsEnabled { get; set; } = true;
    public Func<Task>? ClickAsync { get; init; }
    public Action? Click { get; init; }
}
