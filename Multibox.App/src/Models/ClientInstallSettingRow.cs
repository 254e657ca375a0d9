/*
 * Immutable row for one client install setting; all four text fields must be set when the row is
 * created.
 */
namespace Multibox.App.Models;

public sealed class ClientInstallSettingRow
{
    public required string Id { get; init; }

    public required string Title { get; init; }

    public required string Path { get; init; }

    public required string Status { get; init; }
}
