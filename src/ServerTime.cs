/*
 * Gets the current UTC time over UDP from a rotating list of public time servers and answers
 * through a callback with a DateTime or null. Get starts a thread that creates the socket and
 * begins an asynchronous connect. OnConnectCallback then sends a 48-byte request, OnSendCallback
 * starts the receive and OnReceiveCallback converts the reply. A SocketRequest carries the socket,
 * buffer, retry count and callback through these steps, and TriggerCallback ends each path. The
 * callback runs on a worker or thread-pool thread, not on Unity's main thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Random = System.Random;

public static class ServerTime
{
    private static Random Rand { get; set; }
    private static int NextServerIndex { get; set; }

    private class SocketRequest
    {
        public Socket Socket { get; set; }
        public Action<DateTime?> Callback { get; set; }
        public int RetryCount { get; set; }
        public byte[] Buffer { get; set; }

        /// <summary>
        /// RetryCount rises before the check, so with RetryLimit 3 a request makes at most three
        /// connect attempts. Only an unconnected socket or a zero-byte send or receive retries;
        /// exceptions end at once with null.
        /// </summary>
        public void AttemptRetry()
        {
            ++RetryCount;

            if (RetryCount < RetryLimit)
            {
                Socket.BeginConnect(GetNextEndpoint(), OnConnectCallback, this);
            }
            else
            {
                Debug.Log("Failed to get server time after " + RetryLimit + " attempts");
                TriggerCallback(null);
            }
        }

        public DateTime? TryConvertToDateTime()
        {
            try
            {
                ulong intPart = BitConverter.ToUInt32(Buffer, 40);
                ulong fractPart = BitConverter.ToUInt32(Buffer, 44);

                intPart = SwapEndianness(intPart);
                fractPart = SwapEndianness(fractPart);

                // Seconds are scaled to milliseconds, and the fraction, counted in 1/2^32 of a
                // second, is scaled the same way: fraction 0x80000000 adds 500 ms. Using ulong
                // keeps 4,294,967,295 × 1000 from overflowing.
                var milliseconds = (intPart * 1000) + (fractPart * 1000) / 0x100000000L;

                //**UTC** time
                var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);


                return networkDateTime;
            }
            catch (Exception e)
            {
                Debug.Log("Failed to convert server response to timestamp: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reverses the four bytes of the low 32 bits, turning 0x11223344 into 0x44332211. This
        /// turns the reply's big-endian words into the values BitConverter reads on a little-endian
        /// host.
        /// </summary>
        static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }

        /// <summary>
        /// Clearing Callback after the call means a second TriggerCallback on the same request only
        /// closes the socket.
        /// </summary>
        public void TriggerCallback(DateTime? result)
        {
            if (Socket != null)
            {
                Socket.Close();
            }

            if (Callback == null)
            {
                return;
            }

            Callback(result);
            Callback = null;
        }
    }

    static int RetryLimit = 3;
    static string[] Servers = { "time.windows.com", "0.pool.ntp.org", "1.pool.ntp.org", "2.pool.ntp.org", "3.pool.ntp.org" };

    public static void Get(Action<DateTime?> callback)
    {
        string address = GetNextAddress();

        try
        {
            // Socket setup, including the blocking DNS lookup in GetNextEndpoint, runs on this new
            // thread instead of the caller's.
            var thread = new Thread(() =>
            {
                var request = new SocketRequest();
                try
                {
                    request.Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    request.Socket.SendTimeout = request.Socket.ReceiveTimeout = 3000;
                    request.Callback = callback;
                    request.Socket.BeginConnect(GetNextEndpoint(), OnConnectCallback, request);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                    request.Callback = callback;
                    request.TriggerCallback(null);
                }
            });

            thread.Start();
            LastThread = thread;
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            callback(null);
        }
    }

    /// <summary>
    /// The first call picks a random start; later calls step by one and wrap, so with five servers
    /// index 4 is followed by 0.
    /// </summary>
    static string GetNextAddress()
    {
        if (Rand == null)
        {
            Rand = new Random();
            NextServerIndex = Rand.Next(Servers.Length);
        }
        else
        {
            NextServerIndex = (NextServerIndex + 1) % Servers.Length;
        }

        return Servers[NextServerIndex];
    }

    static IPEndPoint GetNextEndpoint()
    {
        // Takes the first address DNS returns for the next server and targets UDP port 123.
        return new IPEndPoint(Dns.GetHostEntry(GetNextAddress()).AddressList[0], 123);
    }

    static Thread LastThread {
        get;
        set;
    }

    static void OnConnectCallback(IAsyncResult asyncResult)
    {
        var request = (SocketRequest)asyncResult.AsyncState;
        var socket = request.Socket;

        try
        {
            socket.EndConnect(asyncResult);

            if (!socket.Connected)
            {
                request.AttemptRetry();
                return;
            }

            // The same buffer later receives the reply, which TryConvertToDateTime reads at
            // offsets 40 and 44.
            byte[] buffer = new byte[48];
            buffer[0] = 0x1B;

            request.Buffer = buffer;

            // Send request
            socket.BeginSend(buffer, 0, 48, 0, OnSendCallback, request);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            request.TriggerCallback(null);
        }
    }

    static void OnSendCallback(IAsyncResult asyncResult)
    {
        var request = (SocketRequest)asyncResult.AsyncState;
        var socket = request.Socket;

        try
        {
            int result = socket.EndSend(asyncResult);

            if (result <= 0)
            {
                request.AttemptRetry();
                return;
            }

            // Get response; the receive timeout holds only for a blocking receive, so the socket is closed when it passes
            IAsyncResult receive = socket.BeginReceive(request.Buffer, 0, request.Buffer.Length, 0, OnReceiveCallback, request);
            // WaitOne blocks this callback's thread for up to ReceiveTimeout (3000 ms). Closing
            // the socket ends the pending receive, whose callback then fails and reports null.
            if (!receive.AsyncWaitHandle.WaitOne(socket.ReceiveTimeout))
            {
                socket.Close();
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            request.TriggerCallback(null);
        }
    }

    static void OnReceiveCallback(IAsyncResult asyncResult)
    {
        var request = (SocketRequest)asyncResult.AsyncState;
        var socket = request.Socket;

        try
        {
            int result = socket.EndReceive(asyncResult);

            if (result <= 0)
            {
                request.AttemptRetry();
                return;
            }

            socket.Close();

            request.TriggerCallback(request.TryConvertToDateTime());
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            request.TriggerCallback(null);
        }
    }
}
