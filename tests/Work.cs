/*
 * Each Work makes a fresh temporary folder, sets it as the process's current directory and gives
 * the calling thread the pl-PL culture, so relative paths such as the device folder resolve there.
 * Run loads a program's assembly and calls its entry point on the calling thread, while a watcher
 * thread answers message boxes and passes other forms to OnForm. RunCopy starts a separate mono
 * process instead. Because the current directory is process-wide, the assembly attribute turns off
 * parallel tests. Dispose restores the directory and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A working folder for one program, as the warehouse program gives it, with the stand-in
    /// terminal in its "device" folder. Runs a program's start in-process and answers its
    /// message boxes from a background thread.
    /// </summary>
    class Work : IDisposable
    {
        /// <summary>
        /// Folder where the programs' assemblies, ciph8000.exe and terminal.sql are found.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Dir;
        /// <summary>
        /// Filled on the watcher thread under a lock. Run returns this same list and clears it on
        /// the next call, so earlier results change too.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public Func<string, DialogResult> Answer = Text => DialogResult.Yes;
        public Action<Form> OnForm = F => { };
        /// <summary>
        /// Captured at construction and put back in Dispose.
        /// </summary>
        private string Saved = Environment.CurrentDirectory;

        public Work(bool Terminal = true)
        {
            // A new Guid in N format keeps each test's folder apart.
            Dir = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ciph" + Guid.NewGuid().ToString("N"))).FullName;
            // The driver reports a missing copy of this DLL in its working folder, so each folder
            // gets one.
            File.Copy(System.IO.Path.Combine(Bin, "OpenNETCF.Desktop.Communication.dll"), Path("OpenNETCF.Desktop.Communication.dll"));
            Environment.CurrentDirectory = Dir;
            // Only this thread gets pl-PL; Run calls the program on it, so the program sees a
            // comma as the decimal separator.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            // Without a device folder the programs see no docked terminal.
            if (!Terminal) return;
            Directory.CreateDirectory(Device(""));
            // terminal.sql creates the terminal's tables and rows; SQLite creates the .sdf file
            // when it is missing.
            Sql(File.ReadAllText(System.IO.Path.Combine(Bin, "terminal.sql")));
        }

        public string Path(string Name) { return System.IO.Path.Combine(Dir, Name); }

        public string Device(string Name) { return System.IO.Path.Combine(Dir, "device", "Flash Disk", "Telnelix_Soft", Name); }

        public void Write(string Name, string Text)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path(Name)));
            // Files are written and read in Windows-1250, so Polish letters round-trip as single
            // bytes.
            File.WriteAllText(Path(Name), Text, Encoding.GetEncoding("Windows-1250"));
        }

        public string Read(string Name) { return File.ReadAllText(Path(Name), Encoding.GetEncoding("Windows-1250")); }

        /// <summary>
        /// Writes an empty file, overwriting any marker of the same name.
        /// </summary>
        public void Marker(string Name) { File.WriteAllText(Device(Name), ""); }

        public void Sql(string Text)
        {
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Device("terminal.sdf")))
            {
                c.Open();
                // Text may hold several statements separated by semicolons, as the tests pass
                // them.
                new SqliteCommand(Text, c).ExecuteNonQuery();
            }
        }

        // The rows of a query on the terminal's database, each as "field|field|...".
        public List<string> Rows(string Query)
        {
            List<string> rows = new List<string>();
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Device("terminal.sdf")))
            {
                c.Open();
                using (SqliteDataReader r = new SqliteCommand(Query, c).ExecuteReader())
                    while (r.Read())
                    {
                        string[] f = new string[r.FieldCount];
                        // Invariant culture keeps 12.5 with a dot under pl-PL; a NULL field
                        // becomes an empty string.
                        for (int i = 0; i < f.Length; i++) f[i] = Convert.ToString(r[i], CultureInfo.InvariantCulture);
                        rows.Add(string.Join("|", f));
                    }
            }
            return rows;
        }

        /// <summary>
        /// Runs the start of "ciph8000" or "Install" as the program itself does, and returns the
        /// texts of the message boxes that it showed.
        /// </summary>
        public List<string> Run(string Program, params string[] Args)
        {
            Messages.Clear();
            bool done = false;
            HashSet<Form> seen = new HashSet<Form>();
            // Reads the message box text through the non-public MessageBoxForm type and its
            // msgbox_text field, as Mono's Windows Forms has them. Its DeclaringType later tells
            // message boxes apart from other forms.
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            Thread t = new Thread(() =>
            {
                while (!done)
                {
                    Thread.Sleep(20);
                    List<Form> forms = new List<Form>();
                    // OpenForms can change while it is enumerated; the poll is then skipped and
                    // repeated 20 ms later.
                    try { foreach (Form f in Application.OpenForms) forms.Add(f); }
                    catch (InvalidOperationException) { continue; }
                    foreach (Form f in forms)
                    {
                        // A form needs a handle before BeginInvoke. Only message boxes join seen,
                        // so other forms reach OnForm on every poll.
                        if (!f.IsHandleCreated || seen.Contains(f)) continue;
                        if (f.GetType() != text.DeclaringType) { OnForm(f); continue; }
                        seen.Add(f);
                        string msg = (string)text.GetValue(f);
                        lock (Messages) Messages.Add(msg);
                        DialogResult r = Answer(msg);
                        // Setting DialogResult on the box's own thread closes it and lets the
                        // program's call return.
                        f.BeginInvoke(new Action(() => f.DialogResult = r));
                    }
                }
            });
            t.Start();
            try
            {
                MethodInfo main = Assembly.Load(Program).EntryPoint;
                // Install's Main takes no arguments, while ciph8000's takes the string array; the
                // call returns when the program's Main does.
                main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { Args });
            }
            finally
            {
                done = true;
                // The watcher notices done within one 20 ms poll.
                t.Join();
                // Lets the closed windows go from the display, as they go when the program ends.
                Application.DoEvents();
            }
            return Messages;
        }

        /// <summary>
        /// Runs a copy of the driver under another name as a child process on the same display,
        /// and answers its message boxes with Enter.
        /// </summary>
        public void RunCopy(string Name, params string[] Args)
        {
            File.Copy(System.IO.Path.Combine(Bin, "ciph8000.exe"), Path(Name), true);
            // The renamed copy loads System.Data.SqlServerCe.dll from its own folder, so the DLL
            // is copied next to it.
            File.Copy(System.IO.Path.Combine(Bin, "System.Data.SqlServerCe.dll"), Path("System.Data.SqlServerCe.dll"), true);
            ProcessStartInfo si = new ProcessStartInfo("mono", Name + " " + string.Join(" ", Args));
            si.WorkingDirectory = Dir;
            si.UseShellExecute = false;
            // Gives the child the Polish locale that in-process runs get from pl-PL.
            si.EnvironmentVariables["LANG"] = "pl_PL.UTF-8";
            // Polls every 200 ms for at most 300 rounds, about a minute. In each round xdotool
            // focuses a visible window whose name matches and presses Return; xdotool gets up to 5
            // s before it is killed.
            using (Process p = Process.Start(si))
                for (int i = 0; !p.WaitForExit(200); i++)
                {
                    Assert.True(i < 300, Name + " did not end");
                    Process x = Process.Start(new ProcessStartInfo("xdotool", "search --onlyvisible --name TELNELIX windowfocus --sync key Return") { UseShellExecute = false });
                    if (!x.WaitForExit(5000)) x.Kill();
                }
        }

        public void Dispose()
        {
            // The current directory leaves the folder before the folder is deleted.
            Environment.CurrentDirectory = Saved;
            Directory.Delete(Dir, true);
        }
    }
}
