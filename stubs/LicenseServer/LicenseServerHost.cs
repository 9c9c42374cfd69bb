// Stand-in for the licence server the app calls at Variables.LicURL (path /api/device), following the protocol of
// IxsaZa.Helpers.Licensing. It holds no licence for any device and refuses every request with a message:
//   GET  /api/device?deviceId=&deviceType=  -> 404 {"message"}      (no licence held: the app shows registration)
//   POST /api/device/register|trial|activate|transfer|edit|uninstall -> 400/403 {"message"}
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LicenseServer
{
    public static class LicenseServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:7200";

        /// <summary>Starts the stand-in on the given loopback url (e.g. from a test) and returns the running app.</summary>
        public static WebApplication Start(string url)
        {
            var app = Build(Array.Empty<string>(), url);
            app.Start();
            return app;
        }

        /// <summary>Builds the stand-in; without a url it takes --urls from the arguments, else DefaultUrl.</summary>
        public static WebApplication Build(string[] args, string? url)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url ?? builder.Configuration["urls"] ?? DefaultUrl);

            var app = builder.Build();
            var device = app.MapGroup("/api/device");

            device.MapGet("", (string? deviceId, string? deviceType) =>
                string.IsNullOrWhiteSpace(deviceId)
                    ? Refuse(400, "deviceId is required.")
                    : Refuse(404, $"No licence is held for device {deviceId}" + (string.IsNullOrWhiteSpace(deviceType) ? "." : $" ({deviceType}).")));

            device.MapPost("/register", (HttpRequest request) => WithDevice(request, "deviceId", id =>
                Refuse(403, $"Registration of device {id} is refused: this licence server accepts no devices.")));

            device.MapPost("/trial", (HttpRequest request) => WithDevice(request, "deviceId", id =>
                Refuse(403, $"No trial licence is granted to device {id}.")));

            device.MapPost("/activate", (HttpRequest request) => WithDevice(request, "deviceId", (id, body) =>
            {
                var key = Text(body, "licenseKey");
                if (!Regex.IsMatch(key, "^[A-Z0-9]{4}(-[A-Z0-9]{4}){3}$"))
                    return Refuse(400, $"Licence key '{key}' is not of the form XXXX-XXXX-XXXX-XXXX.");
                return Refuse(403, $"Licence key {key} is not valid for device {id}.");
            }));

            device.MapPost("/transfer", (HttpRequest request) => WithDevice(request, "newDeviceId", (id, body) =>
            {
                var code = Text(body, "oldDeviceUninstalledCode");
                if (!Regex.IsMatch(code, "^[A-Z0-9]{4}-[A-Z0-9]{4}$"))
                    return Refuse(400, $"Uninstalled code '{code}' is not of the form XXXX-XXXX.");
                return Refuse(403, $"No uninstalled licence has the code {code}; the transfer to device {id} is refused.");
            }));

            device.MapPost("/edit", (HttpRequest request) => WithDevice(request, "deviceId", id =>
                Refuse(403, $"Device {id} is not registered; its details can't be changed.")));

            device.MapPost("/uninstall", (HttpRequest request) => WithDevice(request, "deviceId", id =>
                Refuse(403, $"Device {id} holds no licence to uninstall.")));

            return app;
        }

        static IResult Refuse(int status, string message) => Results.Json(new { message }, statusCode: status);

        static string Text(JsonObject body, string name) => body[name] is JsonValue v && v.TryGetValue(out string? s) ? s : "";

        static Task<IResult> WithDevice(HttpRequest request, string idField, Func<string, IResult> answer) =>
            WithDevice(request, idField, (id, _) => answer(id));

        /// <summary>Reads the JSON object body and hands its device id on; a missing body or id is refused as malformed.</summary>
        static async Task<IResult> WithDevice(HttpRequest request, string idField, Func<string, JsonObject, IResult> answer)
        {
            JsonObject? body;
            try
            {
                body = await JsonNode.ParseAsync(request.Body) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
                body = null;
            }
            if (body == null)
                return Refuse(400, "The request carries no device data.");

            var id = Text(body, idField);
            if (string.IsNullOrWhiteSpace(id))
                return Refuse(400, $"{idField} is required.");
            return answer(id, body);
        }
    }
}
