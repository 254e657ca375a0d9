/*
 * The status toast's own system backdrop: the Windows App SDK's desktop acrylic, as is.
 */
using Microsoft.UI.Xaml.Media;

namespace Multibox.App.Helpers;

public sealed partial class StatusToastAcrylicBackdrop : DesktopAcrylicBackdrop
{
}
