/*
 * Measures round-trip latency and detects a dead connection by sending timestamped ping messages.
 * Update runs only while logged in over the network and not reconnecting. It sends a ping once
 * more than 5000 ms have passed since the last one, and drops the connection when the oldest
 * unanswered ping is over 15000 ms old. Receive matches an echoed timestamp to the pending list
 * and records the delay in a 30-sample moving average. It reports the average and the drop count
 * to the server at most once per 60000 ms.
 */
using System.Collections.Generic;
using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class Ping
    {
        private const long PingInterval = 5000L;

        private const int PingHistory = 30;

        private const long PingReportInterval = 60000;

        private const long DisconnectThreshold = 15000;

        public long LastReceivedPingResponse => lastReceived;

        /// <summary>
        /// Send times of unanswered pings, oldest first.
        /// </summary>
        private List<long> sent = new List<long>();
        private List<int> movingAverage = new List<int>();

        private float movingAverageSum;
        
        private long lastSent;
        private long lastReceived;
        private long lastReport;
        private long dropCount;

        /// <summary>
        /// Zeroing lastSent makes the next Update send a ping at once.
        /// </summary>
        public void Reset()
        {
            sent.Clear();
            lastSent = 0;
        }
        
        public void Update()
        {
            if (!GlobalSingleton<ClientController>.Instance.IsStandAlone && 
                GlobalSingleton<ClientController>.Instance.IsLoggedIn && 
                !GlobalSingleton<ClientController>.Instance.IsReconnecting)
            {
                long now = XTime.Milliseconds;

                // Example: the oldest pending ping was sent at 1000 and now is 16001, giving 15001
                // > 15000, so pending pings are cleared and the connection is dropped.
                if (sent.Count > 0 && (now - sent[0]) > DisconnectThreshold)
                {
                    XDebug.LogWarning($"Ping response delay exceeded threshold. Sent:{sent[0]}; Now:{now}; Dropping connection to allow reconnect...");
                    Reset();
                    ++dropCount;
                    GlobalSingleton<ClientController>.Instance.DropConnection(0.0f);
                    return;
                }
                else if (now - lastSent > PingInterval)
                {
                    lastSent = now;
                    sent.Add(now);
                    GlobalSingleton<ClientController>.Instance.SendUnreliable(new PingMessage_ClFe(now));
                }
            }
        }

        public bool Receive(PingMessage_FeCl message)
        {
            if (!XDebug.Verify(message != null))
            {
                return false;
            }

            long now = XTime.Milliseconds;
            lastReceived = now;

            // lastReceived was already updated above, even when no pending ping matches.
            int index = sent.IndexOf(message.Time);
            if (index < 0)
            {
                XDebug.LogWarning("Received unmatched ping message with time delta:{0}ms", now-message.Time);
                return false;
            }

            int delta = (int)(now - sent[index]);

            // Pings older than the matched one are discarded as lost. With sent [1000, 6000,
            // 11000] and a reply for 6000, the list becomes [11000].
            sent.RemoveRange(0, index + 1);

            // Trims to 29 samples so that adding the new one makes at most 30.
            while (movingAverage.Count >= PingHistory)
            {
                movingAverageSum -= movingAverage[0];
                movingAverage.RemoveAt(0);
            }
            
            movingAverage.Add(delta);
            movingAverageSum += delta;

            if (now - lastReport > PingReportInterval && movingAverage.Count >= PingHistory)
            {
                float average = movingAverageSum / movingAverage.Count;
                ClientController.LogToServer(LogLevel.Logic, $"Average Ping={average}");
                if (dropCount > 0)
                {
                    ClientController.LogToServer(LogLevel.Logic, $"Connections dropped by client:{dropCount}");
                    dropCount = 0;
                }
                lastReport = now;
            }

            return true;
        }
    }
}
