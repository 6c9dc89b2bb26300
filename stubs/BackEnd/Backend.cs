// Stand-in for TheBackend's game server SDK (namespace BackEnd): members, a game-data table and a ranking, in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BackEnd
{
    public class BackendReturnObject
    {
        readonly string _statusCode, _message;
        readonly string _inDate;
        readonly List<Dictionary<string, string>> _rows;

        internal BackendReturnObject(string statusCode, string message, string inDate = null, List<Dictionary<string, string>> rows = null)
        {
            _statusCode = statusCode;
            _message = message;
            _inDate = inDate;
            _rows = rows ?? new List<Dictionary<string, string>>();
        }

        public bool IsSuccess() => _statusCode.StartsWith("2");
        public string GetStatusCode() => _statusCode;
        public string GetMessage() => _message;
        // Insert: the inDate of the new row
        public string GetInDate() => _inDate;
        // GetRankList: one row a player, best first (nickname, score, rank)
        public List<Dictionary<string, string>> FlattenRows() => _rows;
        public override string ToString() => $"StatusCode : {_statusCode}, Message : {_message}";
    }

    public class Param
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Param Add(string key, object value)
        {
            values[key] = value;
            return this;
        }
    }

    public static class Backend
    {
        internal class User
        {
            public string password, inDate, nickname;
        }

        internal static readonly Dictionary<string, User> users = new Dictionary<string, User>();
        internal static User current;
        static int _inDates;

        public static BMember BMember { get; } = new BMember();
        public static GameData GameData { get; } = new GameData();
        public static URank URank { get; } = new URank();

        public static string UserInDate => current?.inDate ?? "";
        public static string UserNickName => current?.nickname;

        // A second call keeps the state
        public static BackendReturnObject Initialize() => Ok("200");

        internal static string NewInDate() => $"{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ}-{++_inDates}";
        internal static BackendReturnObject Ok(string code) => new BackendReturnObject(code, "Success");
        internal static BackendReturnObject NotLoggedIn() => new BackendReturnObject("401", "bad inDate, not logged in");
    }

    public class BMember
    {
        const string GuestId = "guest";

        public BackendReturnObject CustomSignUp(string id, string password)
        {
            if (Backend.users.ContainsKey(id)) return new BackendReturnObject("409", "Duplicated customId, 중복된 customId 입니다");
            Backend.users[id] = new Backend.User { password = password, inDate = Backend.NewInDate() };
            Backend.current = Backend.users[id];
            return Backend.Ok("201");
        }

        public BackendReturnObject CustomLogin(string id, string password)
        {
            if (!Backend.users.TryGetValue(id, out var user) || id == GuestId) return new BackendReturnObject("401", "bad customId, 존재하지 않는 customId 입니다");
            if (user.password != password) return new BackendReturnObject("401", "bad customPassword, 잘못된 customPassword 입니다");
            Backend.current = user;
            return Backend.Ok("200");
        }

        public BackendReturnObject GuestLogin()
        {
            if (!Backend.users.TryGetValue(GuestId, out var guest))
                Backend.users[GuestId] = guest = new Backend.User { inDate = Backend.NewInDate() };
            Backend.current = guest;
            return Backend.Ok("200");
        }

        public BackendReturnObject Logout()
        {
            Backend.current = null;
            return Backend.Ok("204");
        }

        public BackendReturnObject UpdateNickname(string nickname)
        {
            if (Backend.current == null) return Backend.NotLoggedIn();
            Backend.current.nickname = nickname;
            return Backend.Ok("204");
        }
    }

    public class GameData
    {
        internal class Row
        {
            public string owner;
            public Dictionary<string, object> values;
        }

        internal readonly Dictionary<string, Dictionary<string, Row>> tables = new Dictionary<string, Dictionary<string, Row>>();

        public BackendReturnObject Insert(string tableName, Param param)
        {
            if (Backend.current == null) return Backend.NotLoggedIn();
            if (!tables.TryGetValue(tableName, out var rows)) tables[tableName] = rows = new Dictionary<string, Row>();
            string inDate = Backend.NewInDate();
            rows[inDate] = new Row { owner = Backend.current.inDate, values = new Dictionary<string, object>(param.values) };
            return new BackendReturnObject("200", "Success", inDate);
        }
    }

    public class URank
    {
        public RankUser User { get; } = new RankUser();
    }

    public class RankUser
    {
        readonly Dictionary<string, Dictionary<Backend.User, long>> _rankings = new Dictionary<string, Dictionary<Backend.User, long>>();

        // The score is the param's value, written to the user's own row and kept on the ranking
        public BackendReturnObject UpdateUserScore(string rankUuid, string tableName, string rowInDate, Param param)
        {
            if (Backend.current == null) return Backend.NotLoggedIn();
            if (!Backend.GameData.tables.TryGetValue(tableName, out var rows) || !rows.TryGetValue(rowInDate ?? "", out var row)
                || row.owner != Backend.current.inDate)
                return new BackendReturnObject("404", "gameData not found");
            foreach (var pair in param.values) row.values[pair.Key] = pair.Value;
            if (!_rankings.TryGetValue(rankUuid, out var scores)) _rankings[rankUuid] = scores = new Dictionary<Backend.User, long>();
            scores[Backend.current] = Convert.ToInt64(param.values.Values.First());
            return Backend.Ok("204");
        }

        public BackendReturnObject GetRankList(string rankUuid, int limit)
        {
            if (Backend.current == null) return Backend.NotLoggedIn();
            _rankings.TryGetValue(rankUuid, out var scores);
            var rows = (scores ?? new Dictionary<Backend.User, long>())
                .OrderByDescending(p => p.Value).Take(limit)
                .Select((p, i) => new Dictionary<string, string> { ["nickname"] = p.Key.nickname, ["score"] = p.Value.ToString(), ["rank"] = (i + 1).ToString() })
                .ToList();
            return new BackendReturnObject("200", "Success", rows: rows);
        }
    }
}
