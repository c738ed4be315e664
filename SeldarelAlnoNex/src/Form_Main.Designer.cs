namespace Seldarel.AlnoNex
{
    partial class Form_Main
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Main));
            this.toolTip_modulID = new System.Windows.Forms.ToolTip(this.components);
            this.timer_GetInf = new System.Windows.Forms.Timer(this.components);
            this.statusStrip_main = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel_TTPstatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.tabControl_Main = new System.Windows.Forms.TabControl();
            this.tabPage_BatReplace = new System.Windows.Forms.TabPage();
            this.dataGridView_Module = new System.Windows.Forms.DataGridView();
            this.tabPage_Receiver = new System.Windows.Forms.TabPage();
            this.dataGridView_Receiver = new System.Windows.Forms.DataGridView();
            this.tabPage_Debug = new System.Windows.Forms.TabPage();
            this.textBox_debug = new System.Windows.Forms.TextBox();
            this.backgroundWorker_ReadOut = new System.ComponentModel.BackgroundWorker();
            this.statusStrip_Fortschritt = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel_action = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressBar_main = new System.Windows.Forms.ToolStripProgressBar();
            this.timer_Start = new System.Windows.Forms.Timer(this.components);
            this.statusStrip_main.SuspendLayout();
            this.tabControl_Main.SuspendLayout();
            this.tabPage_BatReplace.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Module)).BeginInit();
            this.tabPage_Receiver.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Receiver)).BeginInit();
            this.tabPage_Debug.SuspendLayout();
            this.statusStrip_Fortschritt.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer_GetInf
            // 
            this.timer_GetInf.Interval = 5000;
            this.timer_GetInf.Tick += new System.EventHandler(this.timer_GetInf_Tick);
            // 
            // statusStrip_main
            // 
            this.statusStrip_main.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel_TTPstatus});
            resources.ApplyResources(this.statusStrip_main, "statusStrip_main");
            this.statusStrip_main.Name = "statusStrip_main";
            // 
            // toolStripStatusLabel_TTPstatus
            // 
            resources.ApplyResources(this.toolStripStatusLabel_TTPstatus, "toolStripStatusLabel_TTPstatus");
            this.toolStripStatusLabel_TTPstatus.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.toolStripStatusLabel_TTPstatus.DoubleClickEnabled = true;
            this.toolStripStatusLabel_TTPstatus.ForeColor = System.Drawing.SystemColors.GrayText;
            this.toolStripStatusLabel_TTPstatus.Name = "toolStripStatusLabel_TTPstatus";
            this.toolStripStatusLabel_TTPstatus.DoubleClick += new System.EventHandler(this.toolStripStatusLabel_TTPstatus_DoubleClick);
            // 
            // tabControl_Main
            // 
            resources.ApplyResources(this.tabControl_Main, "tabControl_Main");
            this.tabControl_Main.Controls.Add(this.tabPage_BatReplace);
            this.tabControl_Main.Controls.Add(this.tabPage_Receiver);
            this.tabControl_Main.Controls.Add(this.tabPage_Debug);
            this.tabControl_Main.Name = "tabControl_Main";
            this.tabControl_Main.SelectedIndex = 0;
            // 
            // tabPage_BatReplace
            // 
            this.tabPage_BatReplace.Controls.Add(this.dataGridView_Module);
            resources.ApplyResources(this.tabPage_BatReplace, "tabPage_BatReplace");
            this.tabPage_BatReplace.Name = "tabPage_BatReplace";
            this.tabPage_BatReplace.UseVisualStyleBackColor = true;
            // 
            // dataGridView_Module
            // 
            this.dataGridView_Module.AllowUserToAddRows = false;
            this.dataGridView_Module.AllowUserToDeleteRows = false;
            this.dataGridView_Module.AllowUserToResizeRows = false;
            this.dataGridView_Module.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dataGridView_Module, "dataGridView_Module");
            this.dataGridView_Module.MultiSelect = false;
            this.dataGridView_Module.Name = "dataGridView_Module";
            this.dataGridView_Module.ReadOnly = true;
            this.dataGridView_Module.RowHeadersVisible = false;
            this.dataGridView_Module.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView_Module.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_Module_CellContentClick);
            // 
            // tabPage_Receiver
            // 
            this.tabPage_Receiver.Controls.Add(this.dataGridView_Receiver);
            resources.ApplyResources(this.tabPage_Receiver, "tabPage_Receiver");
            this.tabPage_Receiver.Name = "tabPage_Receiver";
            this.tabPage_Receiver.UseVisualStyleBackColor = true;
            // 
            // dataGridView_Receiver
            // 
            this.dataGridView_Receiver.AllowUserToAddRows = false;
            this.dataGridView_Receiver.AllowUserToDeleteRows = false;
            this.dataGridView_Receiver.AllowUserToOrderColumns = true;
            this.dataGridView_Receiver.AllowUserToResizeRows = false;
            this.dataGridView_Receiver.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dataGridView_Receiver, "dataGridView_Receiver");
            this.dataGridView_Receiver.MultiSelect = false;
            this.dataGridView_Receiver.Name = "dataGridView_Receiver";
            this.dataGridView_Receiver.ReadOnly = true;
            this.dataGridView_Receiver.RowHeadersVisible = false;
            this.dataGridView_Receiver.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView_Receiver.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_Receiver_CellClick);
            // 
            // tabPage_Debug
            // 
            this.tabPage_Debug.Controls.Add(this.textBox_debug);
            resources.ApplyResources(this.tabPage_Debug, "tabPage_Debug");
            this.tabPage_Debug.Name = "tabPage_Debug";
            this.tabPage_Debug.UseVisualStyleBackColor = true;
            // 
            // textBox_debug
            // 
            resources.ApplyResources(this.textBox_debug, "textBox_debug");
            this.textBox_debug.Name = "textBox_debug";
            // 
            // backgroundWorker_ReadOut
            // 
            this.backgroundWorker_ReadOut.WorkerReportsProgress = true;
            this.backgroundWorker_ReadOut.WorkerSupportsCancellation = true;
            this.backgroundWorker_ReadOut.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_ReadOut_DoWork);
            this.backgroundWorker_ReadOut.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ReadOut_ProgressChanged);
            this.backgroundWorker_ReadOut.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_ReadOut_RunWorkerCompleted);
            // 
            // statusStrip_Fortschritt
            // 
            this.statusStrip_Fortschritt.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel_action,
            this.progressBar_main});
            resources.ApplyResources(this.statusStrip_Fortschritt, "statusStrip_Fortschritt");
            this.statusStrip_Fortschritt.Name = "statusStrip_Fortschritt";
            this.statusStrip_Fortschritt.SizingGrip = false;
            // 
            // toolStripStatusLabel_action
            // 
            resources.ApplyResources(this.toolStripStatusLabel_action, "toolStripStatusLabel_action");
            this.toolStripStatusLabel_action.Name = "toolStripStatusLabel_action";
            // 
            // progressBar_main
            // 
            this.progressBar_main.Name = "progressBar_main";
            resources.ApplyResources(this.progressBar_main, "progressBar_main");
            // 
            // timer_Start
            // 
            this.timer_Start.Interval = 200;
            this.timer_Start.Tick += new System.EventHandler(this.timer_Start_Tick);
            // 
            // Form_Main
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.statusStrip_Fortschritt);
            this.Controls.Add(this.tabControl_Main);
            this.Controls.Add(this.statusStrip_main);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_Main";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Main_FormClosing);
            this.Load += new System.EventHandler(this.Form_Main_Load);
            this.statusStrip_main.ResumeLayout(false);
            this.statusStrip_main.PerformLayout();
            this.tabControl_Main.ResumeLayout(false);
            this.tabPage_BatReplace.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Module)).EndInit();
            this.tabPage_Receiver.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Receiver)).EndInit();
            this.tabPage_Debug.ResumeLayout(false);
            this.tabPage_Debug.PerformLayout();
            this.statusStrip_Fortschritt.ResumeLayout(false);
            this.statusStrip_Fortschritt.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolTip toolTip_modulID;
        private System.Windows.Forms.Timer timer_GetInf;
        public System.Windows.Forms.StatusStrip statusStrip_main;
        private System.Windows.Forms.TabControl tabControl_Main;
        private System.Windows.Forms.TabPage tabPage_BatReplace;
        private System.Windows.Forms.TabPage tabPage_Debug;
        public System.Windows.Forms.TextBox textBox_debug;
        public System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_TTPstatus;
        private System.Windows.Forms.TabPage tabPage_Receiver;
        private System.Windows.Forms.DataGridView dataGridView_Receiver;
        private System.ComponentModel.BackgroundWorker backgroundWorker_ReadOut;
        private System.Windows.Forms.DataGridView dataGridView_Module;
        private System.Windows.Forms.StatusStrip statusStrip_Fortschritt;
        public System.Windows.Forms.ToolStripProgressBar progressBar_main;
        public System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_action;
        private System.Windows.Forms.Timer timer_Start;
        private System.Windows.Forms.TabPage tabPage_BatReplaceBackup;
    }
}
