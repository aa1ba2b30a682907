// Stands in for the game's server: an HTTP server on 127.0.0.1 that keeps what the games send and answers from it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;

/// <summary>
/// GameServer PORT [MIN_VERSION] (or the port in GAMESERVER_PORT): serves one request at a time
/// until it is stopped. Reads take a query string, writes a url-encoded form; answers are JSON, but
/// a profile is its own text. Nothing to answer is 404, a request it cannot read 400.
/// </summary>
static class Program
{
	static readonly Ladder ladder = new Ladder();
	// The oldest client version that is still accepted.
	static int minVersion = 1;

	static int Main(string[] args)
	{
		string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAMESERVER_PORT");
		if (port == null)
		{
			Console.Error.WriteLine("usage: GameServer PORT [MIN_VERSION]   (or GAMESERVER_PORT=PORT GameServer)");
			return 2;
		}
		if (args.Length > 1)
			minVersion = int.Parse(args[1]);

		HttpListener listener = new HttpListener();
		string prefix = "http://" + IPAddress.Loopback + ":" + int.Parse(port) + "/";
		listener.Prefixes.Add(prefix);
		listener.Start();
		Console.WriteLine("Game server stand-in on " + prefix + ", accepting client version " + minVersion + " and later");
		while (true)
			Serve(listener.GetContext());
	}

	static void Serve(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;
		string route = request.HttpMethod + " " + request.Url.AbsolutePath;
		object answer;
		try
		{
			NameValueCollection fields = request.QueryString;
			if (request.HttpMethod == "POST")
			{
				using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
					fields = HttpUtility.ParseQueryString(reader.ReadToEnd());
			}
			answer = Answer(route, fields);
			response.StatusCode = answer == null ? 404 : 200;
		}
		catch (Exception e)
		{
			answer = e.Message;
			response.StatusCode = 400;
		}
		Console.WriteLine(route + " -> " + response.StatusCode);

		byte[] body = Encoding.UTF8.GetBytes(answer == null ? "" : answer is string ? (string)answer : JsonSerializer.Serialize(answer));
		response.ContentType = answer is string ? "text/plain; charset=utf-8" : "application/json";
		response.ContentLength64 = body.Length;
		response.OutputStream.Write(body, 0, body.Length);
		response.Close();
	}

	/// <summary>What the route answers, from what the ladder keeps; null when it has nothing.</summary>
	static object Answer(string route, NameValueCollection fields)
	{
		switch (route)
		{
			case "GET /version":
				return new { accepted = int.Parse(fields["v"]) >= minVersion, min = minVersion };
			case "POST /profile":
				ladder.Store(fields["udid"], fields["name"], int.Parse(fields["avatar"]), int.Parse(fields["elo"]), int.Parse(fields["td"]), fields["profile"]);
				return new { ok = true };
			case "GET /profile":
			{
				PlayerRecord player = ladder.Find(fields["udid"]);
				return player == null ? null : player.profile;
			}
			case "GET /enemy":
			{
				PlayerRecord enemy = ladder.Opponent(fields["udid"], int.Parse(fields["elo"]));
				return enemy == null ? null : Row(enemy, enemy.elo);
			}
			case "POST /endgame":
			{
				PlayerRecord attacker = ladder.Find(fields["udid"]);
				PlayerRecord defender = ladder.Find(fields["enemy"] ?? "");
				if (attacker == null || defender == null)
					return null;
				return new { elo = ladder.EndGame(attacker, defender, int.Parse(fields["stars"]), fields["casualties"], fields["loot"]) };
			}
			case "GET /rating/count":
				return new { count = ladder.Count };
			case "GET /rating":
			{
				// Places min up to max, max not included, as the game pages them.
				bool pvp = fields["pvp"] == "1";
				int min = int.Parse(fields["min"]);
				int max = int.Parse(fields["max"]);
				return ladder.Ranked(pvp).Skip(min - 1).Take(max - min).Select(p => Row(p, pvp ? p.elo : p.td)).ToArray();
			}
			case "GET /rating/place":
			{
				int index = ladder.Ranked(fields["pvp"] == "1").FindIndex(p => p.udid == fields["udid"]);
				return index < 0 ? null : new { place = index + 1 };
			}
		}
		return null;
	}

	/// <summary>A player as a rating row or an opponent: the game's PvpInfo with the rating asked for.</summary>
	static Dictionary<string, object> Row(PlayerRecord player, int elo)
	{
		return new Dictionary<string, object> { { "udid", player.udid }, { "name", player.name }, { "elo", elo }, { "avatar", player.avatar } };
	}
}
