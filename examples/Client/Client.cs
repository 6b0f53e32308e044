// Plays the COM client: Client.exe HOST PORT USER PASSWORD
using System;
using KNmPcoasBD;

class Client
{
    static void Main(string[] args)
    {
        KNmPcoas server = new KNmPcoas();
        server.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int code = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + code);
        // An array result is printed as comma-joined items, and anything else through its
        // ToString.
        Console.WriteLine("data out: " + (dataOut is object[] ? string.Join(",", (object[])dataOut) : dataOut));
        Console.WriteLine("error: " + error);
        if (code == 0)
        {
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        }
        server.Dispose();
    }
}
