using System;

/// <summary>
/// Starts the game: scene Preloading (or the one named, such as MainGame), then plays it from the
/// commands read from standard input.
/// </summary>
public static class Program
{
    public static void Main(string[] _args)
    {
        Host.Start(_args.Length > 0 ? _args[0] : "Preloading");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                if (!Host.Execute(line, Console.Out))
                {
                    break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is System.Reflection.TargetInvocationException)
            {
                Console.WriteLine("? " + (e.InnerException ?? e).Message);
            }
        }
    }
}
