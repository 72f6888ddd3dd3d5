// Stand-in licence centre: dotnet run --project stubs/LicenseCenter -- --urls http://127.0.0.1:5080
LicenseCenter.LicenseCenterApp.Build(args).Run();
