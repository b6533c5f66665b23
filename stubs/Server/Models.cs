// The JSON shapes of the stub server and seed.json. Pole, Sign and Line are the app's own shared models
// (src/Common/Models), compiled in here too; JSON uses the web defaults (camelCase).

public record HistoryEntry(DateTime ModifiedAt, string? ModifiedBy, int Condition);

public record LoginRequest(string? Username, string? Password);

public record Municipality(Guid Id, string Name, string BorderPoints);

public record User(Guid Id, string Username, string Password, List<string> Roles, List<Guid> Municipalities);

public record Seed(List<User> Users, List<Municipality> Municipalities, int[] AppVersion, List<Pole>? Poles, List<Line>? Lines);
