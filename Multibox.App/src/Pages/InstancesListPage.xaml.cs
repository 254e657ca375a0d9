/*
 * Lists the instance slots kept by SlotProfileStore. Its footer action adds the next slot, and
 * clicking a slot opens its details in the instances page's inner frame.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml.Controls;
using Multibox.App.Helpers;
using Multibox.App.Models;

namespace Multibox.App.Pages;

public sealed partial class InstancesListPage : Page, IShellPage
{
    private readonly ObservableCollection<SlotProfileRow> _rows;
    private IShellHost? _host;

    public InstancesListPage()
    {
        InitializeComponent();
        _rows = new ObservableCollection<SlotProfileRow>(SlotProfileStore.Load());
        SlotList.ItemsSource = _rows;
    }

    public void AttachShell(IShellHost host)
    {
        _host = host;
        host.SetFooterActions(
        [
            new ShellFooterAction { Label = Loc.Get("Instances.Add"), Glyph = "\uE710", IsPrimary = true, Click = AddSlot },
        ]);
    }

    public void DetachShell() => _host = null;

    /// <summary>The new slot takes the number after the highest one.</summary>
    private void AddSlot()
    {
        var slot = _rows.Count == 0 ? 1 : _rows.Max(row => row.Slot) + 1;
        _rows.Add(new SlotProfileRow { Slot = slot, Label = Loc.Format("Instances.Slot", slot) });
        SlotProfileStore.Save(_rows);
        _host?.RequestFitToContent();
    }

    private void SlotList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is SlotProfileRow row)
            Frame.Navigate(typeof(InstanceDetailsPage), row.Slot);
    }
}
