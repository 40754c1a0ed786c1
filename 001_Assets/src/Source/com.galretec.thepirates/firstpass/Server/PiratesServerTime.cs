/*
 * Tracks two separate time corrections. One is the server and client UTC offsets set from the
 * authentication reply. The other is a running estimate of the gap between the device clock and
 * the server clock, built from server timestamps. now applies that estimate to device UTC, and the
 * client offset shifts server timestamps into client local time.
 */
using System;
using Common;

namespace Server
{
    public class PiratesServerTime : IServerTime
    {
        private TimeSpan _serverTimeOffset;
        private TimeSpan? _clientUTC0TimeOffset;
        private double _clientServerDiff;

        public void updateOffsets(TimeSpan serverUTC0TimeOffset, TimeSpan clientUTC0TimeOffset)
        {
            _clientUTC0TimeOffset = clientUTC0TimeOffset;
            _serverTimeOffset = serverUTC0TimeOffset;
        }

        public void updateKnownServerTime(long serverTime)
        {
            long clientServerDiff = serverTime - Utils.dateTimeToUnixTimeStamp(DateTime.UtcNow);

            // A stored difference of exactly zero counts as no sample yet. Later samples are
            // averaged with the current estimate, so recent ones weigh most: samples 10, 20 and 6
            // give 10, 15, then 10.5.
            if (_clientServerDiff == 0)
            {
                _clientServerDiff = clientServerDiff;
            }
            else
            {
                _clientServerDiff = (_clientServerDiff + clientServerDiff) / 2;
            }
        }

        public DateTime convertServerToClientTime(long serverTime)
        {
            DateTime dateTime = Utils.unixTimeStampToDateTime(serverTime);

            if (_clientUTC0TimeOffset != null)
            {
                dateTime = Utils.unixTimeStampToDateTime(serverTime).Add((TimeSpan)_clientUTC0TimeOffset);
            }

            return dateTime;
        }

        public DateTime now { get { return DateTime.UtcNow.AddSeconds(_clientServerDiff); } }
        public long nowTimestamp { get { return Utils.dateTimeToUnixTimeStamp(now); } }
        /// <summary>
        /// Needs updateOffsets to have run first, because the client offset is cast from its
        /// nullable field.
        /// </summary>
        public DateTime nowClientOnServer { get { return now + (TimeSpan)_clientUTC0TimeOffset; } }
        public long serverOffset { get { return (long)_serverTimeOffset.TotalSeconds; } }
        public long clientOffset { get { return _clientUTC0TimeOffset != null ? (long)((TimeSpan)_clientUTC0TimeOffset).TotalSeconds : 0; } }
    }
}
