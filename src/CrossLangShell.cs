/*
 * Wraps the crosslang command-line tool and the platform's terminal programs for the IDE. The
 * config directory comes from running `crosslang configdir` and is cached. The user settings, the
 * recent-projects list in Recents.json and the package server list are read from files under that
 * directory, so they depend on that lookup giving a non-empty path. Build, run and upload actions
 * resolve crosslang on PATH and then open a visible terminal through OpenTerminal, which picks
 * either a user-set command or a per-OS terminal and quoting scheme. Publishing and other
 * background work run hidden through RunCommandAsync. Executables are found by GetRealPath, which
 * returns an empty string instead of throwing when nothing matches.
 */
using Avalonia.Platform;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;

namespace CrossLangDevStudio
{
    class CrossLangShell
    {
        /// <summary>
        /// Computed once, when the class's static fields are first initialized. If the config
        /// directory lookup yields an empty string, Path.Combine returns just the file name, so the
        /// file is looked for relative to the current directory.
        /// </summary>
        public static string PackageServerFile = Path.Combine(CrossLangConfigDirectory, "package_servers.json");

        /// <summary>
        /// Get URLs for package servers from this user
        /// </summary>
        /// <returns>The list of server URLs</returns>
        public static List<string> GetServers ()
        {
            // The file must hold a JSON array of strings. Content that deserializes to null, such
            // as the literal null, falls through to the built-in list, while malformed JSON throws
            // from JsonConvert.
            if (File.Exists(PackageServerFile)) {
                var servers = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(PackageServerFile));
                if (servers != null) {
                    return servers;
                }
            }
            // Default used when there is no server list file or it deserialized to null.
            return [
                "https://packages.example/",
            ];
        }

        #region Run script in a window
        /// <summary>
        /// Escape a single element for bash (used on Linux and Mac)
        /// </summary>
        /// <param name="builder">The builder to append the quoted element to</param>
        /// <param name="val">The element to escape</param>
        static void EscapeBashElement(StringBuilder builder, string val)
        {
            // Wraps the whole element in double quotes so spaces and glob characters stay literal;
            // only the characters a shell still interprets inside double quotes are handled below.
            builder.Append("\"");
            foreach (var ch in val) {
                switch (ch) {
                    case '!':
                        // Inside double quotes a shell keeps a backslash before '!', and an
                        // interactive one, as Terminal runs a Mac command in, expands a bare '!',
                        // so it goes in single quotes between them.
                        builder.Append("\"'!'\"");
                        break;
                    // These four keep a special meaning inside double quotes, so each gets a
                    // backslash before it; for example a$b becomes "a\$b" once the surrounding
                    // quotes are added.
                    case '\"':
                    case '$':
                    case '\\':
                    case '`':
                        builder.Append('\\');
                        builder.Append(ch);
                        break;
                    default:
                        builder.Append(ch);
                        break;
                }
            }
            builder.Append("\"");
        }

        /// <summary>
        /// Escape name and arguments for bash (used on Linux and Mac)
        /// </summary>
        /// <param name="name">The executable name to execute</param>
        /// <param name="args">The args to pass to that executable</param>
        /// <returns>A command which should work in the shell usually</returns>
        static string EscapeBashCommand(string name, string[] args)
        {
            // Each part is quoted separately and joined by spaces, so the shell sees exactly one
            // word per argument. For example, name crosslang with args [run] gives "crosslang"
            // "run" followed by the read suffix.
            var coms = new StringBuilder();
            EscapeBashElement(coms, name);
            foreach (var arg in args) {
                coms.Append(' ');
                EscapeBashElement(coms, arg);
            }
            // Always appended here, so callers use this only on the keep-open path. The read makes
            // the shell wait for Enter after the command ends, whatever its exit status, which
            // holds the terminal window open.
            coms.Append(" ; read -p \"Press Enter to close.\"");
            return coms.ToString();
        }

        /// <summary>
        /// Escape name and arguments for bash (used on Linux and Mac)
        /// </summary>
        /// <param name="name">The executable name to execute</param>
        /// <param name="args">The args to pass to that executable</param>
        /// <returns>A command which should work in the shell usually</returns>
        static string EscapeMacBashCommand(string workDir, bool keepOpen, string name, string[] args)
        {
            var coms = new StringBuilder();
            // The working directory goes into the command text itself because the shell that
            // Terminal runs is not a child of this process and does not get
            // StartInfo.WorkingDirectory. The ; separator means the command still runs if cd
            // fails.
            coms.Append("cd ");
            EscapeBashElement(coms, workDir);
            coms.Append(" ; ");
            EscapeBashElement(coms, name);
            foreach (var arg in args) {
                coms.Append(' ');
                EscapeBashElement(coms, arg);
            }
            // Unlike EscapeBashCommand, the wait suffix is optional here, so without keepOpen the
            // script ends right after the command.
            if (keepOpen) {
                coms.Append(" ; read -p \"Press Enter to close.\"");
            }
            return coms.ToString();
        }
        #endregion
        #region CrossLang Settings
        /// <summary>
        /// Cache filled on the first access of Settings; null means not loaded yet.
        /// </summary>
        static CrossLangSettings? settings = null;

        /// <summary>
        /// Get system wide CrossLang settings
        /// </summary>
        public static CrossLangSettings Settings {
            get {
                if (settings != null) {
                    return settings;
                }
                // With no config directory nothing is read, and a default CrossLangSettings is
                // cached for the rest of the process.
                if (!string.IsNullOrWhiteSpace(CrossLangConfigDirectory)) {
                    string clds_config_directory = Path.Combine(CrossLangConfigDirectory, "DevStudio");
                    Directory.CreateDirectory(clds_config_directory);
                    string settings_file = Path.Combine(clds_config_directory, "Settings.json");
                    if (File.Exists(settings_file)) {
                        // The file is only read here; this class never writes Settings.json.
                        settings = JsonConvert.DeserializeObject<CrossLangSettings>(File.ReadAllText(settings_file));
                    }
                }
                // Covers both a missing file and a file that deserializes to null, so callers
                // always get a non-null object. Later edits to the file are not seen, because the
                // cached instance is returned from then on.
                return settings ?? (settings = new CrossLangSettings());
            }
        }
        #endregion
        #region CrossLang configuration directory
        /// <summary>
        /// Empty means not resolved yet; filled by CrossLangConfigDirectory.
        /// </summary>
        static string _crosslang_config_dir = "";
        /// <summary>
        /// Get this systems CrossLang configuration directory
        /// </summary>
        public static string CrossLangConfigDirectory {
            get {
                // An empty result from GetCrossLangDirectory is not cached. While crosslang is
                // missing or prints nothing, each access runs the lookup again, including a
                // process launch whenever crosslang is found.
                if (!string.IsNullOrWhiteSpace(_crosslang_config_dir)) {
                    // Get cached result
                    return _crosslang_config_dir;
                }
                return _crosslang_config_dir = GetCrossLangDirectory();
            }
        }
        #endregion

        /// <summary>
        /// Get the last recently opened CrossLang projects
        /// </summary>
        /// <returns>The projects</returns>
        public static List<string> GetRecentProjects ()
        {
            // Returns an empty list, not null, when the config directory is unknown, the file is
            // absent, or its content deserializes to null.
            string path = CrossLangConfigDirectory;
            if (string.IsNullOrWhiteSpace(path)) {
                return new List<string>();
            }
            // Creates the DevStudio folder as a side effect even of a read.
            string clds_config_directory = Path.Combine(CrossLangConfigDirectory, "DevStudio");
            Directory.CreateDirectory(clds_config_directory);
            string recents_file = Path.Combine(clds_config_directory, "Recents.json");
            if (File.Exists(recents_file)) {
                var recents = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(recents_file));
                if (recents != null) {
                    return recents;
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Spawn the default file manager in the given directory
        /// </summary>
        /// <param name="path">The directory to open</param>
        public static void OpenFolderInFileManager(string path)
        {
            // With UseShellExecute set, the operating system's shell opens the path with whatever
            // handles it, which for a directory is normally the file manager; the process is not
            // waited on.
            using var proc = new Process();

            proc.StartInfo.FileName = path;
            proc.StartInfo.UseShellExecute = true;
            proc.Start();
        }

        /// <summary>
        /// Put a project at the top of the recently opened projects
        /// </summary>
        /// <param name="projectPath">The path to the project</param>
        public static void EnsureRecent(string projectPath)
        {
            // Normalizes to an absolute path without a trailing separator, so proj, ./proj and
            // proj/ all match the same stored entry.
            projectPath = Path.GetFullPath(projectPath).TrimEnd(Path.DirectorySeparatorChar);
            var projs = GetRecentProjects();
            // List.Remove drops only the first match; entries written by this method are unique,
            // so one removal is enough for them.
            if (projs.Contains(projectPath)) {
                // Remove duplicate first
                projs.Remove(projectPath);
            }
            projs.Insert(0, projectPath);
            // Keeps the five newest. With five entries and a new path, Insert gives six and
            // RemoveRange(5, 1) drops the oldest.
            if (projs.Count > 5) {
                projs.RemoveRange(5, projs.Count - 5);
            }

            // The list is built before this check, but when there is no config directory it is
            // discarded and nothing is saved.
            string path = CrossLangConfigDirectory;
            if (string.IsNullOrWhiteSpace(path)) {
                return;
            }
            string clds_config_directory = Path.Combine(CrossLangConfigDirectory, "DevStudio");
            Directory.CreateDirectory(clds_config_directory);
            string recents_file = Path.Combine(clds_config_directory, "Recents.json");
            // Overwrites the whole file with the reordered list, newest first.
            File.WriteAllText(recents_file, JsonConvert.SerializeObject(projs, Formatting.Indented));
        }

        /// <summary>
        /// Find an executable in the PATH or next to this program
        /// </summary>
        /// <param name="exec">The executable name</param>
        /// <returns>The full path to the executable, "" when not found</returns>
        public static string GetRealPath(string exec)
        {
            // Searches each PATH entry in order and then the folder holding this program, so a
            // same-named tool on PATH is found before one placed next to the program.
            var searchDirs = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator).ToList();
            string? processPath = Environment.ProcessPath;
            if (processPath != null) {
                string? processDir = Path.GetDirectoryName(processPath);
                if (processDir != null) {
                    searchDirs.Add(processDir);
                }
            }
            foreach (var dir in searchDirs) {
                // If exec is already an absolute path, Path.Combine returns it unchanged, so a
                // full path passes through when that file exists.
                string candidate = Path.Combine(dir, exec);
                if (File.Exists(candidate)) {
                    return candidate;
                }
                // The first match wins. On Windows, PATHEXT lists extensions such as .EXE
                // separated by ;, so crosslang also matches crosslang.exe. Where PATHEXT is unset,
                // the split yields one empty string and the plain name is simply checked again.
                foreach (var ext in (Environment.GetEnvironmentVariable("PATHEXT") ?? "").Split(Path.PathSeparator)) {
                    if (File.Exists(candidate + ext)) {
                        return candidate + ext;
                    }
                }
            }
            // File.Exists returns false for this empty string, which is how OpenTerminal skips
            // terminals that are not installed.
            return "";
        }

        /// <summary>
        /// Get the CrossLang executable
        /// </summary>
        public static string CrossLangPath {
            get {
                // Not cached: every access rescans PATH, so a crosslang installed while the
                // program runs is picked up, at the cost of file checks on each call.
                return GetRealPath("crosslang");
            }
        }

        /// <summary>
        /// Determines if CrossLang was found on the system
        /// </summary>
        public static bool HaveCrossLang {
            get {
                // Costs a full PATH scan per call, since CrossLangPath is recomputed each time.
                return !string.IsNullOrWhiteSpace(CrossLangPath);
            }
        }

        #region CrossLang Actions
        /// <summary>
        /// Each action passes the crosslang path found at call time; if it is empty, OpenTerminal
        /// treats the call like a request with no command.
        /// </summary>
        public static void PushProjectInFolder(string folder)
        {
            OpenTerminal(false, folder, CrossLangPath, ["upload-package"]);
        }

        public static void BuildProjectInFolder(string folder)
        {
            OpenTerminal(false, folder, CrossLangPath, ["build"]);
        }

        /// <summary>
        /// Only run keeps the window open after the command ends, so program output stays visible;
        /// the upload and build windows follow the terminal's default on exit.
        /// </summary>
        public static void RunProjectInFolder(string folder)
        {
            OpenTerminal(true, folder, CrossLangPath, ["run"]);
        }

        /// <summary>
        /// Passes no command. Every Linux terminal branch then starts the terminal without -e, so
        /// it opens a shell in the folder; a user-set terminal command still takes precedence. On
        /// other systems this method does nothing.
        /// </summary>
        public static void OpenTerminalInFolder(string folder)
        {
            if (OperatingSystem.IsLinux()) {
                OpenTerminal(false, folder, "");
            }
        }
        #endregion

        #region Run script and open a new terminal for the output
        /// <summary>
        /// Run a command in a new terminal window
        /// </summary>
        /// <param name="keepOpen">Keep the terminal open after the command ends</param>
        /// <param name="workingDirectory">The directory to run in</param>
        /// <param name="commandName">The command name to be executed</param>
        /// <param name="args">The args to be passed to the command</param>
        public static void OpenTerminal(bool keepOpen, string workingDirectory, string commandName, params string[] args)
        {
            // Run command on user preferred terminal
            string? terminal = Settings.PreferedTerminalCommand;
            // A user-set terminal command takes priority over all platform detection, and keepOpen
            // is ignored for it.
            if (!string.IsNullOrWhiteSpace(terminal)) {
                // Split on single spaces with no quote handling: the first word is the program and
                // the rest are leading arguments, so a program path containing a space would be
                // split apart. For example, term -e runs term with -e, then the command name and
                // args.
                string[] terminalBits = terminal.Split(" ");
                using var proc = new Process();
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.WorkingDirectory = workingDirectory;
                proc.StartInfo.FileName = terminalBits[0];
                for(int i = 1; i < terminalBits.Length; i++) {
                    proc.StartInfo.ArgumentList.Add(terminalBits[i]);
                }
                // With an empty command name, only the args follow the terminal's own arguments.
                if (commandName.Length != 0) {
                    proc.StartInfo.ArgumentList.Add(commandName);
                }
                foreach (var arg in args) {
                    proc.StartInfo.ArgumentList.Add(arg);
                }
                // Started and not waited on; disposing the Process object does not end the
                // terminal.
                proc.Start();
                return;
            } else if (OperatingSystem.IsLinux() || OperatingSystem.IsFreeBSD()) {
                // Run command on terminal
                // Try alacritty
                string alacritty = GetRealPath("alacritty"); // Ok
                // Each lookup returns a full path or an empty string. All are resolved up front,
                // then the chain below starts the first installed one in this order: alacritty,
                // konsole, xfce4-terminal, gnome-terminal, mate-terminal, lxterminal,
                // deepin-terminal, xterm. If none is found, nothing starts and no error is raised.
                string konsole = GetRealPath("konsole");
                string gnome_terminal = GetRealPath("gnome-terminal"); // Run with something like '$(PREFIX) $(ARGS..)'
                string mate_terminal = GetRealPath("mate-terminal"); // Same as gnome terminal
                string lxterminal = GetRealPath("lxterminal");
                string deepin_terminal = GetRealPath("deepin-terminal");
                string xfce4_terminal = GetRealPath("xfce4-terminal");
                string xterm = GetRealPath("xterm"); // Universal

                // https://man7.org/linux/man-pages/man1/gnome-terminal.1.html
                // https://man7.org/linux/man-pages/man1/alacritty.1.html
                // https://man.archlinux.org/man/deepin-terminal.1.en#GENERIC_OPTIONS
                // https://docs.xfce.org/apps/terminal/start
                // https://konsole.kde.org/
                if (File.Exists(alacritty)) {
                    using var proc = new Process();
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                    proc.StartInfo.FileName = alacritty;
                    proc.StartInfo.UseShellExecute = false;
                    if (commandName.Length != 0) {
                        if (keepOpen) {
                            // --hold keeps the window after the command exits; -e comes last so
                            // the command name and args after it are taken as the command to run.
                            proc.StartInfo.ArgumentList.Add("--hold");
                        }
                        proc.StartInfo.ArgumentList.Add("-e");
                        proc.StartInfo.ArgumentList.Add(commandName);
                        foreach (var arg in args) {
                            proc.StartInfo.ArgumentList.Add(arg);
                        }
                    }
                    proc.Start();
                } else if (File.Exists(konsole)) {
                    using var proc = new Process();
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                    proc.StartInfo.FileName = konsole;
                    proc.StartInfo.UseShellExecute = false;
                    if (commandName.Length != 0) {
                        if (keepOpen) {
                            proc.StartInfo.ArgumentList.Add("--hold");
                        }
                        proc.StartInfo.ArgumentList.Add("-e");
                        proc.StartInfo.ArgumentList.Add(commandName);
                        foreach (var arg in args) {
                            proc.StartInfo.ArgumentList.Add(arg);
                        }
                    }
                    proc.Start();
                } else if (File.Exists(xfce4_terminal)) {
                    using var proc = new Process();
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                    proc.StartInfo.FileName = xfce4_terminal;
                    proc.StartInfo.UseShellExecute = false;
                    if (commandName.Length != 0) {
                        if (keepOpen) {
                            proc.StartInfo.ArgumentList.Add("--hold");
                        }
                        proc.StartInfo.ArgumentList.Add("-e");
                        proc.StartInfo.ArgumentList.Add(commandName);
                        foreach (var arg in args) {
                            proc.StartInfo.ArgumentList.Add(arg);
                        }
                    }
                    proc.Start();
                } else if (File.Exists(gnome_terminal)) {
                    using var proc = new Process();
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                    proc.StartInfo.FileName = gnome_terminal;
                    proc.StartInfo.UseShellExecute = false;
                    if (commandName.Length != 0) {
                        // No hold flag is passed for keep-open. Instead bash -c runs the quoted
                        // command followed by the read wait from EscapeBashCommand, so the window
                        // stays until Enter; otherwise the command and args follow -- directly.
                        proc.StartInfo.ArgumentList.Add("--");
                        if (keepOpen) {
                            proc.StartInfo.ArgumentList.Add("bash");
                            proc.StartInfo.ArgumentList.Add("-c");
                            proc.StartInfo.ArgumentList.Add(EscapeBashCommand(commandName, args));
                        } else {
                            proc.StartInfo.ArgumentList.Add(commandName);
                            foreach (var arg in args) {
                                proc.StartInfo.ArgumentList.Add(arg);
                            }
                        }
                    }
                    proc.Start();
                } else if (File.Exists(mate_terminal)) {
                    using var proc = new Process();
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                    proc.StartInfo.FileName = mate_terminal;
                    proc.StartInfo.UseShellExecute = false;
                    if (commandName.Length != 0) {
                        // Same argument layout as the gnome-terminal branch.
                        proc.StartInfo.ArgumentList.Add("--");
                        if (keepOpen) {
                            proc.StartInfo.ArgumentList.Add("bash");
                            proc.StartInfo.ArgumentList.Add("-c");
                            proc.StartInfo.ArgumentList.Add(EscapeBashCommand(commandName, args));
                        } else {
                            proc.StartInfo.ArgumentList.Add(commandName);
                            foreach (var arg in args) {
                                proc.StartInfo.ArgumentList.Add(arg);
                            }
                        }
                    }
                    proc.Start();
                } else if (File.Exists(lxterminal)) {
                    using var proc = new Process();
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                    proc.StartInfo.FileName = lxterminal;
                    proc.StartInfo.UseShellExecute = false;
                    if (commandName.Length != 0) {
                        // Execute all the parts as 1 in the shell
                        proc.StartInfo.ArgumentList.Add("-e");
                        // Keep-open uses the same bash -c wait as gnome-terminal, placed after -e.
                        if (keepOpen) {
                            proc.StartInfo.ArgumentList.Add("bash");
                            proc.StartInfo.ArgumentList.Add("-c");
                            proc.StartInfo.ArgumentList.Add(EscapeBashCommand(commandName, args));
                        } else {
                            proc.StartInfo.ArgumentList.Add(commandName);
                            foreach (var arg in args) {
                                proc.StartInfo.ArgumentList.Add(arg);
                            }
                        }
                    }
                    proc.Start();
                } else if (File.Exists(deepin_terminal)) {
                    using var proc = new Process();
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                    proc.StartInfo.FileName = deepin_terminal;
                    proc.StartInfo.UseShellExecute = false;
                    if (commandName.Length != 0) {
                        if (keepOpen) {
                            // deepin-terminal's hold option is spelled --keep-open.
                            proc.StartInfo.ArgumentList.Add("--keep-open");
                        }
                        proc.StartInfo.ArgumentList.Add("-e");
                        proc.StartInfo.ArgumentList.Add(commandName);
                        foreach (var arg in args) {
                            proc.StartInfo.ArgumentList.Add(arg);
                        }
                    }
                    proc.Start();
                } else if (File.Exists(xterm)) {
                    using var proc = new Process();
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                    proc.StartInfo.FileName = xterm;
                    proc.StartInfo.UseShellExecute = false;
                    if (commandName.Length != 0) {
                        if (keepOpen) {
                            // xterm's hold option takes a single dash.
                            proc.StartInfo.ArgumentList.Add("-hold");
                        }
                        proc.StartInfo.ArgumentList.Add("-e");
                        proc.StartInfo.ArgumentList.Add(commandName);
                        foreach (var arg in args) {
                            proc.StartInfo.ArgumentList.Add(arg);
                        }
                    }
                    proc.Start();
                }
            } else if (OperatingSystem.IsWindows()) {
                using var proc = new Process();
                proc.StartInfo.FileName = GetRealPath("cmd.exe");
                // cmd.exe is looked up like any other tool. /K keeps the console after the command
                // and /C closes it when the command ends. With no command, cmd.exe gets no
                // arguments and opens an interactive console in the working directory.
                if (commandName.Length > 0) {
                    proc.StartInfo.ArgumentList.Add(keepOpen ? "/K" : "/C");
                }
                // Window creation is left on, so the console is visible rather than hidden.
                proc.StartInfo.CreateNoWindow = false;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.WorkingDirectory = workingDirectory;
                if (commandName.Length > 0) {
                    proc.StartInfo.ArgumentList.Add(commandName);
                }
                if (commandName.Length > 0) {
                    foreach (var arg in args) {
                        proc.StartInfo.ArgumentList.Add(arg);
                    }
                }
                proc.Start();
            } else if (OperatingSystem.IsMacOS()) {
                using var proc = new Process();
                proc.StartInfo.WorkingDirectory = workingDirectory;
                // Has Terminal run the command line through osascript, which hands the argument
                // after the script to its run handler, so the line needs no AppleScript quoting.
                proc.StartInfo.FileName = GetRealPath("osascript");
                proc.StartInfo.UseShellExecute = false;
                if (commandName.Length != 0) {
                    // The four -e options form a script with a run handler. The one argument after
                    // them becomes item 1 of argv, which Terminal runs with do script before being
                    // brought to the front.
                    foreach (var line in new[] { "on run argv", "tell application \"Terminal\" to do script (item 1 of argv)", "tell application \"Terminal\" to activate", "end run" }) {
                        proc.StartInfo.ArgumentList.Add("-e");
                        proc.StartInfo.ArgumentList.Add(line);
                    }
                    // Supplies that single argument: the full line, with cd into the working
                    // directory and the optional read wait, built by EscapeMacBashCommand.
                    proc.StartInfo.ArgumentList.Add(EscapeMacBashCommand(workingDirectory, keepOpen, commandName, args));
                }
                proc.Start();
            }
        }
        #endregion

        #region Run script in the background
        /// <summary>
        /// Runs hidden and waits for exit. The exit code and output are discarded. The command is
        /// looked up through GetRealPath, and an unresolved name runs nothing.
        /// </summary>
        public static async Task RunCommandAsync(string workingDirectory, string commandName, params string[] args)
        {
            using var proc = new Process();
            proc.StartInfo.WorkingDirectory = workingDirectory;
            proc.StartInfo.FileName = GetRealPath(commandName);
            if (string.IsNullOrWhiteSpace(proc.StartInfo.FileName)) {
                return;
            }
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            foreach (var arg in args) {
                proc.StartInfo.ArgumentList.Add(arg);
            }
            // Start can return false without throwing, in which case there is nothing to wait for;
            // otherwise the task completes when the process exits.
            if (proc.Start()) {
                await proc.WaitForExitAsync();
            }
        }
        #endregion

        #region Setup commands
        /// <summary>
        /// Use crosslang to get config directory location
        /// </summary>
        /// <returns>System find configuration directory on success, ""/fallback on failure</returns>
        private static string GetCrossLangDirectory()
        {
            // Resolves crosslang on PATH directly rather than through CrossLangConfigDirectory, so
            // this lookup does not depend on the cache that calls it.
            string crosslang = CrossLangPath;
            if (string.IsNullOrWhiteSpace(crosslang)) {
                return "";
            }
            using var proc = new Process();
            proc.StartInfo.ArgumentList.Add("configdir");

            proc.StartInfo.FileName = crosslang;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Standard input is redirected so a y line can be written to the process before
            // waiting; standard output is read as text after exit.
            proc.StartInfo.RedirectStandardInput = true;
            if (proc.Start()) {
                proc.StandardInput.WriteLine("y");
                proc.WaitForExit();
                // The output is flattened by removing every CR and LF, so "/x/cfg\r\n" becomes
                // "/x/cfg"; output of several lines would be joined without separators.
                return (proc.StandardOutput.ReadToEnd() ?? "").Replace("\n", "").Replace("\r", "");
            } else {
                using Process proc2 = new Process();
                // This second attempt runs only when Start returned false; it is the same command
                // without redirected input.
                proc2.StartInfo.ArgumentList.Add("configdir");
                proc2.StartInfo.FileName = crosslang;
                proc2.StartInfo.CreateNoWindow = true;
                proc2.StartInfo.RedirectStandardOutput = true;
                proc2.StartInfo.UseShellExecute = false;
                proc2.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                if (proc2.Start()) {
                    proc2.WaitForExit();
                    return (proc2.StandardOutput.ReadToEnd() ?? "").Replace("\n", "").Replace("\r", "");
                } else {
                    return "";
                }
            }
        }

        /// <summary>
        /// Get the location of the CrossLang API reference docs or "" for not found / error
        /// </summary>
        /// <returns>The API reference path</returns>
        public async Task<string> GetReferenceAsync()
        {
            // Awaited first, so the hidden docs --reference run has finished before the path query
            // starts. If crosslang is missing, that run does nothing and the check below returns
            // an empty string.
            await RunCommandAsync(Environment.CurrentDirectory, "crosslang", "docs", "--reference");
            string crosslang = CrossLangPath;
            if (string.IsNullOrWhiteSpace(crosslang)) {
                return "";
            }
            // Same hidden run-and-read pattern as GetCrossLangDirectory, with line breaks stripped
            // from the printed path.
            using var proc = new Process();
            proc.StartInfo.ArgumentList.Add("docs");
            proc.StartInfo.ArgumentList.Add("--reference-path");

            proc.StartInfo.FileName = crosslang;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            if (proc.Start()) {
                proc.WaitForExit();
                return (proc.StandardOutput.ReadToEnd() ?? "").Replace("\n", "").Replace("\r", "");
            } else {
                return "";
            }
        }

        /// <summary>
        /// Create a project from a template in the given directory
        /// </summary>
        /// <returns>Success</returns>
        internal static bool CreateProject(string templateName, string path)
        {
            string crosslang = CrossLangPath;
            if (string.IsNullOrWhiteSpace(crosslang)) {
                return false;
            }
            using var proc = new Process();
            // Runs crosslang new with the template name inside path, which must be an existing
            // directory for the process to start.
            proc.StartInfo.ArgumentList.Add("new");
            proc.StartInfo.ArgumentList.Add(templateName);

            proc.StartInfo.WorkingDirectory = path;
            proc.StartInfo.FileName = crosslang;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            if (proc.Start()) {
                proc.WaitForExit();
                // Success is judged only by exit code 0; output is not captured.
                return proc.ExitCode == 0;
            } else {
                return false;
            }
        }

        /// <summary>
        /// ProjectTypes and ProjectProperTypes are parallel, with seven entries each: the value at
        /// an index in one matches the display name at the same index in the other, as compile_tool
        /// matches Compile Tool.
        /// </summary>
        public static string[] ProjectTypes { get; } = ["console", "lib", "webapp", "template", "compile_tool", "tool", "archive"];
        public static string[] ProjectProperTypes { get; } = ["Console Application", "Library", "Web Application", "Template", "Compile Tool", "Tool", "Archive"];

        /// <summary>
        /// Builds crosslang publish --runtime-package-prefix=P [--out=D] I, with the identifier
        /// last and --out dropped when the output directory is blank, then runs it hidden in the
        /// project folder.
        /// </summary>
        public static async Task PublishAsync(string project, string identifier, string prefix, string outputDir)
        {
            List<string> args = new List<string>();
            args.Add("publish");
            args.Add("--runtime-package-prefix=" + prefix);
            if (!string.IsNullOrWhiteSpace(outputDir)) {
                args.Add("--out=" + outputDir);
            }
            args.Add(identifier);

            // Completes once the hidden process exits; whether publishing succeeded is not
            // reported to the caller.
            await RunCommandAsync(project, "crosslang", args.ToArray());
        }
        #endregion
    }
}
