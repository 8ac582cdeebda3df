namespace Ralsalio.Outlook
{
    partial class FormRegion1 : Microsoft.Office.Tools.Outlook.FormRegionBase
        {

            private System.ComponentModel.IContainer components = null;

            #region Ralsalio Factory Code

            private Ralsalio.Card.Auxiliary.Outlook mOutlookData;

            public Ralsalio.Card.Auxiliary.Outlook OutlookData
            {
                get { return mOutlookData; }
                set { mOutlookData = value; }
            }


            #endregion

        /// <summary> 
        /// 使用されているすべてのリソースをクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディターで変更しないでください。
        /// </summary>

        private System.Windows.Forms.Integration.ElementHost CardElementHost;
        private System.Windows.Forms.Integration.ElementHost TaskElementHost;
        private System.Windows.Forms.Integration.ElementHost CategoryElementHost;
        private WPF.CardControl RalsalioCard;
        private WPF.TaskPanel TaskControl;
        private WPF.CategoryPanel CategoryControl;
        private System.Windows.Forms.Panel BottomMarginPanel;
        public System.Windows.Forms.Panel TaskPanel;
        private System.Windows.Forms.Panel RightMarginPanel;
        private System.Windows.Forms.Panel LeftMarginPanel;
        private System.Windows.Forms.Panel TopMarginPanel;
        private System.Windows.Forms.Panel TopPanel;

            private void InitializeComponent()
            {
                this.CardElementHost = new System.Windows.Forms.Integration.ElementHost();
                this.RalsalioCard = new Ralsalio.Outlook.WPF.CardControl();
                this.BottomMarginPanel = new System.Windows.Forms.Panel();
                this.TaskPanel = new System.Windows.Forms.Panel();
                this.TaskElementHost = new System.Windows.Forms.Integration.ElementHost();
                this.TaskControl = new Ralsalio.Outlook.WPF.TaskPanel();
                this.RightMarginPanel = new System.Windows.Forms.Panel();
                this.LeftMarginPanel = new System.Windows.Forms.Panel();
                this.TopMarginPanel = new System.Windows.Forms.Panel();
                this.TopPanel = new System.Windows.Forms.Panel();
                this.CategoryElementHost = new System.Windows.Forms.Integration.ElementHost();
                this.CategoryControl = new Ralsalio.Outlook.WPF.CategoryPanel();
                this.TaskPanel.SuspendLayout();
                this.TopPanel.SuspendLayout();
                this.SuspendLayout();
                // 
                // CardElementHost
                //
                this.CardElementHost.BackColor = System.Drawing.Color.Gainsboro;
                this.CardElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
                this.CardElementHost.Location = new System.Drawing.Point(10, 7);
                this.CardElementHost.Name = "CardElementHost";
                this.CardElementHost.TabIndex = 0;
                this.CardElementHost.Text = "CardElementHost";
                this.CardElementHost.Child = this.RalsalioCard;

                // BottomMarginPanel
                // 
                this.BottomMarginPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
                this.BottomMarginPanel.Location = new System.Drawing.Point(0, 635);
                this.BottomMarginPanel.Name = "BottomMarginPanel";
                this.BottomMarginPanel.Size = new System.Drawing.Size(1136, 10);
                this.BottomMarginPanel.TabIndex = 5;

                // TaskPanel
                // 
                this.TaskPanel.Controls.Add(this.TaskElementHost);
                this.TaskPanel.Dock = System.Windows.Forms.DockStyle.Top;
                this.TaskPanel.Location = new System.Drawing.Point(0, 0);
                this.TaskPanel.Name = "TaskPanel";
                this.TaskPanel.Size = new System.Drawing.Size(1136, 2);
                this.TaskPanel.TabIndex = 2;
                // 
                // TaskElementHost
                // 
                this.TaskElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
                this.TaskElementHost.Location = new System.Drawing.Point(0, 0);
                this.TaskElementHost.Name = "TaskElementHost";
                this.TaskElementHost.TabIndex = 0;
                this.TaskElementHost.Text = "TaskElementHost";
                this.TaskElementHost.Child = this.TaskControl;

                // RightMarginPanel
                // 
                this.RightMarginPanel.Dock = System.Windows.Forms.DockStyle.Right;
                this.RightMarginPanel.Location = new System.Drawing.Point(1126, 2);
                this.RightMarginPanel.Name = "RightMarginPanel";
                this.RightMarginPanel.Size = new System.Drawing.Size(10, 633);
                this.RightMarginPanel.TabIndex = 7;

                // LeftMarginPanel
                // 
                this.LeftMarginPanel.Dock = System.Windows.Forms.DockStyle.Left;
                this.LeftMarginPanel.Location = new System.Drawing.Point(0, 2);
                this.LeftMarginPanel.Name = "LeftMarginPanel";
                this.LeftMarginPanel.Size = new System.Drawing.Size(10, 633);
                this.LeftMarginPanel.TabIndex = 8;

                // TopMarginPanel
                // 
                this.TopMarginPanel.Dock = System.Windows.Forms.DockStyle.Top;
                this.TopMarginPanel.Location = new System.Drawing.Point(10, 2);
                this.TopMarginPanel.Name = "TopMarginPanel";
                this.TopMarginPanel.Size = new System.Drawing.Size(1116, 5);
                this.TopMarginPanel.TabIndex = 9;

                // TopPanel
                // 
                this.TopPanel.Controls.Add(this.CategoryElementHost);
                this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
                this.TopPanel.Location = new System.Drawing.Point(10, 2);
                this.TopPanel.Name = "TopPanel";
                this.TopPanel.Size = new System.Drawing.Size(1116, 0);
                this.TopPanel.TabIndex = 10;
                this.TopPanel.SizeChanged += new System.EventHandler(this.TopPanel_SizeChanged);

                // 
                // CategoryElementHost
                // 
                this.CategoryElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
                this.CategoryElementHost.Location = new System.Drawing.Point(0, 0);
                this.CategoryElementHost.Name = "CategoryElementHost";
                this.CategoryElementHost.TabIndex = 0;
                this.CategoryElementHost.Text = "CategoryElementHost";
                this.CategoryElementHost.Child = this.CategoryControl;

                // 
                // FormRegion1
                //
                this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
                this.BackColor = System.Drawing.Color.Gainsboro;
                this.Controls.Add(this.CardElementHost);
                this.Controls.Add(this.TopMarginPanel);
                this.Controls.Add(this.TopPanel);//v.1.3.6.7567
                this.Controls.Add(this.RightMarginPanel);
                this.Controls.Add(this.LeftMarginPanel);
                this.Controls.Add(this.BottomMarginPanel);
                this.Controls.Add(this.TaskPanel);
                this.Name = "FormRegion1";
                this.Size = new System.Drawing.Size(1136, 645);
                this.FormRegionClosed += new System.EventHandler(this.FormRegion1_FormRegionClosed);
                this.Load += new System.EventHandler(this.FormRegion1_Load);
                this.TaskPanel.ResumeLayout(false);
                this.TopPanel.ResumeLayout(false);
                this.ResumeLayout(false);

            }
            #endregion

            #region Factory で生成されたフォーム領域のマニフェストの生成

            /// <summary>
            /// このフォーム領域のマニフェストを設定します。
            /// </summary>
            /// <param name="factory">
            /// フォーム領域を管理するフォーム領域クラス FormRegion1 のファクトリのインスタンス
            /// </param>
            /// <remarks>
            /// Office は、フォーム領域を Outlook アプリケーションに登録する前に、
            /// このメソッドを呼び出します。
            /// </remarks>
            private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
            {
                if (!GlobalClass.IsExchangePresent) //v.1.3.33.13549
                {
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRegion1));

                // マニフェストを生成および登録する際にジェネレーターが使用する
                // フォーム領域の名前。名前はデザイン プロジェクトの名前空間内で
                // 一意でなければなりません。
                manifest.FormRegionName = "Ralsalio";
                // フォーム領域の種類を指定します。
                manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Replacement;

                // フォーム領域のアイコンを指定します。
                manifest.Icons.Default = ((System.Drawing.Icon)(resources.GetObject("FormRegion1.Manifest.Icons.Default")));
                manifest.Icons.Read = ((System.Drawing.Icon)(resources.GetObject("FormRegion1.Manifest.Icons.Read")));
                manifest.Icons.Unread = ((System.Drawing.Icon)(resources.GetObject("FormRegion1.Manifest.Icons.Unread")));
                manifest.Icons.Window = ((System.Drawing.Icon)(resources.GetObject("FormRegion1.Manifest.Icons.Window")));

                // チェック ボックス オプションが含まれているフォーム領域の表示オプションを設定します。
                manifest.ShowReadingPane = false;

                // オプションのチェック ボックス ダイアログ ボックスに表示されるフォーム領域のタイトル。
                manifest.Title = Product.OutlookAddIn;
                }
            }
            #endregion
    }
}
