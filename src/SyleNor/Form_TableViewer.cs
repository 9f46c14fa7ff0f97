/*
 * A read-only window that shows a DataTable in a grid and exports that same table to CSV through
 * FQ_ExportToCSVfile when its button is clicked. The constructor binds the table after
 * InitializeComponent has built the grid, and the click handler reads it back from the grid's
 * DataSource.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace SyleNor
{
    public class Form_TableViewer : Form
    {
        DataGridView dgv;
        Button btnInCSV;
        IContainer components;

        private void dgv_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Header becomes the start of the window title. The grid settings block adding, deleting,
        /// reordering and editing, so the bound table stays as it was passed in.
        /// </summary>
        internal Form_TableViewer(DataTable tbl, string Header)
        {
            InitializeComponent();
            this.Text = Header + " : Table Viewer";
            
            this.dgv.AllowUserToAddRows = false;
            this.dgv.AllowUserToDeleteRows = false;
            this.dgv.AllowUserToOrderColumns = false;
            this.dgv.ReadOnly = true;
            this.dgv.RowHeadersVisible = false;

            this.dgv.DataSource = tbl;
        }

        private void btnInCSV_Click(object sender, EventArgs e)
        {
            // This cast works because the constructor bound a DataTable to the grid.
            DataTable DTable = (DataTable)this.dgv.DataSource;
            DTable.FQ_ExportToCSVfile();
        }

        private void Form_TableViewer_Load(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.dgv = new System.Windows.Forms.DataGridView();
            this.btnInCSV = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).BeginInit();
            this.SuspendLayout();
            // 
            // dgv
            // 
            this.dgv.BackgroundColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.dgv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv.Location = new System.Drawing.Point(12, 12);
            this.dgv.Name = "dgv";
            this.dgv.Size = new System.Drawing.Size(798, 409);
            this.dgv.TabIndex = 0;
            this.dgv.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellContentClick);
            // 
            // btnInCSV
            // 
            this.btnInCSV.Location = new System.Drawing.Point(12, 427);
            this.btnInCSV.Name = "btnInCSV";
            this.btnInCSV.Size = new System.Drawing.Size(132, 23);
            this.btnInCSV.TabIndex = 1;
            this.btnInCSV.Text = "Export this Table";
            this.btnInCSV.UseVisualStyleBackColor = true;
            this.btnInCSV.Click += new System.EventHandler(this.btnInCSV_Click);
            // 
            // Form_TableViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.MenuHighlight;
            this.ClientSize = new System.Drawing.Size(822, 462);
            this.Controls.Add(this.btnInCSV);
            this.Controls.Add(this.dgv);
            this.Name = "Form_TableViewer";
            this.Text = "Table Viewer";
            this.Load += new System.EventHandler(this.Form_TableViewer_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).EndInit();
            this.ResumeLayout(false);

        }

    }
}
