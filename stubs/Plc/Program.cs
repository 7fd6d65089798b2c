// Stand-in for the PLC device: not a PLC, only a peer for the driver replacement in
// stubs/Unitronics.ComDriver. It listens on 127.0.0.1:20256, keeps Int32 and Bool operands by
// address in memory (0 and False until written) and answers one line a request:
// "R type address count" -> "OK value...", "W type address count value..." -> "OK",
// and "ERR message" where a request is wrong. It serves one connection after another until stopped.
using System.Globalization;
using System.Net;
using System.Net.Sockets;

var operands = new Dictionary<(string Type, int Address), object>();

object Parse(string type, string text) => type switch
{
    "Int32" => int.Parse(text, CultureInfo.InvariantCulture),
    "Bool" => bool.Parse(text),
    _ => throw new FormatException("Unknown operand type " + type)
};

string Serve(string[] request)
{
    string type = request[1];
    int address = int.Parse(request[2], CultureInfo.InvariantCulture);
    int count = int.Parse(request[3], CultureInfo.InvariantCulture);
    object zero = Parse(type, type == "Bool" ? "False" : "0");
    if (request[0] == "R")
    {
        var values = Enumerable.Range(address, count).Select(a => operands.GetValueOrDefault((type, a), zero));
        return "OK " + string.Join(" ", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
    }
    if (request[0] != "W")
        throw new FormatException("Unknown request " + request[0]);
    var written = request.Skip(4).Select(text => Parse(type, text)).ToArray();
    for (int i = 0; i < written.Length; i++)
        operands[(type, address + i)] = written[i];
    return "OK";
}

var listener = new TcpListener(IPAddress.Loopback, 20256);
listener.Start();
Console.WriteLine("PLC stand-in listening on 127.0.0.1:20256");
while (true)
{
    using TcpClient client = listener.AcceptTcpClient();
    using var reader = new StreamReader(client.GetStream());
    using var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
    try
    {
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            string answer;
            try
            {
                answer = Serve(line.Split(' '));
            }
            catch (Exception e)
            {
                answer = "ERR " + e.Message;
            }
            Console.WriteLine(line + " -> " + answer);
            writer.WriteLine(answer);
        }
    }
    catch (IOException)
    {
        // The driver dropped the connection; wait for the next one.
    }
}
