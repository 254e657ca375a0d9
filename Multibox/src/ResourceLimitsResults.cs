/*
 * Outcomes of pushing and releasing per-instance resource limits, as FluentUiHelper shows them.
 */
namespace Multibox;

public enum ResourceLimitsOutcome
{
    Success,
    WarningNoLimits,
    WarningUnavailable,
    Failure,
}

public sealed record ResourceLimitsPushResult(string Title, string Message, ResourceLimitsOutcome Outcome);

public sealed record ResourceLimitsReleaseResult(string Message, ResourceLimitsOutcome Outcome);
