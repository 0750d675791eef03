namespace IxviNo
{
    partial class FormQRCoder
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IxviNo.FormQRCoder));
            this.BoxQRCoder = new System.Windows.Forms.PictureBox();
            this.CmbIp = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ViewDevice = new System.Windows.Forms.DataGridView();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewButtonColumn();
            this.TxtNote = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.PanelDevice = new System.Windows.Forms.Panel();
            this.PanelDeviceAnimal = new System.Windows.Forms.Panel();
            this.ViewDeviceAnimal = new System.Windows.Forms.DataGridView();
            this.toolStrip8 = new System.Windows.Forms.ToolStrip();
            this.BtnBinding = new System.Windows.Forms.ToolStripButton();
            this.BtnRemoveAnimal = new System.Windows.Forms.ToolStripButton();
            this.StripDeviceAnimal = new System.Windows.Forms.ToolStrip();
            this.PanelAnimal = new System.Windows.Forms.Panel();
            this.ViewAnimal = new System.Windows.Forms.DataGridView();
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.BtnRepair = new System.Windows.Forms.ToolStripButton();
            this.StripAnimal = new System.Windows.Forms.ToolStrip();
            this.BtnNext = new System.Windows.Forms.Button();
            this.BtnPrevious = new System.Windows.Forms.Button();
            this.TimerContent = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.dataGridViewTextBoxColumn32 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn33 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column20 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn34 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn35 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column21 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn36 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column22 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn37 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn38 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn40 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column18 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column17 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column19 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column14 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn9 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn10 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.BoxQRCoder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ViewDevice)).BeginInit();
            this.panel1.SuspendLayout();
            this.PanelDevice.SuspendLayout();
            this.PanelDeviceAnimal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ViewDeviceAnimal)).BeginInit();
            this.toolStrip8.SuspendLayout();
            this.PanelAnimal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ViewAnimal)).BeginInit();
            this.toolStrip7.SuspendLayout();
            this.SuspendLayout();
            // 
            // BoxQRCoder
            // 
            this.BoxQRCoder.Location = new System.Drawing.Point(738, 378);
            this.BoxQRCoder.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BoxQRCoder.Name = "BoxQRCoder";
            this.BoxQRCoder.Size = new System.Drawing.Size(280, 280);
            this.BoxQRCoder.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.BoxQRCoder.TabIndex = 0;
            this.BoxQRCoder.TabStop = false;
            // 
            // CmbIp
            // 
            this.CmbIp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CmbIp.FormattingEnabled = true;
            this.CmbIp.Location = new System.Drawing.Point(738, 314);
            this.CmbIp.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.CmbIp.Name = "CmbIp";
            this.CmbIp.Size = new System.Drawing.Size(279, 24);
            this.CmbIp.TabIndex = 1;
            this.CmbIp.SelectedIndexChanged += new System.EventHandler(this.CmbIp_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(735, 342);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(295, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "请选择和移动终端相同局域网网段的地址";
            // 
            // ViewDevice
            // 
            this.ViewDevice.AllowUserToAddRows = false;
            this.ViewDevice.AllowUserToDeleteRows = false;
            this.ViewDevice.BackgroundColor = System.Drawing.Color.LightBlue;
            this.ViewDevice.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ViewDevice.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column3,
            this.Column1,
            this.Column4,
            this.Column2});
            this.ViewDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ViewDevice.Location = new System.Drawing.Point(0, 0);
            this.ViewDevice.MultiSelect = false;
            this.ViewDevice.Name = "ViewDevice";
            this.ViewDevice.ReadOnly = true;
            this.ViewDevice.RowHeadersVisible = false;
            this.ViewDevice.RowTemplate.Height = 23;
            this.ViewDevice.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ViewDevice.Size = new System.Drawing.Size(997, 88);
            this.ViewDevice.TabIndex = 4;
            this.ViewDevice.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ViewDevice_CellContentClick);
            // 
            // Column3
            // 
            this.Column3.HeaderText = "IP";
            this.Column3.MinimumWidth = 150;
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            this.Column3.Width = 150;
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column1.HeaderText = "设备编号";
            this.Column1.MinimumWidth = 200;
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Column4
            // 
            this.Column4.HeaderText = "状态";
            this.Column4.MinimumWidth = 100;
            this.Column4.Name = "Column4";
            this.Column4.ReadOnly = true;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "";
            this.Column2.MinimumWidth = 100;
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            this.Column2.Text = "断开连接";
            this.Column2.UseColumnTextForButtonValue = true;
            // 
            // TxtNote
            // 
            this.TxtNote.Location = new System.Drawing.Point(13, 367);
            this.TxtNote.Multiline = true;
            this.TxtNote.Name = "TxtNote";
            this.TxtNote.ReadOnly = true;
            this.TxtNote.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TxtNote.Size = new System.Drawing.Size(701, 291);
            this.TxtNote.TabIndex = 5;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.PanelDevice);
            this.panel1.Controls.Add(this.PanelDeviceAnimal);
            this.panel1.Controls.Add(this.PanelAnimal);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1039, 280);
            this.panel1.TabIndex = 6;
            // 
            // PanelDevice
            // 
            this.PanelDevice.Controls.Add(this.ViewDevice);
            this.PanelDevice.Location = new System.Drawing.Point(3, 206);
            this.PanelDevice.Name = "PanelDevice";
            this.PanelDevice.Size = new System.Drawing.Size(997, 88);
            this.PanelDevice.TabIndex = 2;
            // 
            // PanelDeviceAnimal
            // 
            this.PanelDeviceAnimal.Controls.Add(this.ViewDeviceAnimal);
            this.PanelDeviceAnimal.Controls.Add(this.toolStrip8);
            this.PanelDeviceAnimal.Controls.Add(this.StripDeviceAnimal);
            this.PanelDeviceAnimal.Location = new System.Drawing.Point(3, 90);
            this.PanelDeviceAnimal.Name = "PanelDeviceAnimal";
            this.PanelDeviceAnimal.Size = new System.Drawing.Size(997, 107);
            this.PanelDeviceAnimal.TabIndex = 1;
            // 
            // ViewDeviceAnimal
            // 
            this.ViewDeviceAnimal.AllowUserToAddRows = false;
            this.ViewDeviceAnimal.AllowUserToDeleteRows = false;
            this.ViewDeviceAnimal.BackgroundColor = System.Drawing.Color.LightBlue;
            this.ViewDeviceAnimal.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ViewDeviceAnimal.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn32,
            this.dataGridViewTextBoxColumn33,
            this.Column20,
            this.dataGridViewTextBoxColumn34,
            this.dataGridViewTextBoxColumn35,
            this.Column21,
            this.dataGridViewTextBoxColumn36,
            this.Column22,
            this.dataGridViewTextBoxColumn37,
            this.dataGridViewTextBoxColumn38,
            this.dataGridViewTextBoxColumn40});
            this.ViewDeviceAnimal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ViewDeviceAnimal.Location = new System.Drawing.Point(0, 25);
            this.ViewDeviceAnimal.MultiSelect = false;
            this.ViewDeviceAnimal.Name = "ViewDeviceAnimal";
            this.ViewDeviceAnimal.ReadOnly = true;
            this.ViewDeviceAnimal.RowTemplate.Height = 23;
            this.ViewDeviceAnimal.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ViewDeviceAnimal.Size = new System.Drawing.Size(997, 57);
            this.ViewDeviceAnimal.TabIndex = 25;
            // 
            // toolStrip8
            // 
            this.toolStrip8.Font = new System.Drawing.Font("宋体", 12F);
            this.toolStrip8.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BtnBinding,
            this.BtnRemoveAnimal});
            this.toolStrip8.Location = new System.Drawing.Point(0, 0);
            this.toolStrip8.Name = "toolStrip8";
            this.toolStrip8.Size = new System.Drawing.Size(997, 25);
            this.toolStrip8.TabIndex = 24;
            this.toolStrip8.Text = "toolStrip8";
            // 
            // BtnBinding
            // 
            this.BtnBinding.Image = global::IxviNo.Properties.Resources.add;
            this.BtnBinding.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnBinding.Name = "BtnBinding";
            this.BtnBinding.Size = new System.Drawing.Size(59, 22);
            this.BtnBinding.Text = "导入";
            this.BtnBinding.Click += new System.EventHandler(this.BtnBinding_Click);
            // 
            // BtnRemoveAnimal
            // 
            this.BtnRemoveAnimal.ForeColor = System.Drawing.Color.Red;
            this.BtnRemoveAnimal.Image = global::IxviNo.Properties.Resources.delete;
            this.BtnRemoveAnimal.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnRemoveAnimal.Name = "BtnRemoveAnimal";
            this.BtnRemoveAnimal.Size = new System.Drawing.Size(59, 22);
            this.BtnRemoveAnimal.Text = "删除";
            this.BtnRemoveAnimal.Click += new System.EventHandler(this.BtnRemoveAnimal_Click);
            // 
            // StripDeviceAnimal
            // 
            this.StripDeviceAnimal.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.StripDeviceAnimal.Font = new System.Drawing.Font("Microsoft YaHei UI", 12F);
            this.StripDeviceAnimal.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.StripDeviceAnimal.Location = new System.Drawing.Point(0, 82);
            this.StripDeviceAnimal.Name = "StripDeviceAnimal";
            this.StripDeviceAnimal.Size = new System.Drawing.Size(997, 25);
            this.StripDeviceAnimal.TabIndex = 23;
            this.StripDeviceAnimal.Text = "toolStrip2";
            // 
            // PanelAnimal
            // 
            this.PanelAnimal.Controls.Add(this.ViewAnimal);
            this.PanelAnimal.Controls.Add(this.toolStrip7);
            this.PanelAnimal.Controls.Add(this.StripAnimal);
            this.PanelAnimal.Location = new System.Drawing.Point(3, 3);
            this.PanelAnimal.Name = "PanelAnimal";
            this.PanelAnimal.Size = new System.Drawing.Size(997, 84);
            this.PanelAnimal.TabIndex = 0;
            // 
            // ViewAnimal
            // 
            this.ViewAnimal.AllowUserToAddRows = false;
            this.ViewAnimal.AllowUserToDeleteRows = false;
            this.ViewAnimal.BackgroundColor = System.Drawing.Color.LightBlue;
            this.ViewAnimal.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ViewAnimal.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn5,
            this.Column18,
            this.dataGridViewTextBoxColumn3,
            this.dataGridViewTextBoxColumn4,
            this.Column17,
            this.dataGridViewTextBoxColumn8,
            this.Column19,
            this.dataGridViewTextBoxColumn7,
            this.dataGridViewTextBoxColumn6,
            this.Column14,
            this.dataGridViewTextBoxColumn9,
            this.dataGridViewTextBoxColumn10});
            this.ViewAnimal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ViewAnimal.Location = new System.Drawing.Point(0, 25);
            this.ViewAnimal.Name = "ViewAnimal";
            this.ViewAnimal.ReadOnly = true;
            this.ViewAnimal.RowTemplate.Height = 23;
            this.ViewAnimal.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ViewAnimal.Size = new System.Drawing.Size(997, 34);
            this.ViewAnimal.TabIndex = 22;
            // 
            // toolStrip7
            // 
            this.toolStrip7.Font = new System.Drawing.Font("宋体", 12F);
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BtnRepair});
            this.toolStrip7.Location = new System.Drawing.Point(0, 0);
            this.toolStrip7.Name = "toolStrip7";
            this.toolStrip7.Size = new System.Drawing.Size(997, 25);
            this.toolStrip7.TabIndex = 21;
            this.toolStrip7.Text = "toolStrip7";
            // 
            // BtnRepair
            // 
            this.BtnRepair.Image = global::IxviNo.Properties.Resources.repair;
            this.BtnRepair.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnRepair.Name = "BtnRepair";
            this.BtnRepair.Size = new System.Drawing.Size(59, 22);
            this.BtnRepair.Text = "修复";
            this.BtnRepair.Click += new System.EventHandler(this.BtnRepair_Click);
            // 
            // StripAnimal
            // 
            this.StripAnimal.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.StripAnimal.Font = new System.Drawing.Font("Microsoft YaHei UI", 12F);
            this.StripAnimal.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.StripAnimal.Location = new System.Drawing.Point(0, 59);
            this.StripAnimal.Name = "StripAnimal";
            this.StripAnimal.Size = new System.Drawing.Size(997, 25);
            this.StripAnimal.TabIndex = 19;
            this.StripAnimal.Text = "toolStrip2";
            // 
            // BtnNext
            // 
            this.BtnNext.Enabled = false;
            this.BtnNext.Location = new System.Drawing.Point(124, 314);
            this.BtnNext.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnNext.Name = "BtnNext";
            this.BtnNext.Size = new System.Drawing.Size(100, 31);
            this.BtnNext.TabIndex = 11;
            this.BtnNext.Text = "下一步";
            this.BtnNext.UseVisualStyleBackColor = true;
            this.BtnNext.Click += new System.EventHandler(this.BtnNext_Click);
            // 
            // BtnPrevious
            // 
            this.BtnPrevious.Enabled = false;
            this.BtnPrevious.Location = new System.Drawing.Point(16, 314);
            this.BtnPrevious.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnPrevious.Name = "BtnPrevious";
            this.BtnPrevious.Size = new System.Drawing.Size(100, 31);
            this.BtnPrevious.TabIndex = 11;
            this.BtnPrevious.Text = "上一步";
            this.BtnPrevious.UseVisualStyleBackColor = true;
            this.BtnPrevious.Click += new System.EventHandler(this.BtnPrevious_Click);
            // 
            // TimerContent
            // 
            this.TimerContent.Interval = 1000;
            this.TimerContent.Tick += new System.EventHandler(this.TimerContent_Tick);
            // 
            // dataGridViewTextBoxColumn32
            // 
            this.dataGridViewTextBoxColumn32.HeaderText = "序号";
            this.dataGridViewTextBoxColumn32.Name = "dataGridViewTextBoxColumn32";
            this.dataGridViewTextBoxColumn32.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn33
            // 
            this.dataGridViewTextBoxColumn33.HeaderText = "可视编号";
            this.dataGridViewTextBoxColumn33.Name = "dataGridViewTextBoxColumn33";
            this.dataGridViewTextBoxColumn33.ReadOnly = true;
            // 
            // Column20
            // 
            this.Column20.HeaderText = "辅助标记";
            this.Column20.Name = "Column20";
            this.Column20.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn34
            // 
            this.dataGridViewTextBoxColumn34.HeaderText = "无源标签编号";
            this.dataGridViewTextBoxColumn34.MinimumWidth = 250;
            this.dataGridViewTextBoxColumn34.Name = "dataGridViewTextBoxColumn34";
            this.dataGridViewTextBoxColumn34.ReadOnly = true;
            this.dataGridViewTextBoxColumn34.Width = 250;
            // 
            // dataGridViewTextBoxColumn35
            // 
            this.dataGridViewTextBoxColumn35.HeaderText = "有源标签编号";
            this.dataGridViewTextBoxColumn35.MinimumWidth = 150;
            this.dataGridViewTextBoxColumn35.Name = "dataGridViewTextBoxColumn35";
            this.dataGridViewTextBoxColumn35.ReadOnly = true;
            this.dataGridViewTextBoxColumn35.Width = 150;
            // 
            // Column21
            // 
            this.Column21.HeaderText = "性别";
            this.Column21.MinimumWidth = 80;
            this.Column21.Name = "Column21";
            this.Column21.ReadOnly = true;
            this.Column21.Width = 80;
            // 
            // dataGridViewTextBoxColumn36
            // 
            this.dataGridViewTextBoxColumn36.HeaderText = "动物品种";
            this.dataGridViewTextBoxColumn36.Name = "dataGridViewTextBoxColumn36";
            this.dataGridViewTextBoxColumn36.ReadOnly = true;
            // 
            // Column22
            // 
            this.Column22.HeaderText = "月龄";
            this.Column22.Name = "Column22";
            this.Column22.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn37
            // 
            this.dataGridViewTextBoxColumn37.HeaderText = "舍栏编号";
            this.dataGridViewTextBoxColumn37.Name = "dataGridViewTextBoxColumn37";
            this.dataGridViewTextBoxColumn37.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn38
            // 
            this.dataGridViewTextBoxColumn38.HeaderText = "牧场名称";
            this.dataGridViewTextBoxColumn38.Name = "dataGridViewTextBoxColumn38";
            this.dataGridViewTextBoxColumn38.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn40
            // 
            this.dataGridViewTextBoxColumn40.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn40.HeaderText = "备注";
            this.dataGridViewTextBoxColumn40.MinimumWidth = 100;
            this.dataGridViewTextBoxColumn40.Name = "dataGridViewTextBoxColumn40";
            this.dataGridViewTextBoxColumn40.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "序号";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn5
            // 
            this.dataGridViewTextBoxColumn5.HeaderText = "可视耳号";
            this.dataGridViewTextBoxColumn5.MinimumWidth = 200;
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.ReadOnly = true;
            this.dataGridViewTextBoxColumn5.Width = 200;
            // 
            // Column18
            // 
            this.Column18.HeaderText = "辅助标记";
            this.Column18.MinimumWidth = 100;
            this.Column18.Name = "Column18";
            this.Column18.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.HeaderText = "无源标签编号";
            this.dataGridViewTextBoxColumn3.MinimumWidth = 220;
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Width = 220;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.HeaderText = "有源标签编号";
            this.dataGridViewTextBoxColumn4.MinimumWidth = 170;
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            this.dataGridViewTextBoxColumn4.Width = 170;
            // 
            // Column17
            // 
            this.Column17.HeaderText = "性别";
            this.Column17.MinimumWidth = 80;
            this.Column17.Name = "Column17";
            this.Column17.ReadOnly = true;
            this.Column17.Width = 80;
            // 
            // dataGridViewTextBoxColumn8
            // 
            this.dataGridViewTextBoxColumn8.HeaderText = "动物品种";
            this.dataGridViewTextBoxColumn8.Name = "dataGridViewTextBoxColumn8";
            this.dataGridViewTextBoxColumn8.ReadOnly = true;
            // 
            // Column19
            // 
            this.Column19.HeaderText = "月龄";
            this.Column19.MinimumWidth = 100;
            this.Column19.Name = "Column19";
            this.Column19.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn7
            // 
            this.dataGridViewTextBoxColumn7.HeaderText = "舍栏";
            this.dataGridViewTextBoxColumn7.MinimumWidth = 100;
            this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
            this.dataGridViewTextBoxColumn7.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn6
            // 
            this.dataGridViewTextBoxColumn6.HeaderText = "牧场";
            this.dataGridViewTextBoxColumn6.MinimumWidth = 100;
            this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
            this.dataGridViewTextBoxColumn6.ReadOnly = true;
            // 
            // Column14
            // 
            this.Column14.HeaderText = "报警";
            this.Column14.Name = "Column14";
            this.Column14.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn9
            // 
            this.dataGridViewTextBoxColumn9.HeaderText = "状态";
            this.dataGridViewTextBoxColumn9.Name = "dataGridViewTextBoxColumn9";
            this.dataGridViewTextBoxColumn9.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn10
            // 
            this.dataGridViewTextBoxColumn10.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn10.HeaderText = "备注";
            this.dataGridViewTextBoxColumn10.MinimumWidth = 100;
            this.dataGridViewTextBoxColumn10.Name = "dataGridViewTextBoxColumn10";
            this.dataGridViewTextBoxColumn10.ReadOnly = true;
            // 
            // FormQRCoder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1039, 670);
            this.Controls.Add(this.BtnPrevious);
            this.Controls.Add(this.BtnNext);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.TxtNote);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.CmbIp);
            this.Controls.Add(this.BoxQRCoder);
            this.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormQRCoder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PDA数据采集";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormQRCoder_FormClosing);
            this.Load += new System.EventHandler(this.FormQRCoder_Load);
            ((System.ComponentModel.ISupportInitialize)(this.BoxQRCoder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ViewDevice)).EndInit();
            this.panel1.ResumeLayout(false);
            this.PanelDevice.ResumeLayout(false);
            this.PanelDeviceAnimal.ResumeLayout(false);
            this.PanelDeviceAnimal.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ViewDeviceAnimal)).EndInit();
            this.toolStrip8.ResumeLayout(false);
            this.toolStrip8.PerformLayout();
            this.PanelAnimal.ResumeLayout(false);
            this.PanelAnimal.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ViewAnimal)).EndInit();
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox BoxQRCoder;
        private System.Windows.Forms.ComboBox CmbIp;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridView ViewDevice;
        private System.Windows.Forms.TextBox TxtNote;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel PanelAnimal;
        private System.Windows.Forms.Panel PanelDeviceAnimal;
        private System.Windows.Forms.ToolStrip StripAnimal;
        private System.Windows.Forms.ToolStrip toolStrip8;
        private System.Windows.Forms.ToolStripButton BtnBinding;
        private System.Windows.Forms.ToolStripButton BtnRemoveAnimal;
        private System.Windows.Forms.ToolStrip StripDeviceAnimal;
        private System.Windows.Forms.ToolStrip toolStrip7;
        private System.Windows.Forms.ToolStripButton BtnRepair;
        private System.Windows.Forms.Button BtnNext;
        private System.Windows.Forms.Button BtnPrevious;
        private System.Windows.Forms.Panel PanelDevice;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column4;
        private System.Windows.Forms.DataGridViewButtonColumn Column2;
        private System.Windows.Forms.DataGridView ViewDeviceAnimal;
        private System.Windows.Forms.DataGridView ViewAnimal;
        private System.Windows.Forms.Timer TimerContent;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn32;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn33;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column20;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn34;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn35;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column21;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn36;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column22;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn37;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn38;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn40;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column18;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column17;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn8;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column19;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column14;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn9;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn10;
    }
}
