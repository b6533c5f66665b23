// The JSON shapes of the stub server: the client's models (web defaults, camelCase) and seed.json.

public class Pole
{
    public Guid Id { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public Guid AreaCodeId { get; set; }
    public int Condition { get; set; }
    public List<Sign> Signs { get; set; } = new();
    public DateTime? CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public string? ModifiedBy { get; set; }
}

public class Sign
{
    public Guid Id { get; set; }
    public Guid PoleId { get; set; }
    public string SignCode { get; set; } = "";
    public int Position { get; set; }
    public int Condition { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public string? ModifiedBy { get; set; }
}

public class Line
{
    public Guid Id { get; set; }
    public double StartLatitude { get; set; }
    public double StartLongitude { get; set; }
    public double EndLatitude { get; set; }
    public double EndLongitude { get; set; }
    public int LineType { get; set; }
    public string? LineColor { get; set; }
    public int LineProperty { get; set; }
    public int Condition { get; set; }
    public Guid AreaCodeId { get; set; }
    public DateTime? CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public string? ModifiedBy { get; set; }
}

public record HistoryEntry(DateTime ModifiedAt, string? ModifiedBy, int Condition);

public record LoginRequest(string? Username, string? Password);

public record Municipality(Guid Id, string Name, string BorderPoints);

public record User(Guid Id, string Username, string Password, List<string> Roles, List<Guid> Municipalities);

public record Seed(List<User> Users, List<Municipality> Municipalities, int[] AppVersion, List<Pole>? Poles, List<Line>? Lines);
