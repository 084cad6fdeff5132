/*
 * Prepares a fresh store folder whose appsettings.json points at a SQLite file there and at a free
 * local port, starts the HQ program on that port, and runs the built SyncClient.dll through dotnet
 * as a separate process. Tests seed HQ by writing JSON files into the HQ data folder, read posted
 * rows back from the same files, and inspect the store's SQLite file with direct queries. Both
 * temporary folders and the HQ process live as long as the harness.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

namespace SyncClient.Tests;

// Runs the built program and the HQ stand-in as a user does, each in its own temporary folder.
public sealed class Harness : IDisposable
{
    private static readonly string Root = FindRoot();
    /// <summary>
    /// This is the test output folder relative to the test project, such as bin/Debug plus the
    /// target framework. The same relative path is looked up under src and stubs/HqStandIn, so
    /// those projects must build to matching folders.
    /// </summary>
    private static readonly string Build = Path.GetRelativePath(Path.Combine(Root, "tests", "SyncClient.Tests"), AppContext.BaseDirectory);
    private Process? hq;
    public readonly string WorkDir = Directory.CreateTempSubdirectory("store").FullName;
    public readonly string HqData = Directory.CreateTempSubdirectory("hq").FullName;
    public readonly int Port;

    public Harness(bool startHq = true)
    {
        // Binding port 0 lets the system pick a free port. The listener closes at once so HQ can
        // bind that port, which also goes into the store's settings.
        using (var listener = new TcpListener(IPAddress.Loopback, 0))
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "src", "appsettings.json")))!;
        settings["ConnectionStrings"]!["LocalDatabase"] = "Data Source=" + Path.Combine(WorkDir, "pos.db");
        settings["SyncWebApiEndpoint"] = $"http://127.0.0.1:{Port}/api/";
        File.WriteAllText(Path.Combine(WorkDir, "appsettings.json"), settings.ToJsonString());
        if (startHq) StartHq();
    }

    public void StartHq()
    {
        hq = Start(Path.Combine(Root, "stubs", "HqStandIn", Build, "HqStandIn.dll"), $"--urls http://127.0.0.1:{Port} --data {HqData}");
        // Its log is read and dropped, so a full pipe never stalls it.
        hq.BeginOutputReadLine();
        hq.BeginErrorReadLine();
        using var http = new HttpClient();
        // Polls Server/Time up to 100 times, 100 ms apart, about ten seconds in all. If HQ never
        // answers, the loop just ends.
        for (var i = 0; i < 100; i++)
        {
            try { http.GetStringAsync($"http://127.0.0.1:{Port}/api/Server/Time").Wait(); break; }
            catch (AggregateException) { Thread.Sleep(100); }
        }
    }

    private static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "SyncClient.sln"))) dir = Path.GetDirectoryName(dir)!;
        return dir;
    }

    private Process Start(string dll, string args) => Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {args}")
    {
        WorkingDirectory = WorkDir,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
    })!;

    // Runs SyncClient with the given arguments and returns what it printed.
    public string Run(string args = "")
    {
        using var process = Start(Path.Combine(Root, "src", Build, "SyncClient.dll"), args);
        // Standard error is drained in the background while standard output is read, so neither
        // full pipe can block the child.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(120_000));
        return output + error.Result;
    }

    // Creates the local database for store 2, cash register 1, as the program makes it.
    public void InitStore()
    {
        Run("SyncOutReceipts");
        Exec("INSERT INTO extended_properties VALUES ('StoreId','2'),('CashRegister','1')");
    }

    private object? Query(string sql)
    {
        // With pooling off, no handle to pos.db lingers after the query, which lets Dispose delete
        // the folder.
        using var connection = new SqliteConnection($"Data Source={Path.Combine(WorkDir, "pos.db")};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        return command.ExecuteScalar();
    }

    public void Exec(string sql) => Query(sql);

    /// <summary>
    /// Text starting with SELECT runs as is; anything else is taken as a table plus optional
    /// filter, so "Vats WHERE VatId = 1" becomes SELECT count(*) FROM Vats WHERE VatId = 1. The
    /// check is case-sensitive.
    /// </summary>
    public long Count(string sql) => Convert.ToInt64(Query(sql.StartsWith("SELECT") ? sql : "SELECT count(*) FROM " + sql));

    public string? Scalar(string sql) => Query(sql) is object value and not DBNull ? value.ToString() : null;

    // Writes an HQ table: a JSON array of rows shaped like the resource's DTO.
    public void Hq(string resource, object rows)
    {
        var file = Path.Combine(HqData, resource + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(rows));
    }

    // The rows that the store posted to HQ under the resource.
    public JsonArray Posted(string resource)
    {
        var file = Path.Combine(HqData, resource + ".json");
        return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsArray() : new JsonArray();
    }

    public void Dispose()
    {
        if (hq != null && !hq.HasExited) hq.Kill();
        hq?.Dispose();
        // Pooled connections still hold pos.db open, and clearing the pools releases them before
        // the folder is deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(WorkDir, true);
        Directory.Delete(HqData, true);
    }
}
