/*
 * Modal question shown by the installer after the files are copied. The "Resetuj teraz" button
 * sets ColdBoot on the Form1 it was given and closes. "Później" only closes, so the flag stays as
 * it was.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Install
{
    public class Form2 : Form
    {
        private Label LComment;
        private Button button1;
        private Button button2;
        private Form1 F;

        private IContainer components = null;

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
            this.LComment = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LComment
            // 
            this.LComment.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.LComment.Location = new System.Drawing.Point(12, 9);
            this.LComment.Name = "LComment";
            this.LComment.Size = new System.Drawing.Size(346, 60);
            this.LComment.TabIndex = 0;
            this.LComment.Text = "Pliki zostały skopiowane. Aby zakończyć instalację, terminal musi wykonać zimny reset (Cold Boot). Czy wykonać go teraz?";
            this.LComment.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(50, 80);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(126, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Resetuj teraz";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(194, 80);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(126, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "Później";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(370, 115);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.LComment);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form2";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Zimny reset terminala";
            this.ResumeLayout(false);

        }

        #endregion
        public Form2(Form1 F)
        {
            this.F = F;
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The flag is set on the owning Form1 before Close, so it is already in place once the
            // dialog has closed.
            F.ColdBoot = true;
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }
   }
}
