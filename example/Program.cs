// Plays the client program's part: dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using KNmIzeusBD;
using Midas;

using var server = new KNmIzeus();
// args[0] and args[1] are the host and port, and the next call reads the user and password from
// args[2] and args[3].
server.Set_Appserver(args[0], args[1]);

// Only status 0 counts as success; then user holds the user's data as object[], otherwise error
// holds the message.
int login = server.ProgramLogin(new object[] { args[2], args[3] }, out object user, out string error);
Console.WriteLine("ProgramLogin: " + login + " " + (login == 0 ? string.Join(", ", (object[])user) : error));
if (login != 0)
    return 1;

server.AsignaEmpresa(new object[] { "01" });
Console.WriteLine("AsignaEmpresa: 01");
Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

server.EjecutarSQL(new object[] { "select nombre, ciudad from clientes where codigo = @p1", 1 }, out object rows, out error);
foreach (object[] row in (object[])rows)
    Console.WriteLine("EjecutarSQL: " + string.Join(", ", row));

// The AS_ calls go through the Midas IAppServer interface that KNmIzeus implements.
IAppServer provider = server;
object parameters = DBNull.Value, owner = null;
// DBNull.Value params with a null CommandText read the whole table, and Count -1 asks for every
// row.
object records = provider.AS_GetRecords("clientes", -1, out int count, 0, null, ref parameters, ref owner);
Console.WriteLine("AS_GetRecords: " + count + " rows");
foreach (object[] row in (object[])records)
    Console.WriteLine("  " + string.Join(", ", row));
return 0;
