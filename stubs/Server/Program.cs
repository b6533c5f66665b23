// Stands in for the ParkingGIS REST server: an ASP.NET Core minimal API on the loopback address given by
// --urls, serving the calls of ../../../shared/DESIGN.md ("The stub server"). State is kept in memory, loaded
// at start from data/seed.json; data/SignsData209261.db is the sign catalogue it serves.
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Data.Sqlite;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);

// data/ is copied next to Server.dll; the project folder's own data/ is the fallback.
var dataDir = new[] { AppContext.BaseDirectory, builder.Environment.ContentRootPath }
    .Select(root => Path.Combine(root, "data"))
    .FirstOrDefault(dir => File.Exists(Path.Combine(dir, "seed.json")))
    ?? throw new FileNotFoundException("data/seed.json not found next to Server.dll or in the content root");
var signsDb = Path.Combine(dataDir, "SignsData209261.db");
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(dataDir, "seed.json")), JsonSerializerOptions.Web)!;
var store = new Store(seed);

// A fixed key, so a token stays valid when the server restarts (the client's offline replay resends with it).
var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("ParkingGIS stub server signing key - not a secret"));
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
{
    o.MapInboundClaims = false;
    o.TokenValidationParameters = new TokenValidationParameters
    {
        ValidateIssuer = false,
        ValidateAudience = false,
        IssuerSigningKey = key,
        NameClaimType = "name",
        RoleClaimType = "role",
    };
});
builder.Services.AddAuthorization(o => o.FallbackPolicy = o.DefaultPolicy);

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();

app.MapPost("api/Auth/login", (LoginRequest login) =>
{
    var user = store.Users.Find(u => string.Equals(u.Username, login.Username, StringComparison.OrdinalIgnoreCase)
                                     && u.Password == login.Password);
    if (user is null) return Results.Unauthorized();
    var claims = new List<Claim> { new("sub", user.Id.ToString()), new("name", user.Username) };
    claims.AddRange(user.Roles.Select(role => new Claim("role", role)));
    if (user.Roles.Contains("admin")) claims.Add(new Claim("admin", "true"));
    var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Subject = new ClaimsIdentity(claims),
        Expires = DateTime.UtcNow.AddDays(30),
        SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256),
    });
    return Results.Ok(new { token });
}).AllowAnonymous();

app.MapGet("download/SignsData209261.db", () => Results.File(signsDb, "application/octet-stream", "SignsData209261.db"))
    .AllowAnonymous();

app.MapGet("api/Municipalities/user/{userId:guid}", (Guid userId) =>
{
    var ids = store.Users.Find(u => u.Id == userId)?.Municipalities ?? new();
    return Results.Ok(store.Municipalities.Where(m => ids.Contains(m.Id)));
});

app.MapGet("api/Poles/area/{areaId:guid}", (Guid areaId) => Results.Ok(store.PolesOfArea(areaId)));
app.MapGet("api/Poles/{id:guid}", (Guid id) => store.FindPole(id) is { } pole ? Results.Ok(pole) : Results.NotFound());
app.MapPost("api/Poles", (Pole pole, ClaimsPrincipal user) => Results.Ok(store.CreatePole(pole, user.Identity?.Name)));
app.MapPatch("api/Poles", (Pole pole, ClaimsPrincipal user) =>
    store.UpdatePole(pole, user.Identity?.Name) is { } updated ? Results.Ok(updated) : Results.NotFound());
app.MapDelete("api/Poles/{id:guid}", (Guid id, ClaimsPrincipal user) =>
    store.DeletePole(id, user.Identity?.Name) ? Results.Ok() : Results.NotFound());
app.MapGet("api/Poles/signs/{signId:guid}/history", (Guid signId) => Results.Ok(store.History(signId)));

app.MapGet("api/Lines/area/{areaId:guid}", (Guid areaId) => Results.Ok(store.LinesOfArea(areaId)));
app.MapGet("api/Lines/point", (double lat, double lng, string? front) =>
{
    var atStart = front == "1" || string.Equals(front, "true", StringComparison.OrdinalIgnoreCase);
    return store.LineAt(lat, lng, atStart) is { } line ? Results.Ok(line) : Results.NoContent();
});
app.MapGet("api/Lines/{id:guid}", (Guid id) => store.FindLine(id) is { } line ? Results.Ok(line) : Results.NotFound());
app.MapPost("api/Lines", (Line line, ClaimsPrincipal user) => Results.Ok(store.CreateLine(line, user.Identity?.Name)));
app.MapPatch("api/Lines", (Line line, ClaimsPrincipal user) =>
    store.UpdateLine(line, user.Identity?.Name) is { } updated ? Results.Ok(updated) : Results.NotFound());
app.MapDelete("api/Lines/{id:guid}", (Guid id, ClaimsPrincipal user) =>
    store.DeleteLine(id, user.Identity?.Name) ? Results.Ok() : Results.NotFound());
app.MapGet("api/Lines/{id:guid}/history", (Guid id) => Results.Ok(store.History(id)));

// The Version of row 1 of dbase_config in the catalogue served for download, read at each request.
app.MapGet("api/ServerDbVersion/GetVersionDb", () =>
{
    using var connection = new SqliteConnection($"Data Source={signsDb};Mode=ReadOnly;Pooling=False");
    connection.Open();
    using var command = connection.CreateCommand();
    command.CommandText = "SELECT Version FROM dbase_config WHERE Id = 1";
    return Results.Ok(Convert.ToInt32(command.ExecuteScalar()));
});
app.MapGet("api/ServerDbVersion/GetVersionApp", () => Results.Ok(store.AppVersion));
app.MapPatch("api/ServerDbVersion/GetVersionApp", (int[] version) =>
{
    store.AppVersion = version;
    return Results.Ok(version);
});

app.Run();
