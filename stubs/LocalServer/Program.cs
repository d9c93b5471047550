LocalServer.LocalServer.Build(args).Run();
