/*
 * Builds every grid and tab in code. On Load it reads the device types, hides the device tab
 * template, subscribes to HttpService's refresh and finished events and starts the service, then
 * fills every list. DoRefresh reloads all lists from the database, replacing each paging, and
 * reloads each opened device tab, which it finds by the string device id in its Tag.
 * Double-clicking a device clones the template into a tab for that device, whose controls are then
 * looked up by name with the id appended. The two toolbar windows refresh everything when they
 * close, and the two exports write from the pagings built by the last refresh.
 */
using NHibernate.Criterion;
using NPOI.HSSF.UserModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace IxviNo
{
    /// <summary>
    /// Main window: one paged list per tab, a tab per opened device (cloned from TabDeviceTemplate),
    /// the PDA sync and task type windows, and Excel export of animals and records. It starts the
    /// PDA service when it opens and stops it when it closes.
    /// </summary>
    public class FormMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Device types from config/deviceType.json, read by HttpService and ViewDevice.
        /// </summary>
        public static List<DeviceType> DeviceTypeList { get; set; }

        private ToolStrip toolStrip1;
        private ToolStripButton BtnQRCoder;
        private ToolStripButton BtnTaskType;
        private TabControl TabMain;
        private TabPage TabDeviceTemplate;
        private DataGridView ViewDevices, ViewAnimals, ViewRecords, ViewPastures, ViewSheds, ViewStyles, ViewPidMappings;
        private ToolStrip StripDevices, StripAnimals, StripRecords, StripPastures, StripSheds, StripStyles, StripPidMappings;
        /// <summary>
        /// Replaced on every DoRefresh; the exports read their Datas, so they export what the last
        /// refresh loaded.
        /// </summary>
        private Paging<Animal2> pagingAnimal;
        private Paging<ViewRecordInfo> pagingRecord;
        private IContainer components = null;

        public FormMain()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Loaded before HttpService.Run, so the service never runs without the device types.
            DeviceTypeList = Assistant.LoadDeviceType();
            // The template stays alive as a field for cloning but is no longer shown as a tab.
            TabMain.TabPages.Remove(TabDeviceTemplate);
            // Subscribing before Run means no event raised by the service can be missed.
            HttpService.OnRefresh += OnServiceRefresh;
            HttpService.OnFinished += OnServiceRefresh;
            HttpService.Run();
            DoRefresh();
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The handlers are removed before Stop, so nothing tries to refresh a form that is
            // closing.
            HttpService.OnRefresh -= OnServiceRefresh;
            HttpService.OnFinished -= OnServiceRefresh;
            HttpService.Stop();
        }

        /// <summary>
        /// The service raises its events on its own thread, so the lists reload through Invoke.
        /// </summary>
        private void OnServiceRefresh()
        {
            // Before the handle exists, BeginInvoke has nothing to post to, so such events are
            // dropped. BeginInvoke also keeps the service thread from waiting on the reload.
            if (IsHandleCreated)
                BeginInvoke(new Action(DoRefresh));
        }

        private void DoRefresh()
        {
            try
            {
                Show(StripDevices, ViewDevices, DBService.FindAll<DeviceEntity>(), (i, a) => new ViewDevice() { Id = i, Entity = a });
                // Only the animal and record pagings are kept, since only those two tabs export.
                pagingAnimal = Show(StripAnimals, ViewAnimals, DBService.FindAll<ViewAnimalEntity2>(), (i, a) => new Animal2() { Id = i, Entity = a });
                pagingRecord = Show(StripRecords, ViewRecords, DBService.FindAll<ViewRecordEntity>(), (i, a) => new ViewRecordInfo() { Id = i, Entity = a });
                Show(StripPastures, ViewPastures, DBService.FindAll<PastureEntity>(), (i, a) => new Pasture() { Id = i, Entity = a });
                Show(StripSheds, ViewSheds, DBService.FindAll<ViewShedPastureEntity>(), (i, a) => new ShedPasture() { Id = i, Entity = a });
                Show(StripStyles, ViewStyles, DBService.FindAll<AnimalTypeEntity>(), (i, a) => new AnimalType() { Id = i, Entity = a });
                Show(StripPidMappings, ViewPidMappings, DBService.FindAll<PidMappingEntity>(), (i, a) => new ViewPidMapping() { Id = i, Entity = a });
                foreach (TabPage page in TabMain.TabPages)
                {
                    // Only device tabs carry a string Tag; the fixed tabs from NewTab have none,
                    // so they are skipped here.
                    if (page.Tag is string deviceId)
                        ShowDevice(page, deviceId);
                }
            }
            catch (Exception ex)
            {
                // ToString rather than Message, so the stack trace is shown too.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Wraps the entities with 1-based display numbers and shows the first page, the way
        /// FormTaskType.DoRefresh does.
        /// </summary>
        private static Paging<W> Show<E, W>(ToolStrip strip, DataGridView view, List<E> entities, Func<int, E, W> wrap) where W : class
        {
            // The counter is captured by the lambda and ToList runs the Select at once, so three
            // entities get numbers 1, 2 and 3 in list order, once per call.
            int index = 1;
            var paging = new Paging<W>(strip, view, entities.Select(a => wrap(index++, a)).ToList());
            paging.ShowGui(true, null, null);
            return paging;
        }

        private void ShowDevice(TabPage page, string deviceId)
        {
            Conjunction query = Restrictions.Conjunction();
            query.Add(Restrictions.Eq("DeviceId", deviceId));
            // The names are the template's control names with the device id appended by the clone,
            // so for device id D the grid is ViewBindingD.
            Show(Find<ToolStrip>(page, "StripBinding" + deviceId), Find<DataGridView>(page, "ViewBinding" + deviceId),
                DBService.FindAll<ViewDeviceAnimalEntity2>(query), (i, a) => new ViewDeviceAnimal2() { Id = i, Entity = a });
            // The device id of a task type is part of its composite key.
            Conjunction taskQuery = Restrictions.Conjunction();
            taskQuery.Add(Restrictions.Eq("Id.DeviceId", deviceId));
            Show(Find<ToolStrip>(page, "StripDeviceTask" + deviceId), Find<DataGridView>(page, "ViewDeviceTask" + deviceId),
                DBService.FindAll<ViewDeviceTaskTypeEntity>(taskQuery), (i, a) => new DeviceTaskType() { Id = i, Entity = a });
        }

        private static T Find<T>(TabPage page, string name) where T : Control
        {
            // The string indexer searches only the page's direct children and returns null when no
            // control has that name.
            return (T)page.Controls[name];
        }

        private void ViewDevices_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on the column header gives a row index of -1.
            if (e.RowIndex < 0) return;
            // Relies on each device row's Tag holding its ViewDevice wrapper.
            var device = (ViewDevice)ViewDevices.Rows[e.RowIndex].Tag;
            string name = "TabDevice" + device.Entity.Id;
            // Each device gets one tab; a second double-click only selects the existing tab.
            if (!TabMain.TabPages.ContainsKey(name))
            {
                TabPage page = Assistant.CloneTabPage(device.Entity.Id, device.Entity.Id, name, TabDeviceTemplate);
                // This Tag is what DoRefresh uses to find the tab and reload it.
                page.Tag = device.Entity.Id;
                TabMain.TabPages.Add(page);
                ShowDevice(page, device.Entity.Id);
            }
            TabMain.SelectedTab = TabMain.TabPages[name];
        }

        private void BtnQRCoder_Click(object sender, EventArgs e)
        {
            using (var form = new FormQRCoder())
            {
                form.ShowDialog();
            }
            // Refreshes after the modal window closes so that changes made in it are shown.
            DoRefresh();
        }

        private void BtnTaskType_Click(object sender, EventArgs e)
        {
            using (var form = new FormTaskType())
            {
                form.ShowDialog();
            }
            DoRefresh();
        }

        private void BtnExportAnimal_Click(object sender, EventArgs e)
        {
            string path = AskPath("动物");
            // A cancelled save dialog exports nothing.
            if (path == null) return;
            try
            {
                HSSFWorkbook workbook = new HSSFWorkbook();
                var sheet = workbook.CreateSheet("Sheet1");
                Animal2.Export(ViewAnimals, sheet);
                for (int i = 0; i < pagingAnimal.Datas.Count; i++)
                {
                    // Data rows start at sheet row 1, which leaves row 0 for what Animal2.Export
                    // writes from the grid.
                    pagingAnimal.Datas[i].Export(sheet.CreateRow(i + 1));
                }
                // FileMode.Create overwrites a file already at that path.
                using (var fs = new FileStream(path, FileMode.Create))
                {
                    workbook.Write(fs, false);
                }
                MessageBox.Show("导出完成");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void BtnExportRecord_Click(object sender, EventArgs e)
        {
            string path = AskPath("记录");
            if (path == null) return;
            try
            {
                Assistant.Export(ViewRecords, path, pagingRecord.Datas);
                MessageBox.Show("导出完成");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private static string AskPath(string name)
        {
            // The suggested name is the given prefix followed by the current local time in
            // yyyyMMddHHmmss form, with an .xls extension.
            using (var dialog = new SaveFileDialog() { Filter = "Excel文件|*.xls", FileName = name + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls" })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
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
        /// Needs at least one header, because the last column is set to fill the remaining width.
        /// </summary>
        private static DataGridView NewGrid(string name, params string[] headers)
        {
            DataGridView view = new DataGridView();
            view.AllowUserToAddRows = false;
            view.AllowUserToDeleteRows = false;
            view.BackgroundColor = Color.LightBlue;
            view.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            for (int i = 0; i < headers.Length; i++)
            {
                // Column names are the grid name plus the index, so they stay unique within each
                // grid.
                view.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = headers[i], Name = name + "Column" + i, ReadOnly = true });
            }
            view.Columns[headers.Length - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            view.Dock = DockStyle.Fill;
            view.MultiSelect = false;
            view.Name = name;
            view.ReadOnly = true;
            view.RowTemplate.Height = 23;
            view.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            return view;
        }

        private static ToolStrip NewStrip(string name)
        {
            return new ToolStrip()
            {
                Dock = DockStyle.Bottom,
                Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134))),
                GripStyle = ToolStripGripStyle.Hidden,
                Name = name
            };
        }

        private TabPage NewTab(string name, string text, DataGridView view, ToolStrip strip, EventHandler export = null)
        {
            TabPage page = new TabPage() { Name = name, Text = text };
            page.Controls.Add(view);
            page.Controls.Add(strip);
            // Only tabs given an export handler get a second toolbar with an export button.
            if (export != null)
            {
                ToolStrip tools = new ToolStrip() { Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134))) };
                tools.Items.Add(new ToolStripButton("导出", null, export) { Name = name + "Export" });
                page.Controls.Add(tools);
            }
            return page;
        }

        /// <summary>
        /// The template is built from the same helpers as the fixed tabs and added to TabMain here;
        /// FormMain_Load removes it again before the form is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new ToolStrip();
            this.BtnQRCoder = new ToolStripButton();
            this.BtnTaskType = new ToolStripButton();
            this.TabMain = new TabControl();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.BtnQRCoder,
            this.BtnTaskType});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Text = "toolStrip1";
            // 
            // BtnQRCoder
            // 
            this.BtnQRCoder.Name = "BtnQRCoder";
            this.BtnQRCoder.Text = "PDA数据采集";
            this.BtnQRCoder.Click += new EventHandler(this.BtnQRCoder_Click);
            // 
            // BtnTaskType
            // 
            this.BtnTaskType.Name = "BtnTaskType";
            this.BtnTaskType.Text = "任务类型";
            this.BtnTaskType.Click += new EventHandler(this.BtnTaskType_Click);
            // 
            // lists
            // 
            this.ViewDevices = NewGrid("ViewDevices", "序号", "设备编号", "设备类型", "状态", "备注");
            this.ViewDevices.CellDoubleClick += new DataGridViewCellEventHandler(this.ViewDevices_CellDoubleClick);
            this.ViewAnimals = NewGrid("ViewAnimals", "序号", "可视耳号", "辅助标记", "无源标签编号", "有源标签编号", "性别", "动物品种", "月龄", "舍栏", "牧场", "报警", "状态", "备注");
            this.ViewRecords = NewGrid("ViewRecords", "序号", "可视耳号", "无源标签编号", "有源标签编号", "任务编号", "任务类型", "设备编号", "记录时间", "温度(℃)", "动物品种", "舍栏", "牧场");
            this.ViewPastures = NewGrid("ViewPastures", "序号", "牧场名称", "备注");
            this.ViewSheds = NewGrid("ViewSheds", "序号", "舍栏名称", "牧场名称", "备注");
            this.ViewStyles = NewGrid("ViewStyles", "序号", "品种名称", "备注");
            this.ViewPidMappings = NewGrid("ViewPidMappings", "序号", "PID", "映射编号");
            this.StripDevices = NewStrip("StripDevices");
            this.StripAnimals = NewStrip("StripAnimals");
            this.StripRecords = NewStrip("StripRecords");
            this.StripPastures = NewStrip("StripPastures");
            this.StripSheds = NewStrip("StripSheds");
            this.StripStyles = NewStrip("StripStyles");
            this.StripPidMappings = NewStrip("StripPidMappings");
            // 
            // TabDeviceTemplate: cloned for each opened device; control names get the device id
            // appended.
            // 
            this.TabDeviceTemplate = new TabPage() { Name = "TabDeviceTemplate", Text = "设备" };
            DataGridView viewBinding = NewGrid("ViewBinding", "序号", "可视耳号", "无源标签编号", "有源标签编号", "动物品种", "舍栏", "牧场", "同步状态", "备注");
            viewBinding.Dock = DockStyle.Top;
            viewBinding.Height = 300;
            ToolStrip stripBinding = NewStrip("StripBinding");
            stripBinding.Dock = DockStyle.Top;
            this.TabDeviceTemplate.Controls.Add(NewGrid("ViewDeviceTask", "序号", "任务类型", "类型缩写"));
            this.TabDeviceTemplate.Controls.Add(stripBinding);
            this.TabDeviceTemplate.Controls.Add(viewBinding);
            this.TabDeviceTemplate.Controls.Add(NewStrip("StripDeviceTask"));
            // 
            // TabMain
            // 
            this.TabMain.Dock = DockStyle.Fill;
            this.TabMain.Name = "TabMain";
            this.TabMain.TabPages.Add(NewTab("TabDevices", "设备", ViewDevices, StripDevices));
            this.TabMain.TabPages.Add(NewTab("TabAnimals", "动物", ViewAnimals, StripAnimals, this.BtnExportAnimal_Click));
            this.TabMain.TabPages.Add(NewTab("TabRecords", "记录", ViewRecords, StripRecords, this.BtnExportRecord_Click));
            this.TabMain.TabPages.Add(NewTab("TabPastures", "牧场", ViewPastures, StripPastures));
            this.TabMain.TabPages.Add(NewTab("TabSheds", "舍栏", ViewSheds, StripSheds));
            this.TabMain.TabPages.Add(NewTab("TabStyles", "品种", ViewStyles, StripStyles));
            this.TabMain.TabPages.Add(NewTab("TabPidMappings", "PID映射", ViewPidMappings, StripPidMappings));
            this.TabMain.TabPages.Add(this.TabDeviceTemplate);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1280, 720);
            this.Controls.Add(this.TabMain);
            this.Controls.Add(this.toolStrip1);
            this.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.Name = "FormMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "牧场管理";
            this.FormClosing += new FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new EventHandler(this.FormMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
