using UnityEngine;

/// <summary>Starts the program: loads the scene, then reads one command a line until quit or end of input.</summary>
public static class Program
{
    public static void Main()
    {
        var host = new Host(Console.Out);
        SceneBuilder.Load();
        Engine.Frame();
        string line;
        while (!host.quit && (line = Console.ReadLine()) != null) host.Run(line);
        Environment.Exit(0);
    }
}
