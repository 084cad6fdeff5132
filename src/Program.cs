/*
 * Console entry point that loads a JSON configuration, wires NLog, EF Core and AutoMapper into a
 * DI container, and runs one or more SyncClient passes chosen by the first argument. Each pass is
 * awaited synchronously before the next starts. The provider is disposed once the chosen passes
 * return.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Models;
using NLog.Extensions.Logging;
using SyncClient;
using System;
using System.IO;

class Program
{
    enum Execution
    {
        MasterSync,
        SyncInPos,
        SyncInSS,
        SyncOutPos,
        SyncOutSS,
        SyncOutReceipts
    }

    static void Main(string[] args)
    {
        var basePath = @"C:\Sync\Configurations\";
        var defaultConfig = "appsettings.json";
        // With args ["SyncOutPos", "store1.json"] the path becomes
        // C:\Sync\Configurations\store1.json. With only ["SyncOutPos"], appsettings.json from the
        // current directory is used and the fixed folder is ignored.
        var configFile = args.Length > 1 ? args[1] : defaultConfig;
        string finalConfigPath = args.Length > 1 ? Path.Combine(basePath, configFile) : Path.Combine(Directory.GetCurrentDirectory(), defaultConfig);
        // A missing file ends the program before any services are built or any sync runs.
        if (!File.Exists(finalConfigPath))
        {
            Console.WriteLine("Configuration file not found: " + finalConfigPath);
            return;
        }
        var configuration = new ConfigurationBuilder()
        .SetBasePath(Path.GetDirectoryName(finalConfigPath))
        .AddJsonFile(Path.GetFileName(finalConfigPath), optional: false, reloadOnChange: true)
        .Build();

        // Load NLog configuration and set it as the global configuration
        NLog.LogManager.Configuration = new NLogLoggingConfiguration(configuration.GetSection("NLog"));

        var services = new ServiceCollection();
        ConfigureServices(services, configuration);

        using (var serviceProvider = services.BuildServiceProvider())
        {
            var syncClient = serviceProvider.GetRequiredService<SyncClient.SyncClient>();

            // With no arguments the method is the empty string, which falls to the default case.
            var method = args.Length > 0 ? args[0] : "";

            // Matching is exact and case-sensitive. Any value not listed, including "SyncInSS",
            // runs the default pair of outgoing passes.
            switch (method)
            {
                case "MasterSync":
                    // Wait blocks and rethrows a failure wrapped in AggregateException, so if an
                    // earlier pass throws, the later passes in the same case are not started.
                    syncClient.StartSyncIn().Wait();
                    syncClient.SyncOutPos().Wait();
                    syncClient.SyncOutSS().Wait();
                    break;
                case "SyncInPos":
                    syncClient.StartSyncIn().Wait();
                    break;
                case "SyncOutPos":
                    syncClient.SyncOutPos().Wait();
                    break;
                case "SyncOutSS":
                    syncClient.SyncOutSS().Wait();
                    break;
                case "SyncOutReceipts":
                    syncClient.SyncOutContacts().Wait();
                    syncClient.SyncOutReceipts().Wait();
                    break;
                default:
                    syncClient.SyncOutPos().Wait();
                    syncClient.SyncOutSS().Wait();
                    break;
            }
        }
    }

    /// <summary>
    /// Both database branches return the service collection, so AutoMapper, the configuration,
    /// SyncClient as a singleton and NLog logging are added whichever provider is chosen.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        var connString = configuration.GetConnectionString("LocalDatabase");
        // Throwing here stops startup before any sync pass runs.
        if (connString == null) { throw new Exception("Cannot find database connection string 'LocalDatabase' in appsettings.json"); }

        (configuration["DatabaseProvider"] == "Sqlite"
        ? services.AddSqlite<AppDbContext>(connString, null, options => options.AddInterceptors(new Stubs.SqlServerStandIn()))
        : services.AddSqlServer<AppDbContext>(connString, options =>
        {
            // This branch applies when DatabaseProvider is anything other than exactly "Sqlite",
            // including when it is absent. In that case SQL Server commands may run for up to 300
            // seconds.
            options.CommandTimeout(300);
        })).AddAutoMapper(System.Reflection.Assembly.GetExecutingAssembly())
        .AddSingleton<IConfiguration>(configuration)
        .AddSingleton<SyncClient.SyncClient>()
        .AddLogging(loggingBuilder =>
        {
            // Remove default providers
            loggingBuilder.ClearProviders();
            // Set minimum log level
            loggingBuilder.SetMinimumLevel(LogLevel.Information);
            // Add NLog provider
            loggingBuilder.AddNLog(configuration);
        });
    }
}
