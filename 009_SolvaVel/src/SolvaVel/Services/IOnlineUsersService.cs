namespace SolvaVel.Services;

/// <summary>How many users are online, where the host tracks presence.</summary>
public interface IOnlineUsersService
{
    bool IsAvailable { get; }

    int Count { get; }

    event Action? CountChanged;
}
