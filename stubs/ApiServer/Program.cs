// Replacement for the company's REST API, which cannot be had here: an ASP.NET Core minimal API
// that listens where --urls says (127.0.0.1) and keeps its data in memory for its life, loaded
// from a seed JSON file (setting Seed, default seed.json beside it). Every call but login needs
// the bearer token of an unexpired login (setting TokenSeconds, default 3600). Procedure
// documents are listed from S3 under <S3Environment>/comun/procedimientos/<tipo>/ (setting
// S3Environment, default desa, the environment of @LOCAL), reached through the AWS SDK's own
// settings. Every write prints one line: its call, the record's id and any image's size.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
var app = builder.Build();

JsonObject db = JsonNode.Parse(File.ReadAllText(app.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json")))!.AsObject();
TimeSpan tokenLifetime = TimeSpan.FromSeconds(app.Configuration.GetValue("TokenSeconds", 3600.0));
string s3Environment = app.Configuration["S3Environment"] ?? "desa";
string bucket = app.Configuration["Bucket"] ?? "app-storage-example";
var s3 = new Lazy<AmazonS3Client>(() => new AmazonS3Client(RegionEndpoint.EUWest3));
var tokens = new ConcurrentDictionary<string, DateTime>();
var gate = new SemaphoreSlim(1);

app.Use(async (context, next) =>
{
    string authorization = context.Request.Headers.Authorization.ToString();
    if (!context.Request.Path.StartsWithSegments("/api/login/v2/authenticate")
        && !(authorization.StartsWith("Bearer ") && tokens.TryGetValue(authorization[7..], out DateTime validTo) && validTo > DateTime.UtcNow))
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await gate.WaitAsync();
    try { await next(); }
    finally { gate.Release(); }
});

var api = app.MapGroup("/api");

// ---- login and version ----

api.MapPost("login/v2/authenticate", (JsonObject login) =>
{
    JsonObject? user = Rows("usuarios").FirstOrDefault(u =>
        string.Equals((string?)u["Username"], (string?)login["Username"], StringComparison.OrdinalIgnoreCase)
        && (string?)login["Password"] == "APP-GF-" + (string?)u["Codigo_usuario"]);
    if (user == null)
        return Results.Unauthorized();
    string token = Guid.NewGuid().ToString("N");
    DateTime from = DateTime.UtcNow;
    tokens[token] = from + tokenLifetime;
    return Json(new JsonObject { ["UsuarioV2"] = user.DeepClone(), ["Token"] = token, ["TokenValidFrom"] = from, ["TokenValidTo"] = from + tokenLifetime });
});

api.MapGet("miscelanea/v2/version-check", (string application, string version) =>
    Json(db["versiones"]?[application]?.AsArray().Any(allowed => (string?)allowed == version) == true));

// ---- vehicles and breakdowns ----

api.MapPost("vehiculo/v2/list", (JsonObject request) =>
    List(Sort(Rows("vehiculos").Where(v => Anulado(v, request["Vehiculo"]?["Anulado"])), request)));

api.MapGet("km-registro/v2/list", (int id) =>
    List(Rows("km-registros").Where(k => (int?)k["Id_veh"] == id).OrderByDescending(k => Moment(k["Fecha"], k["Hora"]))));

api.MapGet("averia/v2/count-pending", (int id) =>
    Json(Rows("averias").Count(a => (int?)a["Id_con"] == id && (string?)a["Estado"] == "3")));

api.MapPost("averia/v2/list-with-revision", (JsonObject request) =>
    List(Sort(Rows("averias").Where(a => Same(a, request["Averia"], "Id_con", "Estado")), request)));

api.MapPost("averia/v2/list", (JsonObject request) =>
{
    DateTime? from = Moment(request["Fecha_entrada1"]), to = Moment(request["Fecha_entrada2"]);
    return List(Sort(Rows("averias").Where(a => Same(a, request["Averia"], "Id_con", "Id_veh")
        && (from == null || Moment(a["Fecha_entrada"]) >= from) && (to == null || Moment(a["Fecha_entrada"]) <= to)), request));
});

api.MapPost("averia/v2/insert", (HttpContext context, JsonObject averia) => Json(Insert(context, "averias", averia)));

api.MapPost("averia-foto/v2/insert", (HttpContext context, JsonObject fotos) =>
    Json(Insert(context, "averia-fotos", fotos, "ConductorFoto1", "ConductorFoto2", "ConductorFoto3", "ConductorFoto4")));

api.MapPut("averia/v2/finalizar", (HttpContext context, JsonObject averia) =>
    Updated(Update(context, "averias", averia, "Id", new[] { "Estado", "Firma_con", "Fecha_entrega", "Hora_entrega" }, "Firma_con")));

api.MapPost("averia-categoria/v2/list", (JsonObject request) =>
    List(Sort(Rows("averia-categorias").Where(c => Anulado(c, request["AveriaCategoria"]?["Anulado"])), request)));

// ---- circulars ----

api.MapGet("legales-circular-envio/v2/count-pending", (int id) =>
    Json(Rows("circular-envios").Count(e => (int?)e["Id_usu"] == id && (int?)e["Firmado"] == 0)));

api.MapPost("legales-circular-envio/v2/list", (JsonObject request) =>
    List(Sort(Rows("circular-envios").Where(e => Same(e, request["LegalesCircularEnvio"], "Id_usu", "Firmado")), request)));

api.MapGet("legales-circular/v2/by-id", (int id) => Json(Rows("circulares").FirstOrDefault(c => (int?)c["Id"] == id)?.DeepClone()));

api.MapPut("legales-circular-envio/v2/update", (HttpContext context, JsonObject envio) =>
    Updated(Update(context, "circular-envios", envio, "Id", new[] { "Firmado", "Firma", "Fecha_firma", "Hora_firma" }, "Firma")));

// ---- protective equipment and incidents ----

api.MapGet("epi-entrega/v2/count-pending", (int id) =>
    Json(Rows("epi-entregas").Count(e => (int?)e["Id_usu"] == id && (string?)e["Estado"] == "2")));

api.MapPost("epi-entrega/v2/list-with-html", (JsonObject request) =>
    List(Sort(Rows("epi-entregas").Where(e => Same(e, request["Entrega"], "Id_usu", "Estado")), request)
        .Select(e => WithHtml(e, $"<h3>Entrega de EPIs Nº {e["Id"]}</h3><p>Fecha: {Html(e["Fecha_firma"])}</p>"
            + $"<p>Artículos: {Html(string.Join(", ", e["ArticulosId"]?.AsArray() ?? new JsonArray()))}</p><p>Observaciones: {Html(e["Observaciones"])}</p>"))));

api.MapPut("epi-entrega/v2/update-from-app", (HttpContext context, JsonObject entrega) =>
    Updated(Update(context, "epi-entregas", entrega, "Id", new[] { "Estado", "Firma", "Fecha_firma" }, "Firma")));

api.MapPost("cuaderno-incidencia/v2/list-with-html", (JsonObject request) =>
    List(Sort(Rows("cuaderno-incidencias").Where(i => Eq(i["Usu2"]?["Id"], request["CuadernoIncidencia"]?["Usu2"]?["Id"])
            && Same(i, request["CuadernoIncidencia"], "AvisoFirma")), request, "Id_incidencia")
        .Select(i => WithHtml(i, $"<h3>Incidencia Nº {i["Id_incidencia"]}</h3><p>Fecha: {Html(i["Fecha"])}</p><p>Expediente: {Html(i["Expediente"])}</p>"
            + $"<p>Tipo: {Html(i["TipoIncidencia"]?["Descripcion"])}</p><p>{Html(i["Observaciones1"])}</p><p>{Html(i["Observaciones2"])}</p>"))));

api.MapPut("cuaderno-incidencia/v2/update-from-app", (HttpContext context, JsonObject incidencia) =>
{
    // Paso 99 is the app's mark of a signature: the step goes back to the one it was on.
    JsonObject? row = Update(context, "cuaderno-incidencias", incidencia, "Id_incidencia", new[] { "Firma", "Fecha", "AvisoFirma" }, "Firma");
    if (row != null)
        row["Paso"] = ((int?)incidencia["Paso"] == 99 ? incidencia["UltimoPaso"] : incidencia["Paso"])?.DeepClone();
    return Updated(row);
});

// ---- occupational risk texts ----

api.MapGet("legales-riesgo-firma/v2/last", (int id) => Json(Newest(Rows("riesgo-firmas").Where(f => (int?)f["Id_usu"] == id))));

api.MapGet("legales-riesgo-firma/v2/last-by-rol", (int id, string rol) =>
    Json(Newest(Rows("riesgo-firmas").Where(f => (int?)f["Id_usu"] == id && (string?)f["Rol"] == rol))));

api.MapGet("legales-riesgo-texto/v2/by-id", (int id) => Json(Rows("riesgo-textos").FirstOrDefault(t => (int?)t["Id"] == id)?.DeepClone()));

api.MapGet("legales-riesgo-texto/v2/activo-by-num", (int id, string rol) =>
    Json(Rows("riesgo-textos").FirstOrDefault(t => (int?)t["Num_Texto"] == id && (string?)t["Rol"] == rol && (int?)t["Activo"] == 1)?.DeepClone()));

api.MapPost("legales-riesgo-firma/v2/insert", (HttpContext context, JsonObject firma) => Json(Insert(context, "riesgo-firmas", firma, "Firma_con")));

// ---- procedures, video checks and log ----

api.MapGet("procedimientos/v2/list", async (string tipo) =>
{
    string prefix = $"{s3Environment}/comun/procedimientos/{tipo}/";
    ListObjectsV2Response listing = await s3.Value.ListObjectsV2Async(new ListObjectsV2Request { BucketName = bucket, Prefix = prefix });
    return List((listing.S3Objects ?? new List<S3Object>()).Where(o => !o.Key.EndsWith("/")).Select(o =>
        new JsonObject { ["Filename"] = o.Key[prefix.Length..], ["Extension"] = Path.GetExtension(o.Key), ["Length"] = o.Size }));
});

api.MapGet("video-check-vehiculo/v2/active", (int id_con, int id_veh) =>
    Json(Newest(Rows("video-checks").Where(v => (int?)v["Id_usu"] == id_con && (int?)v["Id_veh"] == id_veh && (int?)v["Paso"] != 3))));

api.MapPut("video-check-vehiculo/v2/update", (HttpContext context, JsonObject check) =>
    Updated(Update(context, "video-checks", check, "Id",
        new[] { "Paso", "Fecha_inicio", "Fecha_fin", "Ok01", "Ok02", "Ok03", "Ok04", "Ok05", "Ok06", "Comentario" })));

api.MapPost("log/v2/insert", (HttpContext context, JsonObject log) =>
{
    Console.WriteLine($"log: {log["Origen"]}: {log["Error"]}");
    return Json(Insert(context, "logs", log));
});

app.Run();

// ---- helpers ----

IEnumerable<JsonObject> Rows(string table) => ((JsonArray)(db[table] ??= new JsonArray())).Select(row => row!.AsObject());

int Insert(HttpContext context, string table, JsonObject row, params string[] imageFields)
{
    int id = Rows(table).Select(r => (int)r["Id"]!).DefaultIfEmpty().Max() + 1;
    row["Id"] = id;
    ((JsonArray)db[table]!).Add(row);
    Wrote(context, id, row, imageFields);
    return id;
}

/// <summary>Stores the given fields of the record with the same id; null when there is none.</summary>
JsonObject? Update(HttpContext context, string table, JsonObject changes, string idField, string[] fields, params string[] imageFields)
{
    JsonObject? row = Rows(table).FirstOrDefault(r => Eq(r[idField], changes[idField]));
    if (row == null)
        return null;
    foreach (string field in fields)
        row[field] = changes[field]?.DeepClone();
    Wrote(context, row[idField], row, imageFields);
    return row;
}

static IResult Updated(JsonObject? row) => row == null ? Results.NotFound() : List(new[] { row });

static void Wrote(HttpContext context, JsonNode? id, JsonObject row, string[] imageFields)
{
    byte[][] images = imageFields.Select(f => (string?)row[f]).Where(i => !string.IsNullOrEmpty(i)).Select(i => Convert.FromBase64String(i!)).ToArray();
    string kinds = string.Join(",", images.Select(i => i.Length > 1 && i[0] == 0xFF && i[1] == 0xD8 ? "jpeg" : i.Length > 1 && i[0] == 0x89 && i[1] == 'P' ? "png" : "other"));
    Console.WriteLine($"{context.Request.Method} {context.Request.Path.Value![5..]} id={id}"
        + (imageFields.Length > 0 ? $" image={images.Sum(i => i.Length)} bytes ({(kinds.Length > 0 ? kinds : "none")})" : ""));
}

static IResult Json(JsonNode? node) => Results.Content(node?.ToJsonString() ?? "null", "application/json");

static IResult List(IEnumerable<JsonObject> rows) => Json(new JsonArray(rows.Select(r => r.DeepClone()).ToArray()));

static JsonObject WithHtml(JsonObject row, string html)
{
    JsonObject copy = row.DeepClone().AsObject();
    copy["HtmlText"] = html;
    return copy;
}

static string Html(JsonNode? value) => WebUtility.HtmlEncode(value?.ToString() ?? string.Empty);

static JsonNode? Newest(IEnumerable<JsonObject> rows) => rows.OrderByDescending(r => (int)r["Id"]!).FirstOrDefault()?.DeepClone();

static bool Eq(JsonNode? a, JsonNode? b) => a?.ToString() == b?.ToString();

/// <summary>The row has the filter's value in each of those fields.</summary>
static bool Same(JsonObject row, JsonNode? filter, params string[] fields) => fields.All(f => Eq(row[f], filter?[f]));

/// <summary>Anulado 0 or 1 filters; 2 means either.</summary>
static bool Anulado(JsonObject row, JsonNode? wanted) => (int?)wanted == 2 || Eq(row["Anulado"], wanted);

/// <summary>A dd/MM/yyyy date, with an HH:mm:ss time when given; null when there is none.</summary>
static DateTime? Moment(JsonNode? date, JsonNode? time = null) =>
    DateTime.TryParseExact($"{date} {time ?? "00:00:00"}", "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime moment) ? moment : null;

/// <summary>By the request's OrderBy: a column (ID is the table's id) and DESC when given.</summary>
static IEnumerable<JsonObject> Sort(IEnumerable<JsonObject> rows, JsonObject request, string idField = "Id")
{
    string[] words = ((string?)request["OrderBy"] ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        return rows;
    string column = words[0].Equals("ID", StringComparison.OrdinalIgnoreCase) ? idField : words[0];
    Func<JsonObject, JsonNode?> key = row => row.FirstOrDefault(p => p.Key.Equals(column, StringComparison.OrdinalIgnoreCase)).Value;
    var comparer = Comparer<JsonNode?>.Create((a, b) => decimal.TryParse(a?.ToString(), out decimal x) && decimal.TryParse(b?.ToString(), out decimal y)
        ? x.CompareTo(y) : string.CompareOrdinal(a?.ToString(), b?.ToString()));
    return words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer);
}
