/*
 * Serves the config's server profiles and the active one, chosen by ActiveProfileId. Switching
 * applies the profile's endpoints to the config, saves it and raises ActiveProfileChanged; edits
 * and additions change the config's own list and are saved at once, and an edit of the active
 * profile raises ActiveProfileChanged as a switch does.
 */
using CynoRa.Core.Interfaces;
using CynoRa.Core.Models;

namespace CynoRa.Core.Services;

public sealed class EnvironmentManager : IEnvironmentManager
{
    private readonly LauncherConfig _config;

    public EnvironmentManager(LauncherConfig config)
    {
        _config = config;
    }

    public IReadOnlyList<EnvironmentProfile> Profiles => _config.Profiles;

    /// <summary>
    /// An id that names no profile falls back to the first one.
    /// </summary>
    public EnvironmentProfile ActiveProfile =>
        _config.Profiles.FirstOrDefault(p => p.Id == _config.ActiveProfileId) ?? _config.Profiles[0];

    public event EventHandler<EnvironmentProfile>? ActiveProfileChanged;

    public void SwitchProfile(string profileId)
    {
        var profile = _config.Profiles.FirstOrDefault(p => p.Id == profileId)
            ?? throw new ArgumentException($"Không có môi trường '{profileId}'.", nameof(profileId));
        _config.ApplyProfile(profile);
        _config.SavePersistent();
        ActiveProfileChanged?.Invoke(this, profile);
    }

    /// <summary>
    /// Replaces the profile with the same Id; the active one is applied to the config again and announced.
    /// </summary>
    public void UpdateProfile(EnvironmentProfile updated)
    {
        var index = _config.Profiles.FindIndex(p => p.Id == updated.Id);
        if (index < 0)
            throw new ArgumentException($"Không có môi trường '{updated.Id}'.", nameof(updated));
        _config.Profiles[index] = updated;
        bool active = updated.Id == _config.ActiveProfileId;
        if (active)
            _config.ApplyProfile(updated);
        _config.SavePersistent();
        if (active)
            ActiveProfileChanged?.Invoke(this, updated);
    }

    public void AddProfile(EnvironmentProfile newProfile)
    {
        _config.Profiles.Add(newProfile);
        _config.SavePersistent();
    }
}
