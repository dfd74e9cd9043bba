// Stand-in for the EasyBuild SWMS controller and the internal services (see EasyLinkServicesStandIn.cs).
// Start: dotnet run --project stubs/EasyLinkServices -- --urls http://127.0.0.1:5080
new EasyLinkServices.EasyLinkServicesStandIn(args).App.Run();
