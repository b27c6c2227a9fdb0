/*
 * Relays route changes from the UI layer to code that subscribes to LocationWasChangedInService.
 * OnLocationChanged logs the new URL, then raises the event with that location wrapped in
 * LocationWasChangedInServiceEventArgs.
 */
using System;
using LcInterfaces;

namespace LcServices;
public class LcBlazorRouteSyncService
{
    public event EventHandler<LocationWasChangedInServiceEventArgs>? LocationWasChangedInService;

    public void OnLocationChanged(string location)
    {
        Console.WriteLine("URL of new location: " + location);
        // The delegate is copied to a local first, so a subscriber that detaches between the null
        // check and the call cannot leave the invocation with null.
        EventHandler<LocationWasChangedInServiceEventArgs>? handler = LocationWasChangedInService;
        if (handler != null)
        {
            handler(this, new LocationWasChangedInServiceEventArgs(location));
        }
    }
}

public class LocationWasChangedInServiceEventArgs : EventArgs
{
    public string Location {get;set;}
    public LocationWasChangedInServiceEventArgs(string location)
    {
        Location = location;
    }
}
