// Stand-in for the licensing server that FMC_RegistrationAPIPerformer posts to. It listens on
// 127.0.0.1 on the port given on its command line, answers every request (searchActivations,
// checkLicense, activateLicense, deactivateLicense, activateTrial) with a refusal in the form the
// performer reads (an error status with a JSON "message"), prints what it was asked, and never
// grants anything.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

static class LicensingServer
{
    static void Main(string[] args)
    {
        int port = 0;
        if (args.Length != 1 || !int.TryParse(args[0], out port))
        {
            Console.Error.WriteLine("usage: LicensingServer <port>");
            Environment.Exit(2);
        }

        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"listening on http://127.0.0.1:{port}/");

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string action;
            try
            {
                action = (string)JObject.Parse(body)["actionType"] ?? "(no actionType)";
            }
            catch (Exception)
            {
                action = "(not JSON)";
            }
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {action} {body}");

            byte[] refusal = Encoding.UTF8.GetBytes(new JObject { ["message"] = $"{action} refused: this licensing server grants nothing." }.ToString());
            context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(refusal, 0, refusal.Length);
            context.Response.Close();
        }
    }
}
