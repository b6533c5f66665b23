// The stub server's in-memory state and the update rules of DESIGN.md. One lock guards it all;
// published sign lists are replaced, never changed in place, so answers can be serialised outside it.
public class Store
{
    private readonly object gate = new();
    private readonly List<Pole> poles = new();
    private readonly List<Line> lines = new();
    private readonly Dictionary<Guid, List<HistoryEntry>> history = new();
    public List<User> Users { get; }
    public List<Municipality> Municipalities { get; }
    public int[] AppVersion { get; set; }

    public Store(Seed seed)
    {
        Users = seed.Users;
        Municipalities = seed.Municipalities;
        AppVersion = seed.AppVersion;
        foreach (var pole in seed.Poles ?? new()) CreatePole(pole, pole.CreatedBy);
        foreach (var line in seed.Lines ?? new()) CreateLine(line, line.CreatedBy);
    }

    private void AddHistory(Guid id, DateTime at, string? by, int condition)
    {
        if (!history.TryGetValue(id, out var list)) history[id] = list = new();
        list.Add(new HistoryEntry(at, by, condition));
    }

    // A sign saved with its pole: an Id if it has none, the pole's stamp where it brings none, a history entry.
    private void StampSign(Sign sign, Guid poleId, DateTime at, string? by)
    {
        if (sign.Id == Guid.Empty) sign.Id = Guid.NewGuid();
        sign.PoleId = poleId;
        sign.ModifiedAt ??= at;
        sign.ModifiedBy ??= by;
        AddHistory(sign.Id, sign.ModifiedAt.Value, sign.ModifiedBy, sign.Condition);
    }

    public List<HistoryEntry> History(Guid id)
    {
        lock (gate) return history.TryGetValue(id, out var list) ? list.ToList() : new();
    }

    public List<Pole> PolesOfArea(Guid areaId)
    {
        lock (gate) return poles.Where(p => p.AreaCodeId == areaId).ToList();
    }

    public Pole? FindPole(Guid id)
    {
        lock (gate) return poles.Find(p => p.Id == id);
    }

    public Pole CreatePole(Pole pole, string? user)
    {
        lock (gate)
        {
            if (pole.Id == Guid.Empty) pole.Id = Guid.NewGuid();
            pole.CreatedAt ??= DateTime.UtcNow;
            pole.CreatedBy ??= user;
            var at = pole.ModifiedAt ?? pole.CreatedAt.Value;
            var by = pole.ModifiedBy ?? pole.CreatedBy;
            foreach (var sign in pole.Signs ??= new())
            {
                StampSign(sign, pole.Id, at, by);
            }
            poles.RemoveAll(p => p.Id == pole.Id);
            poles.Add(pole);
            return pole;
        }
    }

    // Coordinates (both not 0) make a move; otherwise the body's signs replace the pole's and its condition is set.
    public Pole? UpdatePole(Pole body, string? user)
    {
        lock (gate)
        {
            var pole = poles.Find(p => p.Id == body.Id);
            if (pole is null) return null;
            var at = body.ModifiedAt ?? DateTime.UtcNow;
            var by = body.ModifiedBy ?? user;
            pole.ModifiedAt = at;
            pole.ModifiedBy = by;
            if (body.Latitude != 0 && body.Longitude != 0)
            {
                pole.Latitude = body.Latitude;
                pole.Longitude = body.Longitude;
                return pole;
            }
            pole.Condition = body.Condition;
            if (body.Signs is null) return pole;
            var old = pole.Signs;
            foreach (var sign in body.Signs)
            {
                var same = old.Find(o => o.SignCode == sign.SignCode && o.Position == sign.Position);
                if (same != null) sign.Id = same.Id;
                StampSign(sign, pole.Id, at, by);
            }
            pole.Signs = body.Signs;
            return pole;
        }
    }

    public bool DeletePole(Guid id, string? user)
    {
        lock (gate)
        {
            var pole = poles.Find(p => p.Id == id);
            if (pole is null) return false;
            pole.Condition = -2;
            pole.ModifiedAt = DateTime.UtcNow;
            pole.ModifiedBy = user;
            foreach (var sign in pole.Signs)
            {
                sign.Condition = -2;
                sign.ModifiedAt = pole.ModifiedAt;
                sign.ModifiedBy = user;
            }
            return true;
        }
    }

    public List<Line> LinesOfArea(Guid areaId)
    {
        lock (gate) return lines.Where(l => l.AreaCodeId == areaId).ToList();
    }

    public Line? FindLine(Guid id)
    {
        lock (gate) return lines.Find(l => l.Id == id);
    }

    // A live line whose start (front) or end lies at the point.
    public Line? LineAt(double lat, double lng, bool front)
    {
        static bool Near(double a, double b) => Math.Abs(a - b) < 1e-9;
        lock (gate)
            return lines.Find(l => l.Condition != -2 && (front
                ? Near(l.StartLatitude, lat) && Near(l.StartLongitude, lng)
                : Near(l.EndLatitude, lat) && Near(l.EndLongitude, lng)));
    }

    public Line CreateLine(Line line, string? user)
    {
        lock (gate)
        {
            if (line.Id == Guid.Empty) line.Id = Guid.NewGuid();
            line.CreatedAt ??= DateTime.UtcNow;
            line.CreatedBy ??= user;
            AddHistory(line.Id, line.ModifiedAt ?? line.CreatedAt.Value, line.ModifiedBy ?? line.CreatedBy, line.Condition);
            lines.RemoveAll(l => l.Id == line.Id);
            lines.Add(line);
            return line;
        }
    }

    // Coordinates (all four not 0) change only the coordinates; otherwise type, colour, property and condition.
    public Line? UpdateLine(Line body, string? user)
    {
        lock (gate)
        {
            var line = lines.Find(l => l.Id == body.Id);
            if (line is null) return null;
            line.ModifiedAt = body.ModifiedAt ?? DateTime.UtcNow;
            line.ModifiedBy = body.ModifiedBy ?? user;
            if (body.StartLatitude != 0 && body.StartLongitude != 0 && body.EndLatitude != 0 && body.EndLongitude != 0)
            {
                line.StartLatitude = body.StartLatitude;
                line.StartLongitude = body.StartLongitude;
                line.EndLatitude = body.EndLatitude;
                line.EndLongitude = body.EndLongitude;
            }
            else
            {
                line.LineType = body.LineType;
                line.LineColor = body.LineColor ?? line.LineColor;
                line.LineProperty = body.LineProperty;
                line.Condition = body.Condition;
            }
            AddHistory(line.Id, line.ModifiedAt.Value, line.ModifiedBy, line.Condition);
            return line;
        }
    }

    public bool DeleteLine(Guid id, string? user)
    {
        lock (gate)
        {
            var line = lines.Find(l => l.Id == id);
            if (line is null) return false;
            line.Condition = -2;
            line.ModifiedAt = DateTime.UtcNow;
            line.ModifiedBy = user;
            return true;
        }
    }
}
