using System;
using System.Collections.Generic;

public static class CommandLineHandler
{
    /// <summary>
    /// The comma-separated names after -bots on the command line, e.g. "-bots ixtemex,other", or
    /// null when there are none.
    /// </summary>
    public static List<string> GetBotNamesList()
    {
        string[] args = Environment.GetCommandLineArgs();
        int index = Array.IndexOf(args, "-bots");
        if (index < 0 || index + 1 >= args.Length)
        {
            return null;
        }
        return new List<string>(args[index + 1].Split(','));
    }
}
