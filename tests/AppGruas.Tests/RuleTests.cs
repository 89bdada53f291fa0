/*
 * Drives the app through a scripted Phone against a local Api to check its refusals and recovery
 * paths: failed and locked logins, a disallowed version, token renewal, breakdown form checks,
 * retryable downloads and uploads, and an empty signature. Each test builds its own Api, sometimes
 * editing its JSON seed through a callback, then taps and types through screens. Each test asserts
 * on the text in phone.Screen or on the calls listed in api.Output. Messages are checked and
 * answered in the order the app raises them.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Xunit;

namespace AppGruas.Tests;

/// <summary>The rules and error paths the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void Login_refuses_missing_or_wrong_credentials_and_the_third_wrong_password_locks_the_terminal()
    {
        using var api = new Api();
        // Kept outside the using block so a second Phone can reopen the same home after the first
        // one is disposed.
        string home;
        using (var phone = new Phone())
        {
            // The server address is typed into the Usuario field, and a port taken from
            // Repo.FreePort gives an address the login below fails to reach.
            phone.Type("Usuario", "@LOCAL").Tap("Entrar").Type("Usuario", $"127.0.0.1:{Repo.FreePort()}").Tap("Entrar").Answer("Aceptar");
            phone.LogIn("gruista", "1111");
            Assert.Contains("No se ha podido realizar la conexión", phone.Screen);
            // Once the server is reachable, a missing user and then a missing password are refused
            // before any credential is checked.
            phone.Answer("Aceptar").PointAt(api).Tap("Entrar");
            Assert.Contains("Introduzca Usuario", phone.Screen);
            phone.Answer("Aceptar").Type("Usuario", "gruista").Tap("Entrar");
            Assert.Contains("Introduzca Contraseña", phone.Screen);
            phone.Answer("Aceptar");
            // Each wrong password is refused on its own, and the lock message follows only after
            // the third.
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                phone.Type("Contraseña", "9999").Tap("Entrar");
                Assert.Contains("Usuario o contraseña incorrecta", phone.Screen);
                phone.Answer("Aceptar");
            }
            Assert.Contains("Este terminal se ha bloqueado", phone.Screen);
            phone.Answer("Aceptar");
            Assert.True(phone.Ended);
            home = phone.Home;
        }

        // The correct password on the same home still meets the lock, so the lock outlasts the
        // first session.
        using var again = new Phone(home).LogIn("gruista", "1111");
        Assert.Contains("Este terminal se encuentra bloqueado", again.Screen);
        again.Answer("Aceptar");
        Assert.True(again.Ended);
    }

    [Fact]
    public void A_version_the_server_does_not_allow_ends_the_app()
    {
        // The allowed APP list holds only 1.0.9, so login stops at the version check.
        using var api = new Api(seed => seed["versiones"] = new JsonObject { ["APP"] = new JsonArray("1.0.9") });
        using var phone = Phone.LoggedIn(api);
        Assert.Contains("Versión de la aplicación ASIGEST incorrecta", phone.Screen);

        phone.Answer("Aceptar");

        Assert.True(phone.Ended);
    }

    [Fact]
    public void An_expired_token_is_renewed_before_the_next_call()
    {
        // Tokens last two seconds here, and the 2.5 s sleep lets the login token expire before the
        // tap.
        using var api = new Api(tokenSeconds: 2);
        using var phone = Phone.LoggedIn(api);
        Thread.Sleep(2500);

        phone.Tap("CIRCULARES");

        // The count appears only if the circulars call succeeded, which needs a renewed token.
        Assert.Contains("(2) pendientes de firma", phone.Screen);
    }

    [Fact]
    public void A_new_breakdown_needs_numeric_km_in_range_a_category_and_a_description_without_emojis()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("AVERÍAS").Tap("NUEVA AVERÍA").Tap("CONFIRMAR");
        // Leaves the form as typed after each refusal, so the next line can correct one field at a
        // time.
        void Refused(string message)
        {
            phone.Tap("GUARDAR");
            Assert.Contains(message, phone.Screen);
            phone.Answer("Aceptar");
        }

        // The checks fire in a fixed order, for example, 130000 passes the numeric check but the
        // category is still missing.
        phone.Type("Kilómetros", "12a");
        Refused("Introduzca un valor numérico en Kilómetros");
        phone.Type("Kilómetros", "130000");
        Refused("Seleccione Tipo de Avería");
        phone.Pick("Tipo de Avería", 2);
        Refused("Introduzca Descripción");
        phone.Type("Descripción", "pinchazo 🚗");
        Refused("No se permiten emoticonos en la Descripción");
        phone.Type("Descripción", "pinchazo").Type("Kilómetros", "119999");
        // 119999 falls below the 120,000 floor, and 130001 is one above the 130000 accepted at the
        // end, so the two values bracket the allowed range.
        Refused("no puede ser inferior a 120,000 Kms.");
        phone.Type("Kilómetros", "130001");
        Refused("Operación no permitida por exceso de kilometraje");
        // None of the refusals reached the insert endpoint.
        Assert.DoesNotContain("averia/v2/insert", api.Output);

        phone.Type("Kilómetros", "130000").Tap("GUARDAR");
        Assert.Contains("La nueva avería ha sido registrada correctamente", phone.Screen);
    }

    [Fact]
    public async Task A_procedure_that_fails_to_download_can_be_tapped_again()
    {
        // A fresh GUID keeps this file apart from other runs in the same bucket.
        string name = $"Prueba_{Guid.NewGuid():N}.pdf";
        string url = $"{Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3")}/app-storage-example/desa/comun/procedimientos/grua/{name}";
        using var s3 = new HttpClient();
        (await s3.PutAsync(url, new ByteArrayContent(new byte[] { 0x25, 0x50, 0x44, 0x46 }))).EnsureSuccessStatusCode();
        using var api = new Api();
        // The file is listed when PROCEDIMIENTOS opens and is deleted straight after, so the first
        // tap below fails.
        using var phone = Phone.LoggedIn(api).Tap("PROCEDIMIENTOS");
        (await s3.DeleteAsync(url)).EnsureSuccessStatusCode();

        phone.Tap(name);
        Assert.Contains("Error al descargar el procedimiento", phone.Screen);
        phone.Answer("Aceptar");
        // A hidden loader after the error is what lets the same entry be tapped again.
        Assert.Contains("~ loading hidden", phone.Screen);

        (await s3.PutAsync(url, new ByteArrayContent(new byte[] { 0x25, 0x50, 0x44, 0x46 }))).EnsureSuccessStatusCode();
        phone.Tap(name);
        Assert.Contains("--- Volver ---", phone.Screen);
        await s3.DeleteAsync(url);
    }

    [Fact]
    public void A_new_breakdown_is_stored_for_a_vehicle_with_no_km_reading_yet()
    {
        // With no previous km reading, a value above the floor is accepted with nothing to compare
        // against.
        using var api = new Api(seed => seed["km-registros"] = new JsonArray());
        using var phone = Phone.LoggedIn(api).Tap("AVERÍAS").Tap("NUEVA AVERÍA").Tap("CONFIRMAR");

        phone.Type("Kilómetros", "120500").Pick("Tipo de Avería", 1).Type("Descripción", "pierde aceite").Tap("GUARDAR");

        Assert.Contains("La nueva avería ha sido registrada correctamente", phone.Screen);
    }

    [Fact]
    public void A_video_check_with_a_video_missing_in_s3_can_be_sent_again()
    {
        // Sent back for review (Paso 4): video 1 was approved, so it is not sent again, but S3 lacks it.
        using var api = new Api(seed =>
        {
            JsonNode check = seed["video-checks"]![0]!;
            check["Id"] = 2;
            check["Paso"] = 4;
            // The invariant culture keeps the dd/MM/yyyy text the same on any machine locale.
            check["Fecha_inicio"] = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            check["Ok01"] = 1;
            foreach (string ok in new[] { "Ok02", "Ok03", "Ok04", "Ok05", "Ok06" })
                check[ok] = 2;
        });
        string home = Directory.CreateTempSubdirectory("appgruas-").FullName;
        Directory.CreateDirectory(Path.Combine(home, "Documents", "video-check"));
        // video_01.mp4 exists on the device but not in S3, so uploading all the videos cannot
        // complete.
        File.WriteAllBytes(Path.Combine(home, "Documents", "video-check", "video_01.mp4"), new byte[] { 1 });
        using var phone = new Phone(home).PointAt(api).LogIn("gruista", "1111").Tap("VIDEO REVISIÓN");
        foreach (string video in new[] { "NIVELES", "EXTERIOR", "INTERIOR", "HERRAMIENTAS", "CABESTRANTE" })
        {
            File.WriteAllBytes(Path.Combine(home, video + ".mp4"), new byte[] { 2 });
            // Each remaining video is supplied by replying to the button's picker with a local
            // file path.
            phone.Tap(video).Reply(Path.Combine(home, video + ".mp4"));
        }

        phone.Tap("SOLICITAR APROBACIÓN").Answer("Sí").Answer("Aceptar");
        Assert.Contains("No se han podido subir todos los vídeos", phone.Screen);
        phone.Answer("Aceptar");

        // The screen stays usable after the failure. The loader is hidden and the submit button is
        // still shown, so the request can be sent again.
        Assert.Contains("~ loading hidden", phone.Screen);
        Assert.Contains("Button SOLICITAR APROBACIÓN", phone.Screen);
        // The trailing newline checks that nothing follows the label on its line.
        Assert.Contains("Button REVISIÓN NIVELES\n", phone.Screen);
    }

    [Fact]
    public void An_empty_signature_pad_is_refused()
    {
        using var api = new Api();
        using var phone = Phone.LoggedIn(api).Tap("CIRCULARES").Tap("Circular Nº:1").Tap("GUARDAR");
        Assert.Contains("Introduzca una Firma", phone.Screen);

        phone.Answer("Aceptar");

        Assert.Contains("--- FIRMAR CIRCULAR ---", phone.Screen);
        // The refusal happens before any update call is made.
        Assert.DoesNotContain("legales-circular-envio/v2/update", api.Output);
    }

    [Fact]
    public void Another_vehicle_and_a_second_breakdown_on_the_same_day_ask_for_confirmation()
    {
        string today = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        // Adds a breakdown dated today for Id_veh 3 so that the second-breakdown question is
        // raised.
        using var api = new Api(seed => seed["averias"]!.AsArray().Add(new JsonObject
        {
            ["Id"] = 9, ["Id_con"] = 1, ["Id_veh"] = 3, ["Id_cat"] = 1, ["Fecha_entrada"] = today, ["Averia_descripcion"] = "LUZ DE FRENO FUNDIDA", ["Estado"] = "1",
        }));
        // Picker item 2 is not the usual vehicle, so the first confirmation appears.
        using var phone = Phone.LoggedIn(api).Tap("AVERÍAS").Tap("NUEVA AVERÍA").Pick("Picker", 2).Tap("CONFIRMAR");
        Assert.Contains("no consta como su vehículo habitual", phone.Screen);
        phone.Answer("No, Quiero seleccionar otro vehículo");
        // Declining resets the picker to item [1].
        Assert.Contains("[1] Picker 021 - 9012GHI", phone.Screen);

        phone.Tap("CONFIRMAR").Answer("Sí, hoy estoy utilizando este vehículo");
        Assert.Contains("Hoy ya ha abierto una avería con la descripción LUZ DE FRENO FUNDIDA...", phone.Screen);
        // Answering that it was the same breakdown returns to vehicle choice without saving.
        phone.Answer("No, era la misma avería");
        Assert.Contains("--- ¿ QUÉ VEHÍCULO UTILIZA HOY ? ---", phone.Screen);

        // Confirming both questions reaches the new-breakdown form.
        phone.Tap("CONFIRMAR").Answer("Sí, hoy").Answer("Sí, porque son averías distintas");
        Assert.Contains("--- NOTIFICAR NUEVA AVERÍA ---", phone.Screen);
    }
}
