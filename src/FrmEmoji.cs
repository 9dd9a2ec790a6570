/*
 * Keeps a list of named emoji pictures in the database and shows them in a grid. Loading the form
 * calls BindList, which reads every Emojis record, rebuilds each stored Image text into a picture
 * with Base64StringToImage, and binds the result to dgvImg. Browsing shows a chosen PNG in
 * pictureBox1. Saving needs both a name and that picture, stores the picture as text and rebinds
 * the grid. Deleting takes the Id from the current row and, after a Yes answer, removes that
 * record and rebinds.
 */
using Db;
using Krypton.Toolkit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TgContactMarket.Utils;

namespace TgContactMarket
{
    public class FrmEmoji : KryptonForm
    {
        private IContainer components;
        private KryptonPanel kryptonPanel1;
        private KryptonLabel kryptonLabel1;
        private KryptonTextBox txtName;
        private KryptonLabel kryptonLabel2;
        private KryptonButton btnBrowser;
        private PictureBox pictureBox1;
        private KryptonPanel kryptonPanel2;
        private KryptonButton btnSave;
        private KryptonButton btnDel;
        private KryptonDataGridView dgvImg;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewImageColumn Column3;

        private DbService _dbService = new DbService();
        public FrmEmoji()
        {
            InitializeComponent();
        }

        private void BindList()
        {
            // The projected property names Id, Name and Image must match the DataPropertyName of
            // Column1, Column2 and Column3, or those columns stay empty.
            var list = _dbService.GetList<Emojis>().Select(item => new { item.Id, item.Name, Image = Base64Util.Base64StringToImage(item.Image) }).ToList();
            var previous = dgvImg.Rows.Cast<DataGridViewRow>().Select(row => row.Cells["Column3"].Value as Image).ToList();
            dgvImg.DataSource=list;
            previous.ForEach(image => image?.Dispose());
        }

        private void FrmEmoji_Load(object sender, EventArgs e)
        {
            BindList();
        }

        private void btnBrowser_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image File|*.png";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // A copy, so the file isn't held; the previous picture is released.
                using (Image image = Image.FromFile(openFileDialog.FileName))
                {
                    pictureBox1.Image?.Dispose();
                    pictureBox1.Image = new Bitmap(image);
                }
            }
            openFileDialog.Dispose();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtName.Text))
            {
                KryptonMessageBox.Show("please enter username!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.WARNING);
                return;
            }
            if (pictureBox1.Image == null)
            {
                KryptonMessageBox.Show("please browser imgage!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.WARNING);
                return;
            }
     
            // Builds a new Bitmap from whatever the picture box currently shows, and that bitmap
            // is what gets turned into the stored text.
            Bitmap bitmap = new Bitmap(pictureBox1.Image);
            Emojis emojis = new Emojis { Name = txtName.Text, Image = Base64Util.ImgToBase64String(bitmap) };
            bitmap.Dispose();
            _dbService.AddModel(emojis, true);
            // Only the name is cleared; the picture stays in the box, so a second save with a new
            // name stores the same picture again.
            txtName.Text=string.Empty;
            BindList();
        }

        private void btnDel_Click(object sender, EventArgs e)
        {
            if (dgvImg.Rows.Count == 0)
            {
                KryptonMessageBox.Show("please select emoji!", "Info", MessageBoxButtons.OK, KryptonMessageBoxIcon.WARNING);
                return;
            }
            // Reads the Id from the grid column named Column1, which is bound to the Id property,
            // so renaming that column breaks this lookup.
            var id=dgvImg.CurrentRow.Cells["Column1"].Value;
            if (KryptonMessageBox.Show("are you sure del?", "Info", MessageBoxButtons.YesNo, KryptonMessageBoxIcon.INFORMATION) == DialogResult.Yes)
            {
                _dbService.DelById<Emojis>(Convert.ToInt32(id));
                BindList();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            kryptonPanel1 = new KryptonPanel();
            kryptonPanel2 = new KryptonPanel();
            btnDel = new KryptonButton();
            btnSave = new KryptonButton();
            btnBrowser = new KryptonButton();
            kryptonLabel1 = new KryptonLabel();
            pictureBox1 = new PictureBox();
            txtName = new KryptonTextBox();
            kryptonLabel2 = new KryptonLabel();
            dgvImg = new KryptonDataGridView();
            Column1 = new DataGridViewTextBoxColumn();
            Column2 = new DataGridViewTextBoxColumn();
            Column3 = new DataGridViewImageColumn();
            ((ISupportInitialize)kryptonPanel1).BeginInit();
            kryptonPanel1.SuspendLayout();
            ((ISupportInitialize)kryptonPanel2).BeginInit();
            kryptonPanel2.SuspendLayout();
            ((ISupportInitialize)pictureBox1).BeginInit();
            ((ISupportInitialize)dgvImg).BeginInit();
            SuspendLayout();
            // 
            // kryptonPanel1
            // 
            kryptonPanel1.Controls.Add(dgvImg);
            kryptonPanel1.Controls.Add(kryptonPanel2);
            kryptonPanel1.Dock = DockStyle.Fill;
            kryptonPanel1.Location = new Point(0, 0);
            kryptonPanel1.Name = "kryptonPanel1";
            kryptonPanel1.Size = new Size(1025, 685);
            kryptonPanel1.TabIndex = 0;
            // 
            // kryptonPanel2
            // 
            kryptonPanel2.Controls.Add(btnDel);
            kryptonPanel2.Controls.Add(btnSave);
            kryptonPanel2.Controls.Add(btnBrowser);
            kryptonPanel2.Controls.Add(kryptonLabel1);
            kryptonPanel2.Controls.Add(pictureBox1);
            kryptonPanel2.Controls.Add(txtName);
            kryptonPanel2.Controls.Add(kryptonLabel2);
            kryptonPanel2.Dock = DockStyle.Top;
            kryptonPanel2.Location = new Point(0, 0);
            kryptonPanel2.Name = "kryptonPanel2";
            kryptonPanel2.Size = new Size(1025, 239);
            kryptonPanel2.TabIndex = 5;
            // 
            // btnDel
            // 
            btnDel.Location = new Point(849, 77);
            btnDel.Name = "btnDel";
            btnDel.Size = new Size(133, 63);
            btnDel.TabIndex = 6;
            btnDel.Values.Text = "Del";
            btnDel.Click += new EventHandler(btnDel_Click);
            // 
            // btnSave
            // 
            btnSave.Location = new Point(695, 77);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(133, 63);
            btnSave.TabIndex = 5;
            btnSave.Values.Text = "Save";
            btnSave.Click += new EventHandler(btnSave_Click);
            // 
            // btnBrowser
            // 
            btnBrowser.Location = new Point(479, 122);
            btnBrowser.Name = "btnBrowser";
            btnBrowser.Size = new Size(126, 58);
            btnBrowser.TabIndex = 4;
            btnBrowser.Values.Text = "Browser";
            btnBrowser.Click += new EventHandler(btnBrowser_Click);
            // 
            // kryptonLabel1
            // 
            kryptonLabel1.Location = new Point(262, 44);
            kryptonLabel1.Name = "kryptonLabel1";
            kryptonLabel1.Size = new Size(65, 37);
            kryptonLabel1.TabIndex = 0;
            kryptonLabel1.Values.Text = "Text:";
            // 
            // pictureBox1
            // 
            pictureBox1.Location = new Point(329, 102);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(100, 100);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 3;
            pictureBox1.TabStop = false;
            // 
            // txtName
            // 
            txtName.Location = new Point(329, 42);
            txtName.Name = "txtName";
            txtName.Size = new Size(276, 39);
            txtName.TabIndex = 1;
            // 
            // kryptonLabel2
            // 
            kryptonLabel2.Location = new Point(239, 122);
            kryptonLabel2.Name = "kryptonLabel2";
            kryptonLabel2.Size = new Size(88, 37);
            kryptonLabel2.TabIndex = 2;
            kryptonLabel2.Values.Text = "Image:";
            // 
            // dgvImg
            // 
            dgvImg.AllowUserToAddRows = false;
            dgvImg.AllowUserToDeleteRows = false;
            dgvImg.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvImg.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvImg.Columns.AddRange(new DataGridViewColumn[] { Column1, Column2, Column3 });
            dgvImg.Dock = DockStyle.Fill;
            dgvImg.Location = new Point(0, 239);
            dgvImg.Name = "dgvImg";
            dgvImg.PaletteMode = PaletteMode.Microsoft365Blue;
            dgvImg.ReadOnly = true;
            dgvImg.RowHeadersWidth = 82;
            dgvImg.RowTemplate.Height = 37;
            dgvImg.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvImg.Size = new Size(1025, 446);
            dgvImg.TabIndex = 6;
            // 
            // Column1
            // 
            Column1.DataPropertyName = "Id";
            Column1.FillWeight = 37.27811F;
            Column1.HeaderText = "Id";
            Column1.MinimumWidth = 10;
            Column1.Name = "Column1";
            Column1.ReadOnly = true;
            // 
            // Column2
            // 
            Column2.DataPropertyName = "Name";
            Column2.FillWeight = 37.27811F;
            Column2.HeaderText = "Name";
            Column2.MinimumWidth = 10;
            Column2.Name = "Column2";
            Column2.ReadOnly = true;
            // 
            // Column3
            // 
            Column3.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            Column3.DataPropertyName = "Image";
            Column3.HeaderText = "Image";
            Column3.ImageLayout = DataGridViewImageCellLayout.Zoom;
            Column3.MinimumWidth = 100;
            Column3.Name = "Column3";
            Column3.ReadOnly = true;
            // 
            // FrmEmoji
            // 
            AutoScaleDimensions = new SizeF(12F, 24F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1025, 685);
            Controls.Add(kryptonPanel1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "FrmEmoji";
            StartPosition = FormStartPosition.CenterParent;
            Text = "FrmEmoji";
            Load += new EventHandler(FrmEmoji_Load);
            ((ISupportInitialize)kryptonPanel1).EndInit();
            kryptonPanel1.ResumeLayout(false);
            ((ISupportInitialize)kryptonPanel2).EndInit();
            kryptonPanel2.ResumeLayout(false);
            kryptonPanel2.PerformLayout();
            ((ISupportInitialize)pictureBox1).EndInit();
            ((ISupportInitialize)dgvImg).EndInit();
            ResumeLayout(false);
        }
    }
}
