/*
 * Immutable records hold the launcher screen's data as plain values; because they are records, two
 * instances with equal fields compare equal.
 */
using System.Text.Json;

namespace CynoRa.Core;

public sealed record PlayLabels(
    string Start      = null,
    string StartSub   = null,
    string Update     = null,
    string UpdateSub  = null,
    string Busy       = null,
    string BusySub    = null,
    string Checking   = null
);

public sealed record RatingBadge(
    string Text,
    string Caption
);

public sealed record UiImage(
    string Path,
    string Sha256
);

/// <summary>
/// Every member is nullable and defaults to null, so an unset offset or size stays distinct from an
/// explicit zero.
/// </summary>
public sealed record UiLayout(
    int? BannerTop      = null,
    int? BoardTop       = null,
    int? BoardWidth     = null,
    int? BoardHeight    = null,
    int? ContentRight   = null
);

public sealed record Announcement(
    string Text,
    string Level,
    string Url
);
