using System;
using System.IO;
using Host;

// Usage: Host [--game DIR] [--screen WxH] [SCRIPT]; the script is read from stdin when no file is given.
string gameDir = null, script = null;
int width = 1920, height = 1080;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--game") gameDir = args[++i];
    else if (args[i] == "--screen")
    {
        var size = args[++i].Split('x');
        width = int.Parse(size[0]);
        height = int.Parse(size[1]);
    }
    else script = args[i];
}
gameDir ??= Path.Combine(Path.GetTempPath(), "huginsdesk-game-" + Guid.NewGuid().ToString("N").Substring(0, 8));
System.Console.Error.WriteLine("game folder: " + gameDir);
var game = new HostGame(gameDir, width, height);
using TextReader input = script != null ? File.OpenText(script) : System.Console.In;
for (string line; (line = input.ReadLine()) != null;)
{
    try
    {
        foreach (string output in game.Run(line)) System.Console.WriteLine(output);
    }
    catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is ArgumentException)
    {
        System.Console.WriteLine("bad command: " + line + " (" + ex.Message + ")");
    }
}
// The game quits: its objects are destroyed.
UnityEngine.FrameDriver.Reset();
