// Starts CyriLio as a phone would, on the platform stand-in, and prints the page it shows.
// Usage: dotnet run --project example -- <backend address> <API key> <database file>
using System;
using System.Threading.Tasks;
using CyriLio;
using CyriLio.Interfaces;
using FreshMvvm;
using Platform;

if (args.Length != 3)
{
    Console.Error.WriteLine("usage: example <backend address> <API key> <database file>");
    return 2;
}

Config.BackendServiceEndpoint = args[0];
Config.ApiKey = args[1];
Config.DatabasePath = args[2];

PhonePlatform.Init();
var app = new App();
PhonePlatform.Start(app);

// The app signs in and loads its first screen in the background; give it ten seconds.
var users = FreshIOC.Container.Resolve<IUserManager>();
for (var i = 0; i < 100 && users.CurrentUser == null; i++)
    await Task.Delay(100);
await Task.Delay(500);

Console.WriteLine(PhonePlatform.Describe(MainPage.Instance.Master));
Console.WriteLine(PhonePlatform.Describe());
return users.CurrentUser == null ? 1 : 0;
