/*
 * Shows one row per compared field with the PC value on the left and the PDA value on the right,
 * each pair in its own panel so the two radio buttons exclude each other. The constructor fills
 * the rows from the animal's entity and preselects the PC side of every row. OK reads the checked
 * side of each field and writes the same eight values to the AnimalEntity with the entity's Id and
 * to the DeviceAnimalEntity with its DeviceAnimalkey. DialogResult becomes OK only after both
 * updates return.
 */
using NHibernate.Criterion;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IxviNo
{
    /// <summary>
    /// Resolves one conflict between an animal on the PC and the PDA's copy: for each field that
    /// Animal2.IsError compares, the user keeps the PC value or takes the PDA value, and the chosen
    /// values are written to both the animal and the binding so they agree.
    /// </summary>
    public class FormAnimalRepair2 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Row labels; index i here must name the same field as index i of the pc, pda and hasPda
        /// arrays and of RadioPda in BtnOk_Click, from Eid at 0 to Flag at 7.
        /// </summary>
        private static readonly string[] Names = { "有源标签编号", "无源标签编号", "舍栏", "动物品种", "可视耳号", "出生日期", "性别", "辅助标记" };
        private Label label1;
        private Label label2;
        private RadioButton[] RadioPc;
        private RadioButton[] RadioPda;
        private Button BtnCancel;
        private Button BtnOk;
        private IContainer components = null;
        private readonly Animal2 animal;

        public FormAnimalRepair2(Animal2 animal)
        {
            this.animal = animal;
            // Must run before the loop below, because the loop writes into the radio arrays this
            // call creates.
            InitializeComponent();
            var e = animal.Entity;
            string[] pc = { e.Eid, e.Pid, e.ShedName, e.StyleName, e.ShortId, e.Birthday, SexText(e.Male), e.Flag };
            string[] pda = { e.Eid2, e.Pid2, e.ShedName2, e.StyleName2, e.ShortId2, e.Birthday2, SexText(e.Male2), e.Flag2 };
            // The two tag numbers count as present when their text is non-empty, and the other
            // fields when they are non-null; shed and style are tested by their ids, since the ids
            // are what OK writes.
            bool[] hasPda = { !string.IsNullOrEmpty(e.Eid2), !string.IsNullOrEmpty(e.Pid2), e.ShedId2 != null, e.StyleId2 != null,
                e.ShortId2 != null, e.Birthday2 != null, e.Male2 != null, e.Flag2 != null };
            for (int i = 0; i < Names.Length; i++)
            {
                RadioPc[i].Text = pc[i];
                RadioPda[i].Text = pda[i];
                // A disabled radio cannot be checked, so BtnOk_Click reads ShedId2, StyleId2 and
                // Male2 through .Value only for fields that have a PDA value.
                RadioPda[i].Enabled = hasPda[i];
                // Checking the PC side clears the PDA side in the same panel, so pressing OK at
                // once writes the PC values back unchanged.
                RadioPc[i].Checked = true;
            }
        }

        private static string SexText(int? male)
        {
            // Null stays null, 0 gives the first label, and any other value, for example 1, gives
            // the second.
            return male == null ? null : male == 0 ? "母" : "公";
        }

        private void BtnOk_Click(object sender, EventArgs ev)
        {
            try
            {
                var e = animal.Entity;
                string eid = RadioPda[0].Checked ? e.Eid2 : e.Eid;
                string pid = RadioPda[1].Checked ? e.Pid2 : e.Pid;
                long shedId = RadioPda[2].Checked ? e.ShedId2.Value : e.ShedId;
                long styleId = RadioPda[3].Checked ? e.StyleId2.Value : e.StyleId;
                string shortId = RadioPda[4].Checked ? e.ShortId2 : e.ShortId;
                string birthday = RadioPda[5].Checked ? e.Birthday2 : e.Birthday;
                int male = RadioPda[6].Checked ? e.Male2.Value : e.Male;
                string flag = RadioPda[7].Checked ? e.Flag2 : e.Flag;

                Conjunction query = Restrictions.Conjunction();
                query.Add(Restrictions.Eq("Id", e.Id));
                DBService.Update<AnimalEntity>(query, (l, s) =>
                {
                    foreach (var a in l)
                    {
                        a.Eid = eid; a.Pid = pid; a.ShedId = shedId; a.StyleId = styleId;
                        a.ShortId = shortId; a.Birthday = birthday; a.Male = male; a.Flag = flag;
                        s.Update(a);
                    }
                });
                query = Restrictions.Conjunction();
                query.Add(Restrictions.Eq("Id", e.DeviceAnimalkey));
                DBService.Update<DeviceAnimalEntity>(query, (l, s) =>
                {
                    foreach (var a in l)
                    {
                        a.Eid = eid; a.Pid = pid; a.ShedId = shedId; a.StyleId = styleId;
                        a.ShortId = shortId; a.Birthday = birthday; a.Male = male; a.Flag = flag;
                        s.Update(a);
                    }
                });
                // Setting DialogResult on a modal form closes it; after an exception it is not
                // set, so the message is shown and the dialog stays open.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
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

        /// <summary>
        /// Rows start at y 45 and sit 36 apart, so the eighth row ends at 45 + 7 × 36 + 32 = 329,
        /// just above the buttons at 345.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.BtnOk = new Button();
            this.BtnCancel = new Button();
            this.RadioPc = new RadioButton[Names.Length];
            this.RadioPda = new RadioButton[Names.Length];
            this.SuspendLayout();
            // 
            // label1, label2
            // 
            this.label1.Location = new Point(170, 15);
            this.label1.Size = new Size(280, 24);
            this.label1.Text = "电脑端";
            this.label2.Location = new Point(470, 15);
            this.label2.Size = new Size(280, 24);
            this.label2.Text = "PDA端";
            // 
            // one row per compared field; each row is its own panel so its two choices exclude
            // each other
            // 
            for (int i = 0; i < Names.Length; i++)
            {
                Panel row = new Panel() { Location = new Point(10, 45 + i * 36), Size = new Size(760, 32), Name = "PanelField" + i };
                row.Controls.Add(new Label() { Location = new Point(0, 5), Size = new Size(150, 24), Text = Names[i] });
                this.RadioPc[i] = new RadioButton() { Location = new Point(160, 3), Size = new Size(290, 26), Name = "RadioPc" + i };
                this.RadioPda[i] = new RadioButton() { Location = new Point(460, 3), Size = new Size(290, 26), Name = "RadioPda" + i };
                row.Controls.Add(this.RadioPc[i]);
                row.Controls.Add(this.RadioPda[i]);
                this.Controls.Add(row);
            }
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new Point(520, 345);
            this.BtnOk.Name = "BtnOk";
            this.BtnOk.Size = new Size(100, 36);
            this.BtnOk.Text = "确定";
            this.BtnOk.Click += new EventHandler(this.BtnOk_Click);
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new Point(640, 345);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new Size(100, 36);
            this.BtnCancel.Text = "取消";
            this.BtnCancel.Click += new EventHandler(this.BtnCancel_Click);
            // 
            // FormAnimalRepair2
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(780, 400);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.BtnOk);
            this.Controls.Add(this.BtnCancel);
            this.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAnimalRepair2";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "修复冲突";
            this.ResumeLayout(false);
        }
    }
}
