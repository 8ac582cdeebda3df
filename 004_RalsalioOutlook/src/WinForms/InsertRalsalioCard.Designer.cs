namespace Ralsalio.Outlook.WinForms
{
    public partial class InsertRalsalioCard
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InsertRalsalioCard));
            BackGroundPanel = new System.Windows.Forms.Panel();
            Line = new System.Windows.Forms.Panel();
            PictureBackgroundPanel = new System.Windows.Forms.Panel();
            PicturePanel = new System.Windows.Forms.Panel();
            Picture = new System.Windows.Forms.PictureBox();
            Cancel_Button = new System.Windows.Forms.Button();
            OKButton = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            listView1 = new System.Windows.Forms.ListView();
            BackGroundPanel.SuspendLayout();
            PictureBackgroundPanel.SuspendLayout();
            PicturePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(Picture)).BeginInit();
            this.SuspendLayout();
            // 
            // BackGroundPanel
            // 
            BackGroundPanel.Controls.Add(Line);
            BackGroundPanel.Controls.Add(PictureBackgroundPanel);
            BackGroundPanel.Controls.Add(Cancel_Button);
            BackGroundPanel.Controls.Add(OKButton);
            BackGroundPanel.Controls.Add(label1);
            BackGroundPanel.Controls.Add(listView1);
            BackGroundPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            BackGroundPanel.Location = new System.Drawing.Point(0, 0);
            BackGroundPanel.Name = "BackGroundPanel";
            BackGroundPanel.Size = new System.Drawing.Size(509, 479);
            BackGroundPanel.TabIndex = 0;
            // 
            // Line
            // 
            Line.BackColor = System.Drawing.Color.Silver;
            Line.Location = new System.Drawing.Point(144, 188);
            Line.Name = "Line";
            Line.Size = new System.Drawing.Size(350, 1);
            Line.TabIndex = 6;
            // 
            // PictureBackgroundPanel
            // 
            PictureBackgroundPanel.Controls.Add(PicturePanel);
            PictureBackgroundPanel.Location = new System.Drawing.Point(12, 197);
            PictureBackgroundPanel.Name = "PictureBackgroundPanel";
            PictureBackgroundPanel.Size = new System.Drawing.Size(485, 241);
            PictureBackgroundPanel.TabIndex = 5;
            // 
            // PicturePanel
            // 
            PicturePanel.Controls.Add(Picture);
            PicturePanel.Location = new System.Drawing.Point(143, 17);
            PicturePanel.Name = "PicturePanel";
            PicturePanel.Size = new System.Drawing.Size(200, 200);
            PicturePanel.TabIndex = 2;
            // 
            // Picture
            // 
            Picture.BackColor = System.Drawing.SystemColors.Control;
            Picture.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            Picture.Dock = System.Windows.Forms.DockStyle.Fill;
            Picture.Location = new System.Drawing.Point(0, 0);
            Picture.Name = "Picture";
            Picture.Size = new System.Drawing.Size(200, 200);
            Picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            Picture.TabIndex = 0;
            Picture.TabStop = false;
            Picture.DoubleClick += new System.EventHandler(Picture_DoubleClick);
            // 
            // Cancel_Button
            // 
            Cancel_Button.Location = new System.Drawing.Point(422, 444);
            Cancel_Button.Name = "Cancel_Button";
            Cancel_Button.Size = new System.Drawing.Size(75, 23);
            Cancel_Button.TabIndex = 4;
            Cancel_Button.Text = "Cancel";
            Cancel_Button.UseVisualStyleBackColor = true;
            Cancel_Button.Click += new System.EventHandler(CancelButton_Click);
            // 
            // OKButton
            // 
            OKButton.Location = new System.Drawing.Point(329, 444);
            OKButton.Name = "OKButton";
            OKButton.Size = new System.Drawing.Size(75, 23);
            OKButton.TabIndex = 3;
            OKButton.Text = "OK";
            OKButton.UseVisualStyleBackColor = true;
            OKButton.Click += new System.EventHandler(OKButton_Click);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(9, 181);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(140, 13);
            label1.TabIndex = 1;
            label1.Text = "RALSALIO Image Preview";
            // 
            // listView1
            // 
            listView1.Location = new System.Drawing.Point(12, 12);
            listView1.Name = "listView1";
            listView1.Size = new System.Drawing.Size(485, 156);
            listView1.TabIndex = 0;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.SelectedIndexChanged += new System.EventHandler(listView1_SelectedIndexChanged);
            listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(listView1_KeyDown);
            listView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(listView1_MouseDoubleClick);
            // 
            // InsertRalsalioCard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(509, 479);
            this.Controls.Add(BackGroundPanel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "InsertRalsalioCard";
            this.Text = "Add RALSALIO Image";
            Load += new System.EventHandler(InsertRalsalioCard_Load);
            BackGroundPanel.ResumeLayout(false);
            BackGroundPanel.PerformLayout();
            PictureBackgroundPanel.ResumeLayout(false);
            PicturePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(Picture)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel BackGroundPanel;
        private System.Windows.Forms.Button Cancel_Button;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Panel PicturePanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.PictureBox Picture;
        private System.Windows.Forms.Panel PictureBackgroundPanel;
        private System.Windows.Forms.Panel Line;
    }
}
