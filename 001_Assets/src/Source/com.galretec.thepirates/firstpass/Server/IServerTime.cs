/*
 * Contract for server-synchronized time: offsets and the last known server timestamp are fed in,
 * and now and nowTimestamp are read back.
 */
using System;

namespace Server
{
    public interface IServerTime
    {
        void updateOffsets(TimeSpan serverUTC0TimeOffset, TimeSpan clientUTC0TimeOffset);
        void updateKnownServerTime(long serverTime);

        DateTime now { get; }
        long nowTimestamp { get; }
        DateTime nowClientOnServer { get; }
        long serverOffset { get; }
        long clientOffset { get; }
    }
}
