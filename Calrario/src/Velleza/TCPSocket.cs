using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Velleza
{
    /// <summary>
    /// A TCP client connection. Connecting and reading run on a background thread; the connect,
    /// each batch of bytes received and the server's close are handed to the game thread (posted
    /// to Application.SynchronizationContext when it is set, else run by a Timer). There the
    /// bytes join the receive buffer, and decodePacket takes packets off it until it returns
    /// null. A failed connect and close() raise nothing.
    /// </summary>
    public class TCPSocket
    {
        public Action onConnect;
        public Action onDisconnect;
        public Action<Dynamic> onPacket;
        public Func<ByteArray, object> decodePacket;

        TcpClient _tcp;
        readonly ByteArray _input = new ByteArray();
        readonly Queue<Action> _inbox = new Queue<Action>();
        Timer _pump;

        public void connect(string host, int port)
        {
            var tcp = _tcp = new TcpClient();
            if (Android.App.Application.SynchronizationContext == null && _pump == null)
                (_pump = new Timer(0, false)).run = Pump;
            new System.Threading.Thread(() => Run(tcp, host, port)) { IsBackground = true }.Start();
        }

        public void write(ByteArray bytes)
        {
            try
            {
                _tcp.GetStream().Write(bytes.Buffer, bytes.Position, bytes.Available);
            }
            catch (Exception)
            {
                // A broken connection is reported by the reading thread.
            }
            ByteArray.Release(bytes);
        }

        public void close()
        {
            _tcp?.Close();
            _tcp = null;
            _pump?.stop();
            _pump = null;
        }

        void Run(TcpClient tcp, string host, int port)
        {
            try
            {
                tcp.Connect(host, port);
            }
            catch (Exception)
            {
                return;
            }
            Post(tcp, () => onConnect?.Invoke());
            var buffer = new byte[8192];
            try
            {
                var stream = tcp.GetStream();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var bytes = buffer[..count];
                    Post(tcp, () => Receive(bytes));
                }
            }
            catch (Exception)
            {
            }
            Post(tcp, () =>
            {
                close();
                onDisconnect?.Invoke();
            });
        }

        /// <summary>
        /// Runs action on the game thread unless this connection has been closed or replaced by then.
        /// </summary>
        void Post(TcpClient from, Action action)
        {
            Action run = () => { if (_tcp == from) action(); };
            var ui = Android.App.Application.SynchronizationContext;
            if (ui != null)
                ui.Post(_ => run(), null);
            else
                lock (_inbox) _inbox.Enqueue(run);
        }

        void Pump()
        {
            while (true)
            {
                Action run;
                lock (_inbox)
                {
                    if (_inbox.Count == 0) return;
                    run = _inbox.Dequeue();
                }
                run();
            }
        }

        void Receive(byte[] bytes)
        {
            // The unread bytes move to the front, so the buffer keeps what decodePacket has not taken.
            int from = _input.Position, count = _input.Available;
            _input.Clear();
            _input.WriteBytes(_input.Buffer, from, count);
            _input.WriteBytes(bytes);
            object packet;
            while ((packet = decodePacket(_input)) != null)
                onPacket?.Invoke(packet as Dynamic);
        }
    }
}
