// Stand-in for the remediation server that the agent's REST calls reach: a small program that
// listens on the prefix given on its command line (default http://127.0.0.1:5080/) until stopped.
// It answers every path: 401 when the request has no authorization header, else 200 with a JSON
// body reporting what it received.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Torritix.Remediation.Agent.Common.RemediationServer
{
    public static class RemediationServer
    {
        public static async Task Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            await using WebApplication app = Start(prefix);
            Console.WriteLine($"Remediation server stand-in listening on {prefix}; Ctrl+C stops it.");
            await app.WaitForShutdownAsync();
        }

        public static WebApplication Start(string prefix)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add(prefix);
            app.Run(AnswerAsync);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        private static async Task AnswerAsync(HttpContext context)
        {
            HttpRequest request = context.Request;
            string authorization = request.Headers.Authorization;
            if (string.IsNullOrEmpty(authorization))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            string body = null;
            object files = null;
            if (request.HasFormContentType)
            {
                IFormCollection form = await request.ReadFormAsync();
                files = form.Files.Select(file => new { file.Name, file.FileName, Size = file.Length }).ToArray();
            }
            else
            {
                body = await new StreamReader(request.Body).ReadToEndAsync();
            }

            await context.Response.WriteAsJsonAsync(new
            {
                Method = request.Method,
                Path = request.Path.Value,
                Query = request.Query.ToDictionary(item => item.Key, item => item.Value.ToString()),
                Authorization = authorization,
                request.ContentType,
                Body = body,
                Files = files
            });
        }
    }
}
