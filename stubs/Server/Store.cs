// Stands in for the app's web API: the catalogue, the users' state and the answers computed from them.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// Loads a catalogue from JSON and keeps per-user state that is written back to a JSON file, and
/// derives the API's answers from the two. Load fills Cat and S. Auth and Issue map bearer tokens
/// to users, and both first run the pending import for that user. Visible, Chart and CreatePlaylist
/// build releases, festival charts and a playlist from the user's artists that are not flagged
/// deleted. Catalogue dates are stored as day offsets and turned into dates relative to Today.
/// State changes set Dirty, and Save writes a temporary file, moves it over the state file and
/// clears Dirty.
/// </summary>
public class Festival
{
    public int FestivalId { get; set; }
    public int FesticketId { get; set; }
    public string Name { get; set; }
    public string Slug { get; set; }
    public string Edition { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string Status { get; set; }
    public string Website { get; set; }
    public string Baseline { get; set; }
    public string Logo { get; set; }
    public string CardImage { get; set; }
    public string BackgroundPicture { get; set; }
    public string LocationName { get; set; }
    public string LocationInfo { get; set; }
    public string Latitude { get; set; }
    public string Longitude { get; set; }
    public string Address { get; set; }
    public string City { get; set; }
    public string Postcode { get; set; }
    public string Country { get; set; }
    public string Url { get; set; }
    public string PackagesUrl { get; set; }
    public bool StoreAvailable { get; set; }
    public DateTime DateAdded { get; set; }
    public bool DeleteFlag { get; set; }
}

public record LineupEntry(string Artist, int? Day);
public record CatFestival(Festival Festival, int StartDay, int Days, int AddedDay, List<LineupEntry> Lineup);
public record CatArtist(int Id, string Pid, string Name, int Followers);
public record CatRelease(int Id, string Pid, string Artist, string Type, string Title, string Note, int Day, List<string> Tracks);
public record Catalogue(string Markets, List<string> ProviderFollows, List<string> SavedTrackArtists, List<CatArtist> Artists, List<CatRelease> Releases, List<CatFestival> Festivals);
public record ArtistOut(int ArtistId, string Name, string Image, string SpotifyId, DateTime? FestivalStageDate);
public record ChartEntry(Festival Festival, List<ArtistOut> Headliners, List<ArtistOut> StageArtists, int ArtistCount);
public record RefreshTokenRequest(string UserName, string ExternalRefreshToken);
public record NewUserRequest(string UserName, string ExternalAccessToken);
public record ArtistKey(string ProviderArtistId);

public class CleanUpPlaylistOption
{
    public bool Active { get; set; } = true;
    public int PeriodValue { get; set; }
    public string PeriodType { get; set; } = "w";
}

public class UserConfig
{
    public bool? NewUser { get; set; }
    public bool? AddToPlaylist { get; set; } = false;
    public bool SearchSavedTracks { get; set; }
    public bool FollowAddedArtists { get; set; }
    public CleanUpPlaylistOption CleanUpPlaylist { get; set; } = new();
}

public class NotificationSettings
{
    public bool NewReleases { get; set; } = true;
    public bool UpcomingReleases { get; set; } = true;
    public bool Festivals { get; set; } = true;
    public bool General { get; set; } = true;
}

public class ReleaseSettings
{
    public bool Singles { get; set; } = true;
    public bool Albums { get; set; } = true;
    public bool Compilations { get; set; } = true;
    public List<string> Filters { get; set; } = new();
}

public class PlaylistInfo
{
    public string ProviderId { get; set; }
    public string Name { get; set; }
    public DateTime? DateCreated { get; set; }
    public int NumberOfTracks { get; set; }
    public bool Exists { get; set; }
}

public class UserArtist
{
    public string Pid { get; set; }
    public bool DeleteFlag { get; set; }
}

public class User
{
    public string Ext { get; set; }
    public string UserName { get; set; }
    public string Refresh { get; set; }
    public bool Granted { get; set; }
    public DateTime? ImportAt { get; set; }
    public UserConfig Config { get; set; } = new();
    public NotificationSettings Notifications { get; set; } = new();
    public ReleaseSettings ReleaseSettings { get; set; } = new();
    public PlaylistInfo Playlist { get; set; } = new();
    public List<UserArtist> Artists { get; set; } = new();
    public List<string> Follows { get; set; } = new();
    public List<JsonObject> Feedback { get; set; } = new();
    public List<JsonObject> DeleteRequests { get; set; } = new();
}

public class Grant
{
    public string User { get; set; }
    public string Refresh { get; set; }
    public bool Extra { get; set; }
}

public class Access
{
    public string User { get; set; }
    public DateTime Expires { get; set; }
}

public class Registration
{
    public string User { get; set; }
    public string Platform { get; set; }
    public string Handle { get; set; }
    public List<string> Tags { get; set; }
}

public class State
{
    public Dictionary<string, User> Users { get; set; } = new();
    public Dictionary<string, Access> Tokens { get; set; } = new();
    public Dictionary<string, Grant> External { get; set; } = new();
    public Dictionary<string, Registration> Nh { get; set; } = new();
    public string LastUser { get; set; }
}

public static class Store
{
    public static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };
    public static Catalogue Cat;
    public static State S;
    public static string StatePath;
    public static int Lifetime;
    public static bool Dirty;
    public static string Base;

    public static DateTime Today => DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);

    public static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    public static void Load(string catalogue, string state)
    {
        Cat = JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(catalogue), Json);
        StatePath = state;
        S = File.Exists(state) ? JsonSerializer.Deserialize<State>(File.ReadAllText(state), Json) : new State();
    }

    public static void Save()
    {
        File.WriteAllText(StatePath + ".tmp", JsonSerializer.Serialize(S, Json));
        File.Move(StatePath + ".tmp", StatePath, true);
        Dirty = false;
    }

    public static async Task<T> Body<T>(HttpRequest r)
    {
        if (r.HasFormContentType)
        {
            var f = await r.ReadFormAsync();
            JsonNode n = typeof(T) == typeof(List<string>)
                ? new JsonArray(f.SelectMany(p => p.Value).Select(v => (JsonNode)JsonValue.Create(v)).ToArray())
                : new JsonObject(f.Select(p => KeyValuePair.Create(p.Key, FormValue(p.Value.ToString()))));
            return n.Deserialize<T>(Json);
        }
        try
        {
            return await JsonSerializer.DeserializeAsync<T>(r.Body, Json);
        }
        catch (JsonException)
        {
            return default;
        }
    }

    static JsonNode FormValue(string s) => bool.TryParse(s, out var b) ? JsonValue.Create(b) : int.TryParse(s, out var i) ? JsonValue.Create(i) : JsonValue.Create(s);

    public static User Auth(HttpContext c)
    {
        var h = c.Request.Headers.Authorization.ToString();
        if (!h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || !S.Tokens.TryGetValue(h[7..].Trim(), out var a)
            || a.Expires <= DateTime.UtcNow || !S.Users.TryGetValue(a.User, out var u))
        {
            return null;
        }
        CheckImport(u);
        return u;
    }

    public static User NewUser(string ext, string userName, string refresh) =>
        new User { Ext = ext, UserName = userName, Refresh = refresh, Follows = new List<string>(Cat.ProviderFollows) };

    public static object Issue(User u)
    {
        CheckImport(u);
        var now = DateTime.UtcNow;
        now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        var token = NewId();
        foreach (var old in S.Tokens.Where(t => t.Value.Expires <= now).Select(t => t.Key).ToList())
        {
            S.Tokens.Remove(old);
        }
        S.Tokens[token] = new Access { User = u.Ext, Expires = now.AddSeconds(Lifetime) };
        Dirty = true;
        return new { user_name = u.UserName, user_config = u.Config, access_token = token, token_type = "bearer", expires_in = Lifetime, issued = now, expires = now.AddSeconds(Lifetime) };
    }

    // Setup saved: once ImportAt has passed, the stand-in streaming account's artists are the user's and NewUser turns false.
    static void CheckImport(User u)
    {
        if (u.ImportAt <= DateTime.UtcNow)
        {
            Follow(u, Imported(u));
            u.Config.NewUser = false;
            u.ImportAt = null;
            if (u.Config.AddToPlaylist == true)
            {
                CreatePlaylist(u);
            }
            Dirty = true;
        }
    }

    public static IEnumerable<string> Imported(User u) => u.Config.SearchSavedTracks ? u.Follows.Union(Cat.SavedTrackArtists) : u.Follows;

    public static void Follow(User u, IEnumerable<string> pids)
    {
        foreach (var pid in pids.ToList())
        {
            var ua = u.Artists.Find(a => a.Pid == pid);
            if (ua == null)
            {
                u.Artists.Add(new UserArtist { Pid = pid });
            }
            else
            {
                ua.DeleteFlag = false;
            }
        }
    }

    public static HashSet<string> Active(User u) => u.Artists.Where(a => !a.DeleteFlag).Select(a => a.Pid).ToHashSet();

    public static CatArtist ArtistOf(string pid) => Cat.Artists.First(a => a.Pid == pid);

    public static string Image(string name) => Base + "/img/" + name + ".png";

    public static ArtistOut Out(string pid, DateTime? stage)
    {
        var a = ArtistOf(pid);
        return new ArtistOut(a.Id, a.Name, Image(a.Pid), a.Pid, stage);
    }

    // Releases of the user's active artists, past (Day <= 0) or upcoming, without the types and title filters the user turned off.
    public static List<CatRelease> Visible(User u, bool upcoming)
    {
        var act = Active(u);
        var rs = u.ReleaseSettings;
        return Cat.Releases.Where(r => act.Contains(r.Artist) && (r.Day > 0) == upcoming
            && (r.Type != "SINGLE" || rs.Singles) && (r.Type != "ALBUM" || rs.Albums) && (r.Type != "COMPILATION" || rs.Compilations)
            && !rs.Filters.Any(f => r.Title.Contains(f, StringComparison.OrdinalIgnoreCase))).ToList();
    }

    public static object ReleaseOut(CatRelease r) => new
    {
        ReleaseId = r.Id,
        ProviderReleaseId = r.Pid,
        ReleaseType = r.Type,
        ProviderArtistId = r.Artist,
        Provider = 1,
        Artist = ArtistOf(r.Artist).Name,
        r.Title,
        NumberOfTracks = r.Tracks.Count,
        Artwork = Image(r.Pid),
        AvailableMarkets = Cat.Markets,
        DateReleased = Today.AddDays(r.Day),
        DateAdded = Today.AddDays(r.Day),
        DeleteFlag = false
    };

    public static Festival Fest(CatFestival f)
    {
        var x = f.Festival;
        x.Start = Today.AddDays(f.StartDay);
        x.End = x.Start.AddDays(f.Days - 1);
        x.DateAdded = Today.AddDays(f.AddedDay);
        x.CardImage = Image("festival" + x.FestivalId);
        return x;
    }

    public static DateTime? StageDate(CatFestival f, LineupEntry l) => l.Day == null ? null : Today.AddDays(f.StartDay + l.Day.Value);

    public static List<ChartEntry> Chart(User u)
    {
        var act = Active(u);
        return Cat.Festivals.Where(f => !f.Festival.DeleteFlag).Select(f =>
        {
            var mine = f.Lineup.Where(l => act.Contains(l.Artist)).OrderBy(l => l.Day).ToList();
            var stage = f.Lineup.Any(l => l.Day != null)
                ? mine.Select(l => Out(l.Artist, StageDate(f, l))).ToList() : new List<ArtistOut>();
            return new ChartEntry(Fest(f), mine.Select(l => Out(l.Artist, null)).ToList(), stage, mine.Count);
        }).Where(e => e.ArtistCount > 0).OrderByDescending(e => e.ArtistCount).ThenBy(e => e.Festival.Start).ToList();
    }

    public static PlaylistInfo CreatePlaylist(User u)
    {
        var now = DateTime.Now;
        u.Playlist = new PlaylistInfo
        {
            ProviderId = u.Playlist.ProviderId ?? NewId(),
            Name = "New releases",
            DateCreated = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Unspecified),
            NumberOfTracks = Visible(u, false).Sum(r => r.Tracks.Count),
            Exists = true
        };
        return u.Playlist;
    }
}
