/*
 * Runs the installer in-process through Work against a terminal folder that holds only \Backup,
 * and drives its windows from Work's watcher thread. OnForm reads Form1's step label and progress
 * bar and clicks buttons on Form1 and Form2, while Answer replies to message boxes. The tests
 * check which packages reach the device, the step texts in order, whether hwreset.exe is started
 * and which messages appear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// Packages expected under \Backup\Cabfiles on the device.
        /// </summary>
        static readonly string[] Cabs = { "sqlce.dev.enu.wce5.armv4i.cab", "sqlce.repl.wce5.armv4i.cab", "sqlce.wce5.armv4i.cab", "datalogic.cab" };
        static readonly string[] Configs = { "BarCode1DReader.config", "ScanControl.config", "SE1200Reader.config" };
        /// <summary>
        /// Message expected when the cold boot is put off.
        /// </summary>
        const string Manual = "UWAGA: dopóki nie wykonasz ręcznego resetu-'Cold Boot' na terminalu <Joystick + ESC + POWER> aplikacja nie zainstaluje się na nim!";
        /// <summary>
        /// Question expected when Form1's button1 is clicked during copying.
        /// </summary>
        const string Question = "Czy chcesz przerwać instalacje?. Instalacja dla niektórych terminali (np:Motoroli) może potrwać nawet kilkanaście minut!";

        // The installer's working folder with small files under the packages' names, and a
        // docked terminal with its \Backup folder.
        static Work Installer()
        {
            // No terminal.sql and no device folder at first; only device/Backup is made, and each
            // source file holds its own name as content.
            Work w = new Work(false);
            foreach (string f in Cabs) w.Write(f, f);
            foreach (string f in Configs) w.Write(f, f);
            w.Write("hwreset.exe", "hwreset.exe");
            w.Write("datalogic.device2005.dll", "datalogic.device2005.dll");
            Directory.CreateDirectory(w.Path("device/Backup"));
            return w;
        }

        static void Click(Form F, string Button)
        {
            // OnForm runs on Work's watcher thread, so the click is posted to the form's own
            // thread.
            F.BeginInvoke(new Action(() => ((Button)F.Controls[Button]).PerformClick()));
        }

        static bool Installed(Work w)
        {
            // Installed means all four packages, all three configs and the two files at the device
            // root are present.
            foreach (string f in Cabs) if (!File.Exists(w.Path("device/Backup/Cabfiles/" + f))) return false;
            foreach (string f in Configs) if (!File.Exists(w.Path("device/Backup/Windows/" + f))) return false;
            return File.Exists(w.Path("device/hwreset.exe")) && File.Exists(w.Path("device/datalogic.device2005.dll"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Install_CopiesPackagesThenAsksForColdBoot(bool ColdBoot)
        {
            using (Work w = Installer())
            {
                List<string> steps = new List<string>();
                string atForm2 = null;
                Form main = null;
                // Work calls this on every poll for each open form that is not a message box, so
                // Form1's label is sampled many times. Each new text other than Instalacja is
                // recorded once. Form1's label and bar are captured the first time Form2 appears.
                w.OnForm = F =>
                {
                    if (F is Install.Form1)
                    {
                        main = F;
                        string s = F.Controls["LComment"].Text;
                        if (s != "Instalacja" && !steps.Contains(s)) steps.Add(s);
                    }
                    else if (atForm2 == null)
                    {
                        atForm2 = main.Controls["LComment"].Text + "|" + ((ProgressBar)main.Controls["progressBar2"]).Value;
                        // button1 asks for the cold boot; button2 postpones it.
                        Click(F, ColdBoot ? "button1" : "button2");
                    }
                };
                StringWriter output = new StringWriter();
                TextWriter saved = Console.Out;
                // Console output is captured to see whether starting \hwreset.exe is reported; it
                // is restored even if the run throws.
                Console.SetOut(output);
                try { w.Run("Install"); }
                finally { Console.SetOut(saved); }

                Assert.True(Installed(w));
                Assert.Equal(new[] { "Krok: 1/4 - SQL Server Compact 3.5 (1-plik)", "Krok: 2/4 - SQL Server Compact 3.5 (2-plik)",
                    "Krok: 3/4 - SQL Server Compact 3.5 (3-plik)", "Krok: 4/4 - Telnelix Kolektor CE", "Kopiowanie zakończone" }, steps);
                // Form2 appears only after the copy has finished, with the bar at 100.
                Assert.Equal("Kopiowanie zakończone|100", atForm2);
                Assert.Equal(ColdBoot, output.ToString().Contains("RAPI.CreateProcess: \\hwreset.exe"));
                // Declining leads to the manual cold boot warning; accepting shows no box.
                Assert.Equal(ColdBoot ? new string[0] : new[] { Manual }, w.Messages);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Przerwij_AsksAndStopsOnYes(bool Stop)
        {
            using (Work w = Installer())
            {
                bool clicked = false, form2 = false;
                w.OnForm = F =>
                {
                    // Clicks Form1's button1 once, while step 1 of 4 is showing.
                    if (F is Install.Form1 && !clicked && F.Controls["LComment"].Text.StartsWith("Krok: 1/4"))
                    {
                        clicked = true;
                        Click(F, "button1");
                    }
                    else if (F is Install.Form2 && !form2)
                    {
                        form2 = true;
                        Click(F, "button2");
                    }
                };
                // Only the interruption question can get Yes, and only when Stop is set.
                w.Answer = Text => Text == Question && Stop ? DialogResult.Yes : DialogResult.No;
                w.Run("Install");

                // Stopping ends the install with nothing more. Going on copies everything, Form2
                // gets its Później button, and the manual warning follows.
                Assert.Equal(Stop ? new[] { Question } : new[] { Question, Manual }, w.Messages);
                Assert.Equal(!Stop, form2);
                Assert.Equal(!Stop, Installed(w));
            }
        }

        [Fact]
        public void Errors_ShowTheirMessagesAndClose()
        {
            using (Work w = new Work(false))
                Assert.StartsWith("Sprawdź, czy ActiveSync jest włączony", Assert.Single(w.Run("Install")));
            using (Work w = Installer())
            {
                File.Delete(w.Path(Cabs[1]));
                // Copying stops at the missing second package, so the third never reaches the
                // device.
                Assert.StartsWith("Błąd kopiowania plików CAB! (", Assert.Single(w.Run("Install")));
                Assert.False(File.Exists(w.Path("device/Backup/Cabfiles/" + Cabs[2])));
            }
        }
    }
}
