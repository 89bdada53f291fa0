/*
 * Each test starts its own ApiServer on a free port with the seed, then drives the launcher
 * through Phone, which finds a control by the text of its numbered line and sends the text host's
 * commands. A test passes or fails on what the screen printed since the last command, on the lines
 * the API printed as it handled calls, or on files under the phone's temporary home. Two tests
 * start a second Phone on the same home, so the second start finds what the first one stored. The
 * video test also reads the uploads back from the S3 endpoint named in AWS_ENDPOINT_URL_S3.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace AppGruas.Tests;

/// <summary>One short test for each job of the app, run as a person runs it.</summary>
public class JobTests
{
    [Fact]
    public void Start_shows_the_login_screen_with_version_and_environment()
    {
        // The constructor waits for the first "> " prompt, so Screen already holds the login page.
        using var phone = new Phone();

        Assert.Contains("--- OBDANIA - MADRID ---", phone.Screen);
        // An entry prints as "Entry <placeholder>: <text>", so an empty field leaves nothing after
        // the colon and space.
        Assert.Contains("[1] Entry Usuario: \n[2] Entry Contraseña: \n[3] Button Entrar\nVersión: 1.1.0 - MADRID", phone.Screen);
    }

    [Fact]
    public void Environment_codes_switch_the_base_and_local_points_at_a_server_for_good()
    {
        using var api = new Api();
        string home;
        using (var phone = new Phone())
        {
            // "@test" typed as the user switches the base; the app reports this in an alert, which
            // must be closed with Aceptar before PointAt can type again.
            phone.Type("Usuario", "@test").Tap("Entrar");
            Assert.Contains("Base cambiada a TEST", phone.Screen);
            phone.Answer("Aceptar").PointAt(api);
            Assert.Contains($"--- OBDANIA - LOCAL HTTP://127.0.0.1:{api.Port} ---", phone.Screen);
            // The home folder outlives this phone, so the next start reads the same Preferences.
            home = phone.Home;
        }

        // The address chosen with @LOCAL is still shown after a restart, so it was stored and not
        // only held in memory.
        using var again = new Phone(home);
        Assert.Contains($"Versión: 1.1.0 - LOCAL HTTP://127.0.0.1:{api.Port}", again.Screen);
    }

    [Fact]
    public void Login_with_the_seeded_driver_shows_the_menu()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api);

        Assert.Contains("Button SALIR", phone.Screen);
        Assert.Contains("Recordar Contraseña de GRUISTA", phone.Screen);
        Assert.DoesNotContain("Entry Usuario", phone.Screen);
    }

    [Fact]
    public void Remember_switch_makes_the_next_start_log_in_by_itself()
    {
        using var api = new Api();
        string home;
        using (var phone = Phone.LoggedIn(api))
        {
            phone.Tap("Switch off");
            Assert.Contains("Switch on", phone.Screen);
            home = phone.Home;
        }
        // Preferences live under HOME/.local/share/<app id>; the check is that the text "password"
        // appears nowhere in that file.
        Assert.DoesNotContain("password", File.ReadAllText(Path.Combine(home, ".local", "share", "com.example.appgruas", "preferences.json")));

        using var again = new Phone(home);
        Assert.Contains("Intentando Autologin", again.Screen);
        Assert.Contains("Button SALIR", again.Screen);
        Assert.Contains("Switch on", again.Screen);
    }

    [Fact]
    public async Task Menu_shows_the_role_and_app_buttons_with_counts_and_refreshes_them()
    {
        using var api = new Api();
        using (var mechanic = Phone.LoggedIn(api, "mecanico", "3333"))
            Assert.Matches(@"\[1\] Button RIESGOS LABORALES\n\[2\] Button EPIS \(1\)\n\[3\] Button PROCEDIMIENTOS\n\[4\] Button SALIR", mechanic.Screen);
        using var phone = Phone.LoggedIn(api);
        // Each ".*" absorbs the "[n] Button " prefix of the next line, since the numbers depend on
        // which buttons come first.
        Assert.Matches(@"AVERÍAS \(2\)\n.*RIESGOS LABORALES\n.*CIRCULARES \(2\)\n.*EPIS \(1\)\n.*PROCEDIMIENTOS\n.*VIDEO REVISIÓN\n.*INCIDENCIAS\n.*SALIR", phone.Screen);

        // This call comes from outside the phone, as gruista with code 1111, which Api.Call sends
        // as the password "APP-GF-1111"; it marks circular 1 as signed.
        await api.Call(HttpMethod.Put, "legales-circular-envio/v2/update", new { Id = 1, Firmado = 1 }, "gruista", "1111");
        // This taps the first numbered button whose text is empty; the screen only changes from
        // "CIRCULARES (2)" to "(1)" after that tap.
        phone.Send("tap " + Regex.Match(phone.Screen, @"\[(\d+)\] Button \n").Groups[1].Value);

        Assert.Contains("CIRCULARES (1)", phone.Screen);
    }

    [Fact]
    public void A_finished_breakdown_is_signed_and_finalized()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("AVERÍAS").Tap("Avería Nº:1");
        Assert.Contains("007 - 1234ABC\nTIPO AVERÍA:\nMOTOR\nKMS A ENTREGA:\n118,250", phone.Screen);
        Assert.Contains("Juan Pérez Gómez\n12345678Z", phone.Screen);

        // Sign adds one stroke to the first line holding "Pad ", so the pad holds a signature
        // before GUARDAR.
        phone.Sign().Tap("GUARDAR");

        // Printed waits up to 30 seconds for the line, so the upload may still be running when the
        // screen comes back.
        Assert.True(api.Printed("PUT averia/v2/finalizar id=1 image="), api.Output);
        // Breakdown 1 leaves the list, so breakdown 2 becomes item [1].
        Assert.Contains("(1) Averías finalizadas\n[1] Tap Avería Nº:2", phone.Screen);
    }

    [Fact]
    public void A_new_breakdown_with_a_photo_is_stored()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("AVERÍAS").Tap("NUEVA AVERÍA").Tap("CONFIRMAR");
        string photo = Path.Combine(phone.Home, "rueda.jpg");
        // Nine bytes, the size the API must report at 855.
        File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });

        // The photo is chosen from an action sheet (Cámara), and the prompt that follows takes the
        // file's path as text.
        phone.Tap("AÑADIR FOTOGRAFÍA").Tap("image foto.png").Answer("Cámara").Reply(photo);
        // A picked photo has a stream source, which the text host prints as "(stream)".
        Assert.Contains("[1] Tap image (stream)", phone.Screen);
        // Pick index 1 selects the second type of breakdown.
        phone.Send("back").Type("Kilómetros", "120500").Pick("Tipo de Avería", 1).Type("Descripción", "pierde aceite").Tap("GUARDAR");

        Assert.Contains("La nueva avería ha sido registrada correctamente", phone.Screen);
        Assert.True(api.Printed("POST averia/v2/insert id=5"), api.Output);
        Assert.True(api.Printed("POST averia-foto/v2/insert id=1 image=9 bytes (jpeg)"), api.Output);
    }

    [Fact]
    public void The_days_risk_text_is_signed_once()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("RIESGOS LABORALES");
        Assert.Contains("Trabajo en arcén", phone.Screen);

        phone.Sign().Tap("GUARDAR");

        // The risk text is signed once: after saving, its button is gone from the menu.
        Assert.True(api.Printed("POST legales-riesgo-firma/v2/insert id=2 image="), api.Output);
        Assert.DoesNotContain("RIESGOS LABORALES", phone.Screen);
        Assert.Contains("Button SALIR", phone.Screen);
    }

    [Fact]
    public void A_circular_is_read_and_signed()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("CIRCULARES").Tap("Circular Nº:1");
        Assert.Contains("En toda intervención en vía pública", phone.Screen);

        phone.Sign().Tap("GUARDAR");

        Assert.True(api.Printed("PUT legales-circular-envio/v2/update id=1 image="), api.Output);
        // Circular 2 is still unsigned, so one stays pending.
        Assert.Contains("(1) pendientes de firma\n[1] Tap Circular Nº:2", phone.Screen);
    }

    [Fact]
    public void An_epi_delivery_is_signed_as_jpeg()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("EPIS").Tap("Entrega Nº:1");
        Assert.Contains("Observaciones: Chaleco reflectante y guantes", phone.Screen);

        phone.Sign().Tap("GUARDAR");

        Assert.True(api.Printed("PUT epi-entrega/v2/update-from-app id=1 image="), api.Output);
        // The API prints the size and the kind of the signature image; this asks for jpeg.
        Assert.Matches(@"update-from-app id=1 image=\d+ bytes \(jpeg\)", api.Output);
        Assert.Contains("Ninguna entrega pendiente", phone.Screen);
    }

    [Fact]
    public void An_incident_is_read_and_signed()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("INCIDENCIAS").Tap("Incidencia Nº:1");
        Assert.Contains("Tipo: Daños en vehículo de cliente", phone.Screen);

        phone.Sign().Tap("GUARDAR");

        Assert.True(api.Printed("PUT cuaderno-incidencia/v2/update-from-app id=1 image="), api.Output);
        Assert.Contains("Ninguna incidencia pendiente", phone.Screen);
    }

    [Fact]
    public void A_procedure_is_downloaded_from_s3_and_opened()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("PROCEDIMIENTOS");
        // A radio button's content prints its texts joined by " | ", here the image file and then
        // the label.
        Assert.Contains("[1] Radio (x) image grua_48 | Grúa", phone.Screen);

        phone.Tap("Enganche_grua.pdf");

        string local = Path.Combine(phone.Home, "Documents", "pdfjs", "Enganche_grua.pdf");
        // The page titled Volver shows the PDF viewer in a web view, with the local copy's escaped
        // path as its file parameter.
        Assert.Contains("--- Volver ---\nweb file:///android_asset/pdfjs/web/viewer.html?file=file:///" + Uri.EscapeDataString(local), phone.Screen);
        // The local copy must match the sample byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(Repo.Root, "stubs", "samples", "grua", "Enganche_grua.pdf")), File.ReadAllBytes(local));
    }

    [Fact]
    public async Task The_video_check_uploads_six_videos_and_ends_at_step_3()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("VIDEO REVISIÓN");
        // Opening the video check already sends the update for record 1, before any video is
        // recorded.
        Assert.True(api.Printed("PUT video-check-vehiculo/v2/update id=1"), api.Output);
        Assert.DoesNotContain("SOLICITAR APROBACIÓN", phone.Screen);
        string[] videos = { "RUEDAS", "NIVELES", "EXTERIOR", "INTERIOR", "HERRAMIENTAS", "CABESTRANTE" };
        // Random contents of 100,000 to 600,000 bytes, so each upload differs from the others in
        // both bytes and size.
        byte[][] recorded = videos.Select((_, i) => RandomNumberGenerator.GetBytes(100_000 * (i + 1))).ToArray();
        for (int i = 0; i < videos.Length; i++)
        {
            string file = Path.Combine(phone.Home, videos[i] + ".mp4");
            File.WriteAllBytes(file, recorded[i]);
            // Each video button asks for the recorded file through a prompt, answered with its
            // path.
            phone.Tap(videos[i]).Reply(file);
        }

        // Sí confirms the request and Aceptar closes the first alert; a second alert then holds
        // the completion message.
        phone.Tap("SOLICITAR APROBACIÓN").Answer("Sí").Answer("Aceptar");
        Assert.Contains("Se completado el proceso.", phone.Screen);
        phone.Answer("Aceptar");

        Assert.DoesNotContain("VIDEO REVISIÓN", phone.Screen);
        // The key is built from today's date and the 00000001 ids, in the form
        // <endpoint>/<bucket>/desa/yyyy/video-check/vehiculos/MM/dd/00000001/.
        string folder = $"{Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3")}/app-storage-example/desa/{DateTime.Now:yyyy}/video-check/vehiculos/{DateTime.Now:MM}/{DateTime.Now:dd}/00000001/";
        using var s3 = new HttpClient();
        for (int i = 0; i < videos.Length; i++)
            Assert.Equal(recorded[i], await s3.GetByteArrayAsync($"{folder}video_00000001_00000001_{DateTime.Now:yyyyMMdd}_0{i + 1}.mp4"));
    }

    [Fact]
    public void Salir_with_si_ends_the_app()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("SALIR").Answer("Sí");

        // Ended waits up to 10 seconds for the launcher process to exit.
        Assert.True(phone.Ended);
    }
}
