/*
 * Edits one slot's label, account, character and notes; the slot number comes as the navigation
 * parameter. Its footer action, Save, writes the slots file, shows a notice and goes back to the
 * list. The inputs are disabled while the shared orchestrator is busy.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Multibox.App.Helpers;
using Multibox.App.Models;

namespace Multibox.App.Pages;

public sealed partial class InstanceDetailsPage : Page, IShellPage
{
    private List<SlotProfileRow> _rows = [];
    private SlotProfileRow _row = new();

    public InstanceDetailsPage()
    {
        InitializeComponent();
        LabelBox.Header = Loc.Get("InstanceDetails.Label");
        AccountNameBox.Header = Loc.Get("InstanceDetails.AccountName");
        CharacterNameBox.Header = Loc.Get("InstanceDetails.CharacterName");
        NotesBox.Header = Loc.Get("InstanceDetails.Notes");
        BusyUiHelper.WirePage(this, () => BusyUiHelper.SetPanelInputEnabled(FormPanel, !AppServices.Orchestrator.IsBusy));
    }

    public void AttachShell(IShellHost host)
    {
        host.SetFooterActions(
        [
            new ShellFooterAction { Label = Loc.Get("InstanceDetails.Save"), Glyph = "\uE74E", IsPrimary = true, ClickAsync = SaveAsync },
        ]);
    }

    /// <summary>The page keeps no reference to the host, so there is nothing to let go of.</summary>
    public void DetachShell()
    {
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        var slot = (int)e.Parameter;
        _rows = SlotProfileStore.Load();
        _row = _rows.FirstOrDefault(row => row.Slot == slot) ?? new SlotProfileRow { Slot = slot };
        TitleText.Text = Loc.Format("Instances.Slot", slot);
        LabelBox.Text = _row.Label;
        AccountNameBox.Text = _row.AccountName;
        CharacterNameBox.Text = _row.CharacterName;
        NotesBox.Text = _row.Notes;
    }

    private async Task SaveAsync()
    {
        _row.Label = LabelBox.Text.Trim();
        _row.AccountName = AccountNameBox.Text.Trim();
        _row.CharacterName = CharacterNameBox.Text.Trim();
        _row.Notes = NotesBox.Text;
        if (!_rows.Contains(_row))
            _rows.Add(_row);

        await Task.Run(() => SlotProfileStore.Save(_rows));
        App.ShowStatus(Loc.Get("InstanceDetails.Saved"), StatusToastKind.Success);
        if (Frame.CanGoBack)
            Frame.GoBack();
    }
}
