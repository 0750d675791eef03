/*
 * Modal dialog that registers a new task type from two text boxes. OK checks that both trimmed
 * values are non-empty and rejects the entry if any TaskTypeEntity already has the same Name or
 * the same ShortName. Otherwise it saves the entity, calls ViewDevice.UpdateServerSyncIdAll and
 * sets DialogResult to OK, which closes the dialog and makes the calling list reload. Cancel
 * closes with Cancel.
 */
using NHibernate.Criterion;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IxviNo
{
    public class FormTaskTypeAdd : System.Windows.Forms.Form
    {
        private Label label1;
        private Label label2;
        private TextBox TxtId;
        private TextBox TxtShortId;
        private Button BtnCancel;
        private Button BtnOk;
        private IContainer components = null;
        public FormTaskTypeAdd()
        {
            InitializeComponent();
        }
        private void BtnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // TxtId holds the type name and TxtShortId its short form. Because both are
                // trimmed, input made only of spaces counts as empty.
                string name = TxtId.Text.Trim();
                string shortName = TxtShortId.Text.Trim();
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

                Conjunction criteria = Restrictions.Conjunction();
                // A match on either field is a conflict: name A with short name X fails if any row
                // has Name A or ShortName X.
                criteria.Add(Restrictions.Or(Restrictions.Eq("Name", name), Restrictions.Eq("ShortName", shortName)));
                var result = DBService.FindOne<TaskTypeEntity>(criteria);
                if (result != null)
                {
                    MessageBox.Show(name + "或" + shortName + "已存在");
                    return;
                }
                var entity = new TaskTypeEntity()
                {
                    Name = name,
                    ShortName = shortName
                };
                DBService.SaveOne(entity);
                // Runs only after the save returns. If either call throws, DialogResult is not set
                // and the dialog stays open showing the error.
                ViewDevice.UpdateServerSyncIdAll();
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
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
            this.label1 = new Label();
            this.label2 = new Label();
            this.TxtId = new TextBox();
            this.TxtShortId = new TextBox();
            this.BtnCancel = new Button();
            this.BtnOk = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(50, 50);
            this.label1.Name = "label1";
            this.label1.Size = new Size(39, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "类型";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(50, 100);
            this.label2.Name = "label2";
            this.label2.Size = new Size(71, 16);
            this.label2.TabIndex = 0;
            this.label2.Text = "类型缩写";
            // 
            // TxtId
            // 
            this.TxtId.Location = new Point(170, 47);
            this.TxtId.Name = "TxtId";
            this.TxtId.Size = new Size(200, 26);
            this.TxtId.TabIndex = 1;
            // 
            // TxtShortId
            // 
            this.TxtShortId.Location = new Point(170, 97);
            this.TxtShortId.Name = "TxtShortId";
            this.TxtShortId.Size = new Size(200, 26);
            this.TxtShortId.TabIndex = 2;
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new Point(270, 150);
            this.BtnCancel.Margin = new Padding(4);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new Size(100, 31);
            this.BtnCancel.TabIndex = 4;
            this.BtnCancel.Text = "取消";
            this.BtnCancel.UseVisualStyleBackColor = true;
            this.BtnCancel.Click += new EventHandler(this.BtnCancel_Click);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new Point(162, 150);
            this.BtnOk.Margin = new Padding(4);
            this.BtnOk.Name = "BtnOk";
            this.BtnOk.Size = new Size(100, 31);
            this.BtnOk.TabIndex = 3;
            this.BtnOk.Text = "确认";
            this.BtnOk.UseVisualStyleBackColor = true;
            this.BtnOk.Click += new EventHandler(this.BtnOk_Click);
            // 
            // FormTaskTypeAdd
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(424, 201);
            this.Controls.Add(this.BtnCancel);
            this.Controls.Add(this.BtnOk);
            this.Controls.Add(this.TxtShortId);
            this.Controls.Add(this.TxtId);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormTaskTypeAdd";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "任务类型登记";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
