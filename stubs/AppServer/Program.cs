// Stand-in for the application server: dotnet run --project stubs/AppServer -- PORT
using System;
using System.Threading;

var listener = new AppServer.Listener();
listener.Start(int.Parse(args[0]));
Console.WriteLine("Stand-in application server listening on 127.0.0.1:" + listener.Port);
Thread.Sleep(Timeout.Infinite);
