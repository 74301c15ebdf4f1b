// Stands in for the app's web service: serves videos, beats, words and shared items from a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalviRen.Entities;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace GalviRen.MediaService
{
    public static class MediaServer
    {
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        /// The last argument is the data folder; the others go to ASP.NET Core (--urls).
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var data = Path.GetFullPath(args[^1]);
            var items = Path.Combine(data, "fbitems.json");
            var gate = new object();
            var app = WebApplication.CreateBuilder(args[..^1]).Build();
            var root = app.MapGroup("/appmanager");

            Dictionary<string, Dictionary<int, List<Media>>> Catalogue() =>
                JsonConvert.DeserializeObject<Dictionary<string, Dictionary<int, List<Media>>>>(File.ReadAllText(Path.Combine(data, "catalogue.json")));
            List<Media> Section(string name, int category) =>
                Catalogue()[name].TryGetValue(category, out var list) ? list : new List<Media>();
            List<FirebaseItem> Stored() =>
                File.Exists(items) ? JsonConvert.DeserializeObject<List<FirebaseItem>>(File.ReadAllText(items)) : new List<FirebaseItem>();

            root.MapGet("/api/media/{category}", (int category) => Json(Section("media", category)));
            root.MapGet("/api/mp3/{category}", (int category) => Json(Section("mp3", category)));
            root.MapGet("/media/download/{id}", (int id) =>
            {
                var beat = Catalogue()["mp3"].Values.SelectMany(l => l).FirstOrDefault(m => m.Id == id);
                return beat == null ? Results.NotFound() : Results.File(Path.Combine(data, "beats", beat.ProviderMetaData.FileName), "audio/mpeg");
            });
            root.MapGet("/api/words/{count}", (int count) =>
            {
                var words = File.ReadAllLines(Path.Combine(data, "words.txt")).Where(w => w != "" && !w.StartsWith("#"))
                    .Select((w, i) => new { Id = i + 1, Word = w });
                return Json(words.OrderBy(w => Random.Shared.Next()).Take(count));
            });
            root.MapPost("/api/fbitems/add", async (HttpRequest request) =>
            {
                FirebaseItem item = null;
                try
                {
                    var body = await new StreamReader(request.Body).ReadToEndAsync();
                    item = JsonConvert.DeserializeObject<FirebaseItem>(body, new JsonSerializerSettings { DateFormatString = "yyyy-MM-ddTH:mm:ss.fffK" });
                }
                catch (JsonException)
                {
                }
                if (item == null)
                {
                    return Json(new FirebaseAddResult { Message = "Not a FirebaseItem" });
                }
                lock (gate)
                {
                    var list = Stored();
                    list.Add(item);
                    File.WriteAllText(items, JsonConvert.SerializeObject(list));
                }
                return Json(new FirebaseAddResult { Message = "OK!" });
            });
            root.MapGet("/api/fbitems/list", () =>
            {
                lock (gate)
                {
                    return Json(Stored());
                }
            });
            return app;
        }

        static IResult Json(object value)
        {
            return Results.Text(JsonConvert.SerializeObject(value), "application/json");
        }
    }
}
