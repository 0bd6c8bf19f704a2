// Stand-in for the game's console (global namespace, as in the game): the command table, running a command line,
// and AddString, through which the console and its commands write a line of output.
using System.Collections.Generic;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);
    public delegate List<string> ConsoleOptionsFetcher();

    public class ConsoleEventArgs
    {
        public string[] Args;
        public Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            Args = line.Split(' ');
            Context = context;
        }

        public int Length => Args.Length;
        public string this[int i] => Args[i];
    }

    /// <summary>A command registers itself in the table under its lower-case name.</summary>
    public class ConsoleCommand
    {
        public string Command;
        public string Description;
        private readonly ConsoleEvent m_action;
        private readonly ConsoleOptionsFetcher m_tabOptionsFetcher;
        private List<string> m_tabOptions;

        public ConsoleCommand(string command, string description, ConsoleEvent action, ConsoleOptionsFetcher optionsFetcher = null)
        {
            Command = command;
            Description = description;
            m_action = action;
            m_tabOptionsFetcher = optionsFetcher;
            commands[command.ToLower()] = this;
        }

        /// <summary>The options of the command's first argument, fetched once; null when it has none.</summary>
        public List<string> GetTabOptions()
        {
            if (m_tabOptions == null && m_tabOptionsFetcher != null) m_tabOptions = m_tabOptionsFetcher();
            return m_tabOptions;
        }

        public void RunAction(ConsoleEventArgs args) => m_action(args);
    }

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    protected readonly List<string> m_chatBuffer = new List<string>();

    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        string[] words = text.Split(' ');
        if (commands.TryGetValue(words[0].ToLower(), out var command)) command.RunAction(new ConsoleEventArgs(text, this));
        else if (!silentFail) AddString("'" + words[0] + "' is not a recognized command. Type 'help' to see a list of valid commands.");
    }

    public void AddString(string text) => m_chatBuffer.Add(text);
}

public class Console : Terminal
{
    private static Console m_instance;
    public static Console instance => m_instance;

    private void Awake() => m_instance = this;
}
