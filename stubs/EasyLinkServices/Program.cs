// Starts the stand-in: dotnet run --project stubs/EasyLinkServices -- --urls http://127.0.0.1:5080
new EasyLinkServices.EasyLinkServicesStandIn(args).App.Run();
