/*
 * Lists task type records in a paged, read-only grid and lets the user add, edit or delete them.
 * Form load and every successful add, edit or delete call DoRefresh(true). That call reloads all
 * TaskTypeEntity rows from DBService, wraps each in a TaskType with a 1-based display number, and
 * builds a new Paging over the grid and its bottom strip. Add and edit open modal dialogs, and
 * only an OK result triggers the reload. Delete first checks whether the type is still in use.
 */
using NHibernate.Criterion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace IxviNo
{
    public class FormTaskType : System.Windows.Forms.Form
    {
        private ToolStrip toolStrip1;
        private ToolStripButton BtnAdd;
        private ToolStripButton BtnUpdate;
        private ToolStripButton BtnRemove;
        private StatusStrip statusStrip1;
        private ToolStrip StripTaskType;
        private DataGridView ViewTaskType;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Column3;


        /// <summary>
        /// Replaced on each full reload. DoRefresh(false) reuses the existing instance, so it needs
        /// an earlier init call; otherwise it fails on null and the failure lands in DoRefresh's
        /// message box.
        /// </summary>
        Paging<TaskType> paging { set; get; }
        private IContainer components = null;
        public FormTaskType()
        {
            InitializeComponent();
        }
        private void BtnAdd_Click(object sender, EventArgs e)
        {
            using (FormTaskTypeAdd form = new FormTaskTypeAdd())
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    DoRefresh(true);
                }
            }
        }
        private void BtnUpdate_Click(object sender, EventArgs e)
        {
            // The grid allows only single-row selection; with no row selected the button does
            // nothing.
            if (ViewTaskType.SelectedRows.Count != 1)
            {
                return;
            }
            // The cast expects the row Tag to hold the TaskType wrapper. Anything else throws, and
            // this handler has no catch.
            var selectTask = (TaskType)ViewTaskType.SelectedRows[0].Tag;
            using (FormTaskTypeUpdate form = new FormTaskTypeUpdate(selectTask))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    DoRefresh(true);
                }
            }
        }
        private void BtnRemove_Click(object sender, EventArgs e)
        {
            try
            {
                if (ViewTaskType.SelectedRows.Count != 1) { return; }
                var selectTask = (TaskType)ViewTaskType.SelectedRows[0].Tag;
                // An entity with Id 0 is refused before the confirmation prompt, and the message
                // names the type.
                if (selectTask.Entity.Id == 0)
                {
                    MessageBox.Show(selectTask.Entity.Name + "不能删除");
                    return;
                }
                if (MessageBox.Show("是否确定删除", "提示", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Deletion is blocked if any ViewRecordEntity still has this type's Id in
                    // TaskTypeId; a single match is enough.
                    Conjunction criteria = Restrictions.Conjunction();
                    criteria.Add(Restrictions.Eq("TaskTypeId", selectTask.Entity.Id));
                    var result = DBService.FindOne<ViewRecordEntity>(criteria);
                    if (result != null)
                    {
                        MessageBox.Show("已使用，不能删除");
                        return;
                    }
                    // Deletes by the database key in Entity.Id, not by the row's display Id.
                    DBService.Delete<TaskTypeEntity>(selectTask.Entity.Id);
                    DoRefresh(true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        private void FormTaskType_Load(object sender, EventArgs e)
        {
            DoRefresh(true);
        }
        private void DoRefresh(bool init)
        {
            // Database or paging failures show the full exception text in a message box, and the
            // form stays open.
            try
            {
                if (init)
                {
                    var entities = DBService.FindAll<TaskTypeEntity>();
                    int index = 1;
                    // Id here is a display sequence number, not the database key: three entities
                    // get Ids 1, 2 and 3 in the order FindAll returns them. The lambda captures
                    // index and advances it as ToList enumerates.
                    var list = entities.Select(t => new TaskType()
                    {
                        Id = index++,
                        Entity = t
                    }).ToList();
                    paging = new Paging<TaskType>(StripTaskType, ViewTaskType, list);
                }
                paging.ShowGui(init, null, null);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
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

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormTaskType));
            this.toolStrip1 = new ToolStrip();
            this.BtnAdd = new ToolStripButton();
            this.BtnUpdate = new ToolStripButton();
            this.BtnRemove = new ToolStripButton();
            this.statusStrip1 = new StatusStrip();
            this.StripTaskType = new ToolStrip();
            this.ViewTaskType = new DataGridView();
            this.Column1 = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewTextBoxColumn();
            this.Column3 = new DataGridViewTextBoxColumn();
            this.toolStrip1.SuspendLayout();
            ((ISupportInitialize)(this.ViewTaskType)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.BtnAdd,
            this.BtnUpdate,
            this.BtnRemove});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(1067, 28);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // BtnAdd
            // 
            this.BtnAdd.Image = global::IxviNo.Properties.Resources.add;
            this.BtnAdd.ImageTransparentColor = Color.Magenta;
            this.BtnAdd.Name = "BtnAdd";
            this.BtnAdd.Size = new Size(62, 25);
            this.BtnAdd.Text = "登记";
            this.BtnAdd.Click += new EventHandler(this.BtnAdd_Click);
            // 
            // BtnUpdate
            // 
            this.BtnUpdate.Image = global::IxviNo.Properties.Resources.update;
            this.BtnUpdate.ImageTransparentColor = Color.Magenta;
            this.BtnUpdate.Name = "BtnUpdate";
            this.BtnUpdate.Size = new Size(62, 25);
            this.BtnUpdate.Text = "修改";
            this.BtnUpdate.Click += new EventHandler(this.BtnUpdate_Click);
            // 
            // BtnRemove
            // 
            this.BtnRemove.ForeColor = Color.Red;
            this.BtnRemove.Image = global::IxviNo.Properties.Resources.delete;
            this.BtnRemove.ImageTransparentColor = Color.Magenta;
            this.BtnRemove.Name = "BtnRemove";
            this.BtnRemove.Size = new Size(62, 25);
            this.BtnRemove.Text = "删除";
            this.BtnRemove.Click += new EventHandler(this.BtnRemove_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.statusStrip1.Location = new Point(0, 578);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(1067, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // StripTaskType
            // 
            this.StripTaskType.Dock = DockStyle.Bottom;
            this.StripTaskType.Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.StripTaskType.GripStyle = ToolStripGripStyle.Hidden;
            this.StripTaskType.Location = new Point(0, 553);
            this.StripTaskType.Name = "StripTaskType";
            this.StripTaskType.Size = new Size(1067, 25);
            this.StripTaskType.TabIndex = 7;
            this.StripTaskType.Text = "toolStrip2";
            // 
            // ViewTaskType
            // 
            this.ViewTaskType.AllowUserToAddRows = false;
            this.ViewTaskType.AllowUserToDeleteRows = false;
            this.ViewTaskType.BackgroundColor = Color.LightBlue;
            this.ViewTaskType.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ViewTaskType.Columns.AddRange(new DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3});
            this.ViewTaskType.Dock = DockStyle.Fill;
            this.ViewTaskType.Location = new Point(0, 28);
            this.ViewTaskType.MultiSelect = false;
            this.ViewTaskType.Name = "ViewTaskType";
            this.ViewTaskType.ReadOnly = true;
            this.ViewTaskType.RowTemplate.Height = 23;
            this.ViewTaskType.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.ViewTaskType.Size = new Size(1067, 525);
            this.ViewTaskType.TabIndex = 8;
            // 
            // Column1
            // 
            this.Column1.HeaderText = "序号";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "类型";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            // 
            // Column3
            // 
            this.Column3.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.Column3.HeaderText = "类型缩写";
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            // 
            // FormTaskType
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1067, 600);
            this.Controls.Add(this.ViewTaskType);
            this.Controls.Add(this.StripTaskType);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.Name = "FormTaskType";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "任务类型";
            this.Load += new EventHandler(this.FormTaskType_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((ISupportInitialize)(this.ViewTaskType)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
