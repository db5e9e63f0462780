// Component that holds one SmKeeper, for owners that implement IUseSm.
using System;

public class SmKeeperObj : CacheBehaviour
{
    [NonSerialized] private SmKeeper mKeeper;

    public SmKeeper Get => mKeeper ??= new SmKeeper();
}
