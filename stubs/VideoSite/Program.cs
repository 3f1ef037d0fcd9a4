// Stand-in for the video site and the other web pages that the app reaches: a small working web site that the app
// reaches through the http proxy setting (http_proxy=http://127.0.0.1:PORT), so no address in the app changes.
// It answers from its data folder (--data DIR, default data/ beside it): clips.txt, one clip a line, tab-separated
// (id, duration in seconds, media file name or - for a clip whose play is refused, thumbnail colour or - for a lost thumbnail, caption), and pages/HOST/PATH.
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SkiaSharp;

VideoSite.Build(args).Run();

public static class VideoSite
{
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.Create(args);
        var data = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data");
        var clips = File.ReadLines(Path.Combine(data, "clips.txt")).Select(l => l.Split('\t')).Where(c => c.Length == 5).ToDictionary(c => c[0]);
        var key = RandomNumberGenerator.GetBytes(32);
        string Sign(string id, string expires) => Convert.ToHexStringLower(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(id + "/" + expires)));
        string[] Clip(HttpContext context, string pattern, out Match match)
        {
            match = Regex.Match(context.Request.Path.Value, pattern);
            return context.Request.Host.Host == "vimeo.com" && match.Success ? clips.GetValueOrDefault(match.Groups[1].Value) : null;
        }

        app.Run(async context =>
        {
            var response = context.Response;
            if (Clip(context, @"^/moogaloop/load/clip:(\d+)$", out _) is string[] clip)
            {
                var expires = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds().ToString();
                response.ContentType = "text/xml";
                await response.WriteAsync(new XElement("xml",
                    new XElement("request_signature", Sign(clip[0], expires)),
                    new XElement("request_signature_expires", expires),
                    new XElement("video",
                        new XElement("caption", clip[4]),
                        new XElement("thumbnail", "http://vimeo.com/thumbnails/" + clip[0] + ".jpg"),
                        new XElement("duration", clip[1]))).ToString());
            }
            else if (Clip(context, @"^/moogaloop/play/clip:(\d+)/(\w+)/(\d+)/$", out var play) is string[] played)
            {
                if (played[2] != "-" && play.Groups[2].Value == Sign(played[0], play.Groups[3].Value) && long.Parse(play.Groups[3].Value) > DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                    response.Redirect("http://vimeo.com/media/" + played[2]);
                else
                    response.StatusCode = 403;
            }
            else if (Clip(context, @"^/thumbnails/(\d+)\.jpg$", out _) is string[] drawn && drawn[3] != "-")
            {
                using var bitmap = new SKBitmap(320, 180);
                using (var canvas = new SKCanvas(bitmap)) canvas.Clear(SKColor.Parse(drawn[3]));
                response.ContentType = "image/jpeg";
                await response.Body.WriteAsync(bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            }
            else
            {
                var path = context.Request.Path.Value;
                var file = Path.Combine(data, "pages", context.Request.Host.Host, path.TrimStart('/') + (path.EndsWith('/') ? "index.html" : ""));
                if (!File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }
                response.ContentType = "text/html";
                await response.SendFileAsync(file);
            }
        });
        return app;
    }
}
