using System;

namespace SolvaVel.Services;

/// <summary>
/// No-op online-users service for hosts without presence tracking.
/// <see cref="IsAvailable"/> is false and the count is always zero.
/// </summary>
public sealed class NullOnlineUsersService : IOnlineUsersService
{
    public bool IsAvailable => false;
    public int Count => 0;
    /// <summary>
    /// The accessors store no handlers, so subscribing has no effect and the event never fires.
    /// </summary>
    public event Action? CountChanged { add { } remove { } }
}
