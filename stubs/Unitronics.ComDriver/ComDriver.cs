// Small working replacement of the outside PLC communication driver, written from the calls in
// src/MainWindow.xaml.cs. It talks plain lines of text over TCP to the PLC stand-in in stubs/Plc.
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using Unitronics.ComDriver.Messages.DataRequest;

namespace Unitronics.ComDriver
{
    public enum EthProtocol
    {
        TCP
    }

    public enum OperandTypes
    {
        Int32,
        Bool
    }

    /// <summary>
    /// A TCP channel to one PLC; it opens on the first GetPLC and stays open until a Disconnect.
    /// </summary>
    public class Ethernet
    {
        private readonly string _ip;
        private readonly int _port;
        private readonly int _retry;
        private readonly int _timeOut;
        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;

        public Ethernet(string ip, int port, EthProtocol protocol, int retry, int timeOut)
        {
            _ip = ip;
            _port = port;
            _retry = retry;
            _timeOut = timeOut;
        }

        /// <summary>
        /// Opens the connection unless it is open already: one try and up to retry more, each
        /// given timeOut milliseconds. Throws the last failure where nothing answers.
        /// </summary>
        internal void Open()
        {
            if (_client != null)
                return;
            Exception last = null;
            for (int attempt = 0; attempt <= _retry; attempt++)
            {
                TcpClient client = new TcpClient { ReceiveTimeout = _timeOut, SendTimeout = _timeOut };
                try
                {
                    if (client.ConnectAsync(_ip, _port).Wait(_timeOut))
                    {
                        _client = client;
                        _reader = new StreamReader(client.GetStream());
                        _writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                        return;
                    }
                    last = new TimeoutException("No answer from " + _ip + ":" + _port);
                }
                catch (AggregateException e)
                {
                    last = e.InnerException;
                }
                client.Close();
            }
            throw last;
        }

        /// <summary>
        /// Sends one request line and returns the PLC's answer line.
        /// </summary>
        internal string Send(string request)
        {
            if (_client == null)
                throw new InvalidOperationException("The channel is not connected");
            _writer.WriteLine(request);
            string answer = _reader.ReadLine();
            if (answer == null)
                throw new IOException("The PLC closed the connection");
            return answer;
        }

        public void Disconnect()
        {
            if (_client != null)
                _client.Close();
            _client = null;
        }
    }

    public static class PLCFactory
    {
        /// <summary>
        /// Connects the channel, or keeps the connection it already has, and returns its PLC.
        /// </summary>
        public static PLC GetPLC(Ethernet channel, int unitId)
        {
            channel.Open();
            return new PLC(channel);
        }
    }

    public class PLC
    {
        private readonly Ethernet _channel;

        internal PLC(Ethernet channel)
        {
            _channel = channel;
        }

        /// <summary>
        /// Sends each request in turn; the PLC's error answer throws.
        /// </summary>
        public void ReadWrite(ref ReadWriteRequest[] requests)
        {
            foreach (ReadWriteRequest request in requests)
            {
                string[] answer = _channel.Send(request.ToLine()).Split(' ');
                if (answer[0] != "OK")
                    throw new InvalidOperationException("PLC error: " + string.Join(" ", answer));
                request.Accept(answer);
            }
        }

        public void Disconnect()
        {
            _channel.Disconnect();
        }

        /// <summary>
        /// Converts a value to the operand's type; throws where it cannot.
        /// </summary>
        internal static object ToOperand(OperandTypes type, object value)
        {
            if (type == OperandTypes.Int32)
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
    }
}
