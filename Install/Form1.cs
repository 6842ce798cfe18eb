/*
 * Copies a fixed set of install files from the desktop to a device connected over RAPI, driven
 * entirely from the form's Shown event. Form1_Load connects, creates two device folders, then
 * calls CopyFile for four CAB files in order. CopyFile runs ThreadProc on a background thread and
 * polls it from the UI thread, pumping messages so the stop button stays live. The fields F,
 * CopyEnd, CopyError and Break pass the file name, completion, failure and stop request between
 * the UI thread, the worker and the click handler. Afterwards helper files are copied, Form2 is
 * shown, and ColdBoot decides whether hwreset.exe is started on the device.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using OpenNETCF.Desktop.Communication;

namespace Install
{
    public class Form1 : Form
    {
        private ProgressBar progressBar1;
        private Label LComment;
        private Label LCopyFile;
        private ProgressBar progressBar2;
        private Label LPercent;
        private Button button1;
        /// <summary>
        /// Public and never set in this class, so it stays false unless code outside (such as
        /// Form2, which receives this form) sets it before ShowDialog returns.
        /// </summary>
        public bool ColdBoot;
        private Thread T;
        private RAPI R;
        /// <summary>
        /// Set by the worker thread once the copy returns or fails, and polled by the loop in
        /// CopyFile.
        /// </summary>
        private bool CopyEnd;
        /// <summary>
        /// Holds the worker's exception so CopyFile can rethrow it on the UI thread.
        /// </summary>
        private Exception CopyError;

        private IContainer components = null;

        string F;
        /// <summary>
        /// Device folder for the CAB files; ThreadProc prepends it to F to build the remote path.
        /// </summary>
        string Path = "\\Backup\\Cabfiles\\";
        string PathWin = "\\Backup\\Windows\\";

        string CABName = "datalogic.cab";
        string Title = "Instalator Telnelix Kolektor CE";

        /// <summary>
        /// Set by the stop button; once true and confirmed, every later CopyFile call returns at
        /// once.
        /// </summary>
        private bool Break;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.LComment = new System.Windows.Forms.Label();
            this.LCopyFile = new System.Windows.Forms.Label();
            this.progressBar2 = new System.Windows.Forms.ProgressBar();
            this.LPercent = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 64);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(347, 12);
            this.progressBar1.TabIndex = 0;
            // 
            // LComment
            // 
            this.LComment.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.LComment.Location = new System.Drawing.Point(12, 9);
            this.LComment.Name = "LComment";
            this.LComment.Size = new System.Drawing.Size(346, 38);
            this.LComment.TabIndex = 2;
            this.LComment.Text = "Instalacja";
            this.LComment.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LCopyFile
            // 
            this.LCopyFile.Location = new System.Drawing.Point(12, 47);
            this.LCopyFile.Name = "LCopyFile";
            this.LCopyFile.Size = new System.Drawing.Size(346, 13);
            this.LCopyFile.TabIndex = 3;
            this.LCopyFile.Text = "Kopiuje";
            this.LCopyFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar2
            // 
            this.progressBar2.Location = new System.Drawing.Point(12, 82);
            this.progressBar2.Name = "progressBar2";
            this.progressBar2.Size = new System.Drawing.Size(347, 12);
            this.progressBar2.TabIndex = 4;
            // 
            // LPercent
            // 
            this.LPercent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.LPercent.Location = new System.Drawing.Point(12, 102);
            this.LPercent.Name = "LPercent";
            this.LPercent.Size = new System.Drawing.Size(346, 13);
            this.LPercent.TabIndex = 5;
            this.LPercent.Text = "0%";
            this.LPercent.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(114, 122);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(136, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "Przerwij";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(370, 153);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.LPercent);
            this.Controls.Add(this.progressBar2);
            this.Controls.Add(this.LCopyFile);
            this.Controls.Add(this.LComment);
            this.Controls.Add(this.progressBar1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Instalacja na terminalu";
            this.Shown += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }

        #endregion
        public Form1()
        {
            InitializeComponent();
        }

        void ThreadProc()
        {
            // A failed copy is handed to the UI loop, which throws it on its own thread.
            try
            {
                // F is a bare file name, so the local file is resolved against the current working
                // directory; the last argument lets an existing device file be replaced.
                R.CopyFileToDevice(F, Path + F, true);
            }
            catch (Exception E) { CopyError = E; }
            CopyEnd = true;
        }


        private void CopyFile(string FileName, string Label, int Percent, int Krok, int IloscKrok) {

              // After the user chose to stop, no further file is copied.
              if (Break) return;
              F = FileName;
              LComment.Text = "Krok: " + Convert.ToString(Krok) +"/"+Convert.ToString(IloscKrok)+" - " + Label;
              LPercent.Text = "Krok: " + Convert.ToString(Krok) + "/" + Convert.ToString(IloscKrok);
              LCopyFile.Text = "Kopiowanie pliku: " + FileName;

              // CopyEnd is written by the copy thread and polled by the UI loop; it is reset before
              // the thread starts, or a stale true from the previous file ends the wait at once.
              CopyEnd = false;
              T = new Thread(ThreadProc);
              T.IsBackground = true;  
              T.Start();
            
              // The wait has no timeout: it ends only on completion or a confirmed stop.
              for (int i = 1; true; i++)
              {
                  Thread.Sleep(200);
                  Application.DoEvents();
                  // progressBar1 is only an activity indicator: at i = 101 it wraps to 0, so it
                  // sweeps 1..100 about every 20 seconds (100 ticks of 200 ms) regardless of copy
                  // size.
                  if (i > 100) i = 0;
                  progressBar1.Value = i;
                  if (CopyEnd || Break)
                  {
                    // Answering No clears Break and the loop keeps waiting for the same copy.
                    if (Break)
                      {
                          if (MessageBox.Show("Czy chcesz przerwać instalacje?. Instalacja dla niektórych terminali (np:Motoroli) może potrwać nawet kilkanaście minut!", Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                          {
                              T.Abort();
                              this.Close();
                              break;
                          }
                         else Break = false;
                      }
                      if (CopyEnd)
                      {
                          T.Abort();
                          // Rethrowing here hands the failure to the catch in Form1_Load, which
                          // reports it and closes the form.
                          if (CopyError != null) throw CopyError;
                          break;
                      }
                  }
              }
              // Percent is the cumulative overall percentage after this step; only the last step
              // passes 100, which switches the labels to the finished state.
              this.progressBar2.Value = Percent;
              if (Percent == 100)
              {
                  LComment.Text = "Kopiowanie zakończone";
                  LPercent.Text = "100%";
                  LCopyFile.Text = "";
                  progressBar1.Value = 100;
              }
              this.Refresh();
        }
        
        /// <summary>
        /// Wired to Shown rather than Load, so the window is already visible while this
        /// long-running method executes on the UI thread.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            R = new RAPI();
            SYSTEM_INFO info;

            try
            {
                // Any failure here or in Connect shows a message and closes the form before
                // anything is copied.
                R.GetDeviceSystemInfo(out info);
                R.Connect();
            } catch (Exception E)
            {
                MessageBox.Show("Sprawdź, czy ActiveSync jest włączony i zsynchronizowany, oraz czy w Windows Eksplorerze widoczny jest kolektor - (Urządzenie Przenośne), (" + E.Message.Trim() + ")", "TELNELIX kolektor CE");
                Close();
                return;
            }
            Thread.Sleep(300);
            // Errors from creating the folders are swallowed and copying continues.
            try {
                R.CreateDeviceDirectory(Path);
                R.CreateDeviceDirectory(PathWin);
                    }
            catch (Exception) {}

            // Percent after each step: 4*3 = 12, then 12 + 8*3 = 36, then 36 + 18*3 = 90, and the
            // last step passes 100 directly.
            int CountSize = 0;
            int SingleSize = 3;
            int Krok = 0;
            int IloscKrok = 4;
            
            Refresh();
            Thread.Sleep(500);

            try
            {
                Krok++;
                CountSize += (4 * SingleSize);
                CopyFile("sqlce.dev.enu.wce5.armv4i.cab", "SQL Server Compact 3.5 (1-plik)", CountSize, Krok, IloscKrok);
               
                 Krok++;
                 CountSize += (8 * SingleSize);
                 CopyFile("sqlce.repl.wce5.armv4i.cab","SQL Server Compact 3.5 (2-plik)",  CountSize, Krok, IloscKrok);

                Krok++;
                CountSize += (18 * SingleSize);
                CopyFile("sqlce.wce5.armv4i.cab", "SQL Server Compact 3.5 (3-plik)", CountSize, Krok, IloscKrok);
                Krok++;
                CopyFile(CABName, "Telnelix Kolektor CE", 100, Krok, IloscKrok);   
                // A confirmed stop during the last CAB leaves the form closing, so the helper
                // copies and Form2 are skipped.
                if (Break) return;

                // These copies run directly on the UI thread with no progress display; a failure
                // jumps to the catch below like a CAB failure.
                R.CopyFileToDevice("hwreset.exe", "\\hwreset.exe", true);
                R.CopyFileToDevice("datalogic.device2005.dll", "\\datalogic.device2005.dll", true);
                R.CopyFileToDevice("BarCode1DReader.config", PathWin + "BarCode1DReader.config", true);
                R.CopyFileToDevice("ScanControl.config", PathWin + "ScanControl.config", true);
                R.CopyFileToDevice("SE1200Reader.config", PathWin + "SE1200Reader.config", true);

                 Thread.Sleep(1000);
            }

            catch (Exception E) {
                MessageBox.Show("Błąd kopiowania plików CAB! (" + E.Message + ")");
                R.Disconnect();
                Close();
                return;
            }
            Thread.Sleep(1000);
            // This local F hides the field F used by ThreadProc.
            Form2 F = new Form2(this);
            F.ShowDialog();

            if (ColdBoot)
            {
                R.CreateProcess("\\hwreset.exe");
            }
            else MessageBox.Show("UWAGA: dopóki nie wykonasz ręcznego resetu-'Cold Boot' na terminalu <Joystick + ESC + POWER> aplikacja nie zainstaluje się na nim!", "TELNELIX kolektor CE");
            R.Disconnect();
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Only sets the flag; the polling loop in CopyFile sees it on its next 200 ms tick,
            // because its DoEvents call is what dispatches this click.
            Break = true;
        }
   }
}
