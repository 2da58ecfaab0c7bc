/*
 * Contract for a set of server profiles with one active profile, which can be switched, edited or
 * added, and an event carrying the profile.
 */
using CynoRa.Core.Models;

namespace CynoRa.Core.Interfaces;

public interface IEnvironmentManager
{
    IReadOnlyList<EnvironmentProfile> Profiles { get; }
    EnvironmentProfile ActiveProfile { get; }

    event EventHandler<EnvironmentProfile> ActiveProfileChanged;

    void SwitchProfile(string profileId);
    void UpdateProfile(EnvironmentProfile updated);
    void AddProfile(EnvironmentProfile newProfile);
}
