/*
 * Dialog for editing one task type's name and short name. Load copies the current values from the
 * passed TaskType's entity into the two text boxes. OK checks the entries, rejects a clash with
 * another record, writes the change to the database and closes the dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NHibernate.Criterion;

namespace IxviNo
{
    public class FormTaskTypeUpdate : Form
    {
        private TaskType taskType;
        private Button BtnCancel;
        private Button BtnOk;
        private TextBox TxtShortId;
        private TextBox TxtId;
        private Label label2;
        private Label label1;
        private System.ComponentModel.IContainer components = null;

        public FormTaskTypeUpdate(TaskType entity)
        {
            InitializeComponent();
            taskType = entity;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            try
            {
                var name = TxtId.Text.Trim();
                var shortName = TxtShortId.Text.Trim();

                if (string.IsNullOrEmpty(name))
                {
                    MessageBox.Show("请输入类型");
                    return;
                }

                if (string.IsNullOrEmpty(shortName))
                {
                    MessageBox.Show("请输入类型缩写");
                    return;
                }


                // The clash query matches any row other than the one being edited whose Name
                // equals the new name or whose ShortName equals the new short name, so keeping the
                // record's own current values does not count as a clash.
                var junction = Restrictions.Conjunction();
                junction.Add(Restrictions.Or(Restrictions.Eq("Name", name), Restrictions.Eq("ShortName", shortName)));
                junction.Add(Restrictions.Not(Restrictions.Eq("Id", taskType.Entity.Id)));
                var existing = DBService.FindOne<TaskTypeEntity>(junction);
                if (existing != null)
                {
                    MessageBox.Show(name + "或" + shortName + "已存在");
                    return;
                }

                // Only Name and ShortName are filled in; the entity is passed with the existing Id
                // to DBService.UpdateOne, and ViewDevice.UpdateServerSyncIdAll runs before the
                // dialog closes.
                var entity = new TaskTypeEntity { Name = name, ShortName = shortName };
                DBService.UpdateOne(taskType.Entity.Id, entity);
                ViewDevice.UpdateServerSyncIdAll();
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // Any failure, including one from the database, shows the full exception text and
                // leaves the dialog open with no DialogResult set.
                MessageBox.Show(ex.ToString());
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void FormTaskTypeUpdate_Load(object sender, EventArgs e)
        {
            TxtId.Text = taskType.Entity.Name;
            TxtShortId.Text = taskType.Entity.ShortName;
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
            BtnCancel = new Button();
            BtnOk = new Button();
            TxtShortId = new TextBox();
            TxtId = new TextBox();
            label2 = new Label();
            label1 = new Label();
            SuspendLayout();
            // 
            // BtnCancel
            // 
            BtnCancel.Location = new Point(270, 150);
            BtnCancel.Margin = new Padding(4);
            BtnCancel.Name = "BtnCancel";
            BtnCancel.Size = new Size(100, 31);
            BtnCancel.TabIndex = 4;
            BtnCancel.Text = "取消";
            BtnCancel.UseVisualStyleBackColor = true;
            BtnCancel.Click += new EventHandler(BtnCancel_Click);
            // 
            // BtnOk
            // 
            BtnOk.Location = new Point(162, 150);
            BtnOk.Margin = new Padding(4);
            BtnOk.Name = "BtnOk";
            BtnOk.Size = new Size(100, 31);
            BtnOk.TabIndex = 3;
            BtnOk.Text = "确认";
            BtnOk.UseVisualStyleBackColor = true;
            BtnOk.Click += new EventHandler(BtnOk_Click);
            // 
            // TxtShortId
            // 
            TxtShortId.Location = new Point(170, 97);
            TxtShortId.Name = "TxtShortId";
            TxtShortId.Size = new Size(200, 26);
            TxtShortId.TabIndex = 2;
            // 
            // TxtId
            // 
            TxtId.Location = new Point(170, 47);
            TxtId.Name = "TxtId";
            TxtId.Size = new Size(200, 26);
            TxtId.TabIndex = 1;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(50, 100);
            label2.Name = "label2";
            label2.Size = new Size(71, 16);
            label2.TabIndex = 12;
            label2.Text = "类型缩写";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(50, 50);
            label1.Name = "label1";
            label1.Size = new Size(39, 16);
            label1.TabIndex = 13;
            label1.Text = "类型";
            // 
            // FormTaskTypeUpdate
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(424, 201);
            Controls.Add(TxtShortId);
            Controls.Add(TxtId);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(BtnCancel);
            Controls.Add(BtnOk);
            Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            Margin = new Padding(4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormTaskTypeUpdate";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "任务类型修改";
            Load += new EventHandler(FormTaskTypeUpdate_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
