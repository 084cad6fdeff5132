// Stand-in for the head office (HQ) Sync Web API, which cannot be had on these machines.
// Start: dotnet HqStandIn.dll --urls http://127.0.0.1:5080 --data FOLDER
// HQ's tables are JSON files in FOLDER, one per resource path under /api/ (Products.json,
// Movements/ExternalMovements.json, ...), each an array of objects shaped like the resource's DTO.
// A companyId parameter keeps the rows of that CompanyId and those with none.
// POST adds the body to the resource's file, so what a store sent can be read back.
using System.Globalization;
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
var data = Path.GetFullPath(app.Configuration["data"] ?? "hq-data");
Directory.CreateDirectory(data);

string FileOf(string resource) => Path.Combine(data, resource.Trim('/') + ".json");

JsonArray Rows(string resource) =>
    File.Exists(FileOf(resource)) ? (JsonArray)JsonNode.Parse(File.ReadAllText(FileOf(resource)))! : new JsonArray();

DateTime? TimeOf(JsonNode? row, string name) =>
    row?[name] is JsonNode value ? DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : null;

app.MapGet("/api/{**resource}", (string resource, HttpRequest request) =>
{
    resource = resource.Trim('/');
    if (resource == "Server/Time")
    {
        return Results.Json(DateTime.Now);
    }
    if (resource == "TableUpdates")
    {
        return Results.Json(Directory.GetFiles(data, "*.json", SearchOption.AllDirectories).Select(file => new
        {
            TableName = Path.GetRelativePath(data, file)[..^".json".Length].Replace('\\', '/'),
            LastUpdateTime = File.GetLastWriteTime(file)
        }));
    }
    var parts = resource.Split('/');
    if (parts.Length == 2 && parts[1] == "Ids")
    {
        var key = parts[0].TrimEnd('s') + "Id";
        return Results.Json(Rows(parts[0]).Select(row => row![key]!.GetValue<int>()));
    }
    IEnumerable<JsonNode?> rows = Rows(resource);
    if (parts.Length == 2 && int.TryParse(parts[1], out var parentId) && !File.Exists(FileOf(resource)))
    {
        // PriceListDetails/7 holds the rows of PriceListDetails.json whose PriceListId is 7.
        var key = parts[0].Replace("Details", "") + "Id";
        rows = Rows(parts[0]).Where(row => row![key]?.GetValue<int>() == parentId);
    }
    var since = request.Query["lastUpdateTime"].FirstOrDefault() ?? request.Query["modifytime"].FirstOrDefault();
    if (since != null)
    {
        var after = DateTime.Parse(since, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        rows = rows.Where(row => (TimeOf(row, "ModifyTime") ?? TimeOf(row, "LastUpdateTime") ?? DateTime.MaxValue) > after);
    }
    if (request.Query["companyId"].FirstOrDefault() is string companyId)
    {
        rows = rows.Where(row => row?["CompanyId"] is not JsonNode company || company.ToString() == companyId);
    }
    if (int.TryParse(request.Query["skip"], out var skip))
    {
        rows = rows.Skip(skip);
    }
    if (int.TryParse(request.Query["top"], out var top))
    {
        rows = rows.Take(top);
    }
    return Results.Json(new JsonArray(rows.Select(row => row?.DeepClone()).ToArray()));
});

app.MapPost("/api/{**resource}", async (string resource, HttpRequest request) =>
{
    var rows = Rows(resource);
    rows.Add(await JsonNode.ParseAsync(request.Body));
    Directory.CreateDirectory(Path.GetDirectoryName(FileOf(resource))!);
    File.WriteAllText(FileOf(resource), rows.ToJsonString());
    return Results.Ok();
});

app.Run();
