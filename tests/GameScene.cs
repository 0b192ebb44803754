using UnityEngine;

/// <summary>
/// Starts the example's scene on a new profile, as the README's start command does, and drives it
/// with the same commands a person types.
/// </summary>
public abstract class GameScene : TestEngine
{
    protected GameScene()
    {
        Program.RealTime = false;
        Program.Start();
    }

    /// <summary>Runs the commands one a line and returns the output of the last.</summary>
    protected static string Do(params string[] commands)
    {
        string output = "";
        foreach (var command in commands)
            output = Program.Run(command);
        return output;
    }
}
