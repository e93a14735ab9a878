// The desktop client's part: Linux has no COM, so AppServerProxy is created directly.
// Usage: dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using NoecoBridge;

var proxy = new AppServerProxy();
proxy.Set_Appserver(args[0], args[1]);
int login = proxy.ProgramLogin(new object[] { args[2], args[3] }, out object loginOut, out string error);
Console.WriteLine("ProgramLogin: " + login + " " + error);

proxy.EjecutarSQL(new object[] { "CREATE TABLE clientes (id INTEGER PRIMARY KEY, nombre TEXT)" }, out _, out error);
proxy.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out _, out error);
object parameters = DBNull.Value, owner = "";
var rows = (object[])proxy.AS_GetRecords("clientes", -1, out int count, 0, null, ref parameters, ref owner);
Console.WriteLine("AS_GetRecords: " + count + " rows");
foreach (object[] row in rows)
    Console.WriteLine("  " + string.Join(" | ", row));
Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
proxy.Dispose();
