namespace IxvoRo.Networking.Core
{
    /// <summary>
    /// Chooses which branch of HandleSyncState accepts a request.
    /// </summary>
    public enum WriteAccess
    {
        Owner, //zapisuje spoza serwera
        Server
    }

    /// <summary>
    /// Chooses who SendSyncState sends the state to.
    /// </summary>
    public enum ReadAccess
    {
        Owner, //tylko ownera
        Everyone // każdego
    }
}
