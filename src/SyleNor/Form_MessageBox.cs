/*
 * A fixed-size, centred dialog showing a message and two further texts under a caption, closed by
 * its OK button or by Enter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SyleNor
{
    internal class Form_MessageBox : Form
    {
        Label lblMessage;
        Label lblText3;
        Label lblText4;
        Button btnOK;
        IContainer components;

        /// <summary>
        /// The caption is the window title; the message and the two further texts are shown one
        /// below the other, above an OK button that closes the window.
        /// </summary>
        internal Form_MessageBox(string message, string caption, string text3, string text4)
        {
            // This call creates the labels, so it must come before their texts are set. It also
            // sets the title to "Message", which the caption then replaces.
            InitializeComponent();
            this.Text = caption;
            this.lblMessage.Text = message;
            this.lblText3.Text = text3;
            this.lblText4.Text = text4;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton ties Enter to btnOK, so Enter runs the same Close as a click.
        /// </summary>
        void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblText3 = new System.Windows.Forms.Label();
            this.lblText4 = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(460, 110);
            this.lblMessage.TabIndex = 0;
            // 
            // lblText3
            // 
            this.lblText3.Location = new System.Drawing.Point(12, 130);
            this.lblText3.Name = "lblText3";
            this.lblText3.Size = new System.Drawing.Size(460, 45);
            this.lblText3.TabIndex = 1;
            // 
            // lblText4
            // 
            this.lblText4.Location = new System.Drawing.Point(12, 183);
            this.lblText4.Name = "lblText4";
            this.lblText4.Size = new System.Drawing.Size(460, 30);
            this.lblText4.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(397, 221);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // Form_MessageBox
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 256);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblText4);
            this.Controls.Add(this.lblText3);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_MessageBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Message";
            this.ResumeLayout(false);

        }

    }
}
