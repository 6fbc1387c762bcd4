/*
 * Fixes ItemType to TesterPresenceTask for derived categories; Initialize is an empty hook.
 */
using System;

abstract class CommandGroupBase : EcuProvider
{
    public override Type ItemType
    {
        get {
            return typeof(TesterPresenceTask);
        }
    }

    protected void Initialize()
    {
    }
}
