// Stand-in server's start (see LocalServer.cs): "dotnet run --project stubs/LocalServer".
LocalServer.LocalServer.Build(args).Run();
