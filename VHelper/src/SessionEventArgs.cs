/*
 * Event data that carries one LaneSampleRecord, set in the constructor and read back through
 * Session().
 */
using System;

public sealed class SessionEventArgs : EventArgs
{
    private LaneSampleRecord session;

    public SessionEventArgs(LaneSampleRecord session)
    {
        SetSession(session);
    }

    public LaneSampleRecord Session()
    {
        return session;
    }

    private void SetSession(LaneSampleRecord value)
    {
        session = value;
    }
}
