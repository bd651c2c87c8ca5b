// Stand-in for the companion uploader program (ObdemexUploader.exe). It polls the plug-in's web
// server on this machine for commands and ends when the server stops answering. An upload is only
// checked and logged (upload.log beside it), nothing leaves the machine; an alignment is read from
// alignment.json beside it, which stands for what the user does in the real program's window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

static class Program {
  const string server = "http://localhost:18766/";
  static readonly string folder = AppDomain.CurrentDomain.BaseDirectory;

  static int Main(string[] args) {
    // One instance at a time: a second one cannot take this port and exits.
    var instanceLock = new TcpListener(IPAddress.Loopback, 18767);
    try { instanceLock.Start(); } catch (SocketException) { return 0; }
    for (var failures = 0; failures < 3; Thread.Sleep(500)) {
      try {
        var command = get("command");
        failures = 0;
        if (command == null) continue;
        if ((int) command["mode"] == 2) upload(command);
        else if ((int) command["mode"] == 1) align(command);
      } catch (WebException) {
        failures++;
      } catch (Exception e) {
        Console.Error.WriteLine("ObdemexUploader: " + e.Message);
      }
    }
    return 0;
  }

  static JObject get(string path) {
    using (var response = (HttpWebResponse) WebRequest.Create(server + path).GetResponse())
    using (var reader = new StreamReader(response.GetResponseStream())) {
      var body = reader.ReadToEnd();
      return response.StatusCode == HttpStatusCode.NoContent || body == "" ? null : JObject.Parse(body);
    }
  }

  static void upload(JObject command) {
    var message = JObject.Parse(File.ReadAllText((string) command["pluginJsonPath"]));
    var lines = new List<string>();
    var complete = true;
    foreach (var slide in allSlides(message["slideContainer"]["slides"])) {
      var files = new[] { (string) slide["imagePath"] }.Concat((slide["cubemapImagePaths"] ?? new JArray()).Select(f => (string) f))
        .Where(f => f != null).ToList();
      var missing = files.Where(f => !File.Exists(f)).ToList();
      complete &= missing.Count == 0;
      lines.Add($"slide \"{slide["name"]}\" sId={slide["sId"]} files={files.Count} waypoints={(slide["waypoints"] as JArray)?.Count ?? 0}"
        + (missing.Count > 0 ? " missing=" + string.Join(",", missing) : ""));
    }
    lines.Add(complete ? "upload done" : "upload failed: files are missing");
    foreach (var line in lines) Console.WriteLine(line);
    File.AppendAllLines(Path.Combine(folder, "upload.log"), lines);
    // The export is finished: the plug-in no longer offers to resume it.
    if (complete && command["pathToMetadataFile"] != null) File.Delete((string) command["pathToMetadataFile"]);
  }

  static IEnumerable<JToken> allSlides(JToken slides) =>
    (slides ?? new JArray()).SelectMany(s => new[] { s }.Concat(allSlides(s["slideNodes"] as JArray)));

  static void align(JObject command) {
    var alignment = JObject.Parse(File.ReadAllText(Path.Combine(folder, "alignment.json")));
    // Width and height of a PNG: big-endian integers at bytes 16 and 20 of its header.
    var png = File.ReadAllBytes((string) command["pluginJsonPath"]);
    alignment["pluginSheetWidthInPixel"] = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19];
    alignment["pluginSheetHeightInPixel"] = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23];
    var request = WebRequest.Create(server + "alignment");
    request.Method = "POST";
    request.ContentType = "application/json";
    var body = Encoding.UTF8.GetBytes(alignment.ToString());
    using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
    request.GetResponse().Close();
    Console.WriteLine("alignment sent");
  }
}
