using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit.Sdk;

namespace AppGruas.Tests;

/// <summary>Paths of the repository and of the programs built beside these tests.</summary>
static class Repo
{
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;

    public static string Program(string name) => Path.Combine(Root, "stubs", name, "bin", Configuration, "net10.0", name + ".dll");

    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "AppGruas.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/'))!);

    /// <summary>
    /// Waits, holding the lock on <paramref name="gate"/>, until the condition holds; false when it
    /// still does not after that many seconds. Writers pulse the gate.
    /// </summary>
    public static bool WaitUntil(object gate, Func<bool> condition, int seconds)
    {
        DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            TimeSpan left = deadline - DateTime.UtcNow;
            if (left <= TimeSpan.Zero || !Monitor.Wait(gate, left) && !condition())
                return false;
        }
        return true;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>The API replacement on a free loopback port, with the seed or a variant of it.</summary>
sealed class Api : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new();
    readonly string seedFile = Path.GetTempFileName();

    public Api(Action<JsonObject>? changeSeed = null, int tokenSeconds = 3600)
    {
        JsonObject seed = JsonNode.Parse(File.ReadAllText(Path.Combine(Repo.Root, "stubs", "seed.json")))!.AsObject();
        changeSeed?.Invoke(seed);
        File.WriteAllText(seedFile, seed.ToJsonString());
        Port = Repo.FreePort();
        var start = new ProcessStartInfo("dotnet", new[] { Repo.Program("ApiServer"), "--urls", $"http://127.0.0.1:{Port}", $"--Seed={seedFile}", $"--TokenSeconds={tokenSeconds}" })
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        process = Process.Start(start)!;
        process.OutputDataReceived += (_, line) => { lock (output) { output.AppendLine(line.Data); Monitor.PulseAll(output); } };
        process.ErrorDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!Printed("Now listening on"))
            throw new XunitException("The API did not start:\n" + Output);
    }

    public int Port { get; }

    public string Output { get { lock (output) return output.ToString(); } }

    /// <summary>Waits a little for a line the API prints as it handles a call.</summary>
    public bool Printed(string text)
    {
        lock (output)
            return Repo.WaitUntil(output, () => output.ToString().Contains(text), 30);
    }

    /// <summary>A call made by someone else than the phone, logged in as the given user.</summary>
    public async Task Call(HttpMethod method, string path, object body, string user, string code)
    {
        using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}/api/") };
        var login = await client.PostAsJsonAsync("login/v2/authenticate", new { Username = user, Password = "APP-GF-" + code });
        JsonNode token = (await login.Content.ReadFromJsonAsync<JsonNode>())!["Token"]!;
        client.DefaultRequestHeaders.Authorization = new("Bearer", token.ToString());
        (await client.SendAsync(new HttpRequestMessage(method, path) { Content = JsonContent.Create(body) })).EnsureSuccessStatusCode();
    }

    public void Dispose()
    {
        process.Kill(true);
        process.Dispose();
        File.Delete(seedFile);
    }
}

/// <summary>
/// The app started as a person starts it: the launcher with a fresh user (so Preferences and the
/// documents folder start empty, unless a user is handed on), driven through the text host.
/// </summary>
sealed class Phone : IDisposable
{
    readonly Process process;
    readonly StringBuilder buffer = new();
    readonly StringBuilder transcript = new();
    bool ended;

    public Phone(string? home = null)
    {
        Home = home ?? Directory.CreateTempSubdirectory("appgruas-").FullName;
        var start = new ProcessStartInfo("dotnet", Repo.Program("Launcher"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardOutputEncoding = Encoding.UTF8,
        };
        start.Environment["HOME"] = Home;
        start.Environment.Remove("XDG_DATA_HOME");
        process = Process.Start(start)!;
        new Thread(ReadOutput) { IsBackground = true }.Start();
        Wait();
    }

    public string Home { get; }

    /// <summary>What the app printed since the last command, up to its prompt.</summary>
    public string Screen { get; private set; } = "";

    public bool Ended => process.WaitForExit(10_000);

    public static Phone LoggedIn(Api api, string user = "gruista", string code = "1111") => new Phone().PointAt(api).LogIn(user, code);

    public Phone PointAt(Api api) =>
        Type("Usuario", "@LOCAL").Tap("Entrar").Type("Usuario", $"127.0.0.1:{api.Port}").Tap("Entrar").Answer("Aceptar");

    public Phone LogIn(string user, string code) => Type("Usuario", user).Type("Contraseña", code).Tap("Entrar");

    public Phone Tap(string text) => Send("tap " + Number(text));

    public Phone Type(string text, string value) => Send($"type {Number(text)} {value}");

    public Phone Pick(string text, int index) => Send($"pick {Number(text)} {index}");

    public Phone Sign() => Send("sign " + Number("Pad "));

    /// <summary>Presses a dialog's button.</summary>
    public Phone Answer(string button) => Send(Number(button));

    /// <summary>Types the answer to a prompt.</summary>
    public Phone Reply(string text) => Send(text);

    public Phone Send(string line)
    {
        lock (buffer)
            buffer.Clear();
        process.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
        Wait();
        return this;
    }

    /// <summary>The number the screen gives to the first line that holds the text.</summary>
    string Number(string text)
    {
        Match match = Regex.Matches(Screen, @"^\[(\d+)\] (.*)$", RegexOptions.Multiline).FirstOrDefault(m => m.Groups[2].Value.Contains(text))
            ?? throw new XunitException($"No [n] line with \"{text}\" on the screen:\n{Screen}");
        return match.Groups[1].Value;
    }

    void Wait()
    {
        lock (buffer)
        {
            if (!Repo.WaitUntil(buffer, () => ended || buffer.ToString().EndsWith("> "), 90))
                throw new XunitException("The app did not come back:\n" + transcript + buffer);
            Screen = buffer.ToString();
            transcript.Append(Screen);
        }
    }

    void ReadOutput()
    {
        var chunk = new char[4096];
        int read;
        while ((read = process.StandardOutput.Read(chunk, 0, chunk.Length)) > 0)
            lock (buffer)
            {
                buffer.Append(chunk, 0, read);
                Monitor.PulseAll(buffer);
            }
        lock (buffer)
        {
            ended = true;
            Monitor.PulseAll(buffer);
        }
    }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill(true);
        process.Dispose();
    }
}
