/*
 * Wraps a ProxyProfile for list binding by copying its catalog fields into change-notifying
 * properties and holding probe outcome state. The row keeps a reference to the profile, so edits
 * or test runs on it show up only after SyncFromProfile is called. Until the first call, every
 * text property is empty and ProbeOk is null. Catalog properties can be set only through that
 * method, while ProbeOk and ProbeResult are also writable from outside. Every setter raises
 * PropertyChanged only when the value actually differs.
 */
using System.ComponentModel;
using Multibox.App.Helpers;

namespace Multibox.App.Models;

public sealed class ProxyProfileRow : INotifyPropertyChanged
{
    public required ProxyProfile Profile { get; init; }

    private string _label = "";
    public string Label
    {
        get => _label;
        private set => SetField(ref _label, value);
    }

    private string _endpoint = "";
    public string Endpoint
    {
        get => _endpoint;
        private set => SetField(ref _endpoint, value);
    }

    private string _scheme = "";
    public string Scheme
    {
        get => _scheme;
        private set => SetField(ref _scheme, value);
    }

    private string _auth = "";
    public string Auth
    {
        get => _auth;
        private set => SetField(ref _auth, value);
    }

    private string _authSeparator = "";
    public string AuthSeparator
    {
        get => _authSeparator;
        private set => SetField(ref _authSeparator, value);
    }

    private bool? _probeOk;
    public bool? ProbeOk
    {
        get => _probeOk;
        set
        {
            if (_probeOk == value)
                return;

            _probeOk = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProbeOk)));
        }
    }

    private string _probeResult = "";
    public string ProbeResult
    {
        get => _probeResult;
        set
        {
            if (_probeResult == value)
                return;

            _probeResult = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProbeResult)));
        }
    }

    /// <summary>
    /// Computed from the profile with no backing field, so no setter ever notifies for it;
    /// SyncFromProfile raises its change by hand.
    /// </summary>
    public string ProbeDetail => Profile.StoredProbeDetail;

    /// <summary>Copies catalog fields from the backing profile (after edit or test run).</summary>
    public void SyncFromProfile()
    {
        Label = Profile.Label;
        Endpoint = Profile.DisplayLabel();
        Scheme = Profile.Scheme.ToString();
        AuthSeparator = Loc.Get("Proxies.AuthSeparator");
        Auth = string.IsNullOrEmpty(Profile.Username)
            ? Loc.Get("Proxies.Auth.No")
            : Loc.Get("Proxies.Auth.Yes");
        ProbeOk = Profile.LastProbeOk;
        ProbeResult = FormatProbeSummary(Profile.StoredProbeSummary);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProbeDetail)));
    }

    /// <summary>
    /// Empty or whitespace-only summaries, such as "  ", become the not-tested text from Loc.Get;
    /// any other summary passes through unchanged.
    /// </summary>
    public static string FormatProbeSummary(string summary) =>
        string.IsNullOrWhiteSpace(summary) ? Loc.Get("Proxies.Probe.NotTested") : summary;

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so each private setter notifies under
    /// its own name without passing it.
    /// </summary>
    private void SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
