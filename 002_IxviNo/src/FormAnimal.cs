using NHibernate.Criterion;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace IxviNo
{
    /// <summary>
    /// Lists the animals not yet bound to a device and binds the checked ones to it, with the tag
    /// type chosen among the device type's TagTypes.
    /// </summary>
    public class FormAnimal : System.Windows.Forms.Form
    {
        private ToolStrip toolStrip1;
        private ToolStripLabel label1;
        private ToolStripComboBox CmbTagType;
        private ToolStripButton BtnOk;
        private ToolStrip StripAnimal;
        private DataGridView ViewAnimal;
        private ViewDevice device;
        private Paging<Animal> paging { set; get; }
        private IContainer components = null;

        public FormAnimal(ViewDevice device)
        {
            this.device = device;
            InitializeComponent();
        }

        private void FormAnimal_Load(object sender, EventArgs e)
        {
            try
            {
                var type = FormMain.DeviceTypeList?.Find(t => t.Id == device.Entity.DeviceType);
                var tagTypes = Assistant.LoadTagType();
                foreach (var tagType in tagTypes.Where(t => type != null && type.TagTypes.Contains(t.Id)))
                {
                    CmbTagType.Items.Add(tagType);
                }
                CmbTagType.ComboBox.DisplayMember = "Name";
                if (CmbTagType.Items.Count > 0) CmbTagType.SelectedIndex = 0;

                Conjunction query = Restrictions.Conjunction();
                query.Add(Restrictions.Eq("DeviceId", device.Entity.Id));
                var bound = DBService.FindAll<DeviceAnimalEntity>(query).Select(a => a.AnimalId).ToList();
                int index = 1;
                var list = DBService.FindAll<AnimalPastureShedStyleEntity>().Where(a => !bound.Contains(a.Id))
                    .Select(a => new Animal() { Id = index++, Entity = a }).ToList();
                paging = new Paging<Animal>(StripAnimal, ViewAnimal, list);
                paging.ShowGui(true, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            if (!(CmbTagType.SelectedItem is TagType tagType))
            {
                MessageBox.Show("请选择标签类型");
                return;
            }
            // A checkbox being clicked is still in edit mode; its value counts only once committed.
            ViewAnimal.EndEdit();
            var animals = ViewAnimal.Rows.Cast<DataGridViewRow>().Where(r => true.Equals(r.Cells[0].Value)).Select(r => (Animal)r.Tag).ToList();
            if (animals.Count == 0)
            {
                MessageBox.Show("请选择动物");
                return;
            }
            try
            {
                foreach (var animal in animals)
                {
                    DBService.SaveOne(animal.ToBinding(device.Entity.Id, tagType.Id));
                }
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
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
            this.toolStrip1 = new ToolStrip();
            this.label1 = new ToolStripLabel();
            this.CmbTagType = new ToolStripComboBox();
            this.BtnOk = new ToolStripButton();
            this.StripAnimal = new ToolStrip();
            this.ViewAnimal = new DataGridView();
            ((ISupportInitialize)(this.ViewAnimal)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.label1,
            this.CmbTagType,
            this.BtnOk});
            this.toolStrip1.Name = "toolStrip1";
            this.label1.Text = "标签类型";
            this.CmbTagType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.CmbTagType.Name = "CmbTagType";
            this.BtnOk.Image = global::IxviNo.Properties.Resources.add;
            this.BtnOk.Name = "BtnOk";
            this.BtnOk.Text = "导入";
            this.BtnOk.Click += new EventHandler(this.BtnOk_Click);
            // 
            // StripAnimal
            // 
            this.StripAnimal.Dock = DockStyle.Bottom;
            this.StripAnimal.Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.StripAnimal.GripStyle = ToolStripGripStyle.Hidden;
            this.StripAnimal.Name = "StripAnimal";
            // 
            // ViewAnimal
            // 
            this.ViewAnimal.AllowUserToAddRows = false;
            this.ViewAnimal.AllowUserToDeleteRows = false;
            this.ViewAnimal.BackgroundColor = Color.LightBlue;
            this.ViewAnimal.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ViewAnimal.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "选择", Name = "Column0" });
            string[] headers = { "序号", "可视耳号", "无源标签编号", "有源标签编号", "动物品种", "舍栏", "牧场", "报警", "PID映射", "状态", "备注" };
            for (int i = 0; i < headers.Length; i++)
            {
                this.ViewAnimal.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = headers[i], Name = "Column" + (i + 1), ReadOnly = true });
            }
            this.ViewAnimal.Dock = DockStyle.Fill;
            this.ViewAnimal.Name = "ViewAnimal";
            this.ViewAnimal.RowTemplate.Height = 23;
            this.ViewAnimal.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // 
            // FormAnimal
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1067, 600);
            this.Controls.Add(this.ViewAnimal);
            this.Controls.Add(this.StripAnimal);
            this.Controls.Add(this.toolStrip1);
            this.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.Name = "FormAnimal";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "导入动物";
            this.Load += new EventHandler(this.FormAnimal_Load);
            ((ISupportInitialize)(this.ViewAnimal)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
