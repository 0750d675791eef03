using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace IxviNo {
    /// <summary>
    /// Builds a paging toolbar into a caller's ToolStrip and renders one page of Datas into a
    /// DataGridView. Each item must implement IViewEntity, because sorting and row filling cast to
    /// it.
    /// </summary>
    public class Paging<T> : IDisposable where T : class {
        internal List<T> Datas { get; set; }
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton2;
        private ToolStripComboBox toolStripComboBox1;
        private ToolStripButton toolStripButton3;
        private ToolStripButton toolStripButton4;
        private ToolStripLabel toolStripLabel1;
        private ToolStripLabel toolStripLabel2;
        private ToolStripLabel toolStripLabel3;
        private ToolStripLabel toolStripLabel4;
        private ToolStripComboBox toolStripComboBox2;

        /// <summary>
        /// Zero-based index of the selected page. It is 0 while the page list is empty.
        /// </summary>
        internal int Page { get => toolStripComboBox1.Items.Count > 0 ? toolStripComboBox1.SelectedIndex : 0; }
        /// <summary>
        /// Position of the first item on the current page. For example, page index 2 with PageSize
        /// 100 gives 200.
        /// </summary>
        internal int Index { get => Page * PageSize; }
        internal int DataCount { get => Datas.Count; }
        internal int PageSize { get; set; } = 100;
        // show data
        private DataGridView View;

        internal Paging(ToolStrip toolStrip, DataGridView view, List<T> datas) {
            Datas = datas;
            // Clears whatever the ToolStrip held, so the strip must be dedicated to this pager.
            toolStrip.Items.Clear();

            this.toolStripButton1 = new ToolStripButton();
            this.toolStripButton2 = new ToolStripButton();
            this.toolStripButton3 = new ToolStripButton();
            this.toolStripButton4 = new ToolStripButton();
            this.toolStripComboBox1 = new ToolStripComboBox();
            this.toolStripComboBox2 = new ToolStripComboBox();
            this.toolStripLabel1 = new ToolStripLabel();
            this.toolStripLabel2 = new ToolStripLabel();
            this.toolStripLabel3 = new ToolStripLabel();
            this.toolStripLabel4 = new ToolStripLabel();

            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton11";
            this.toolStripButton1.Size = new System.Drawing.Size(52, 22);
            this.toolStripButton1.Text = "首页";
            this.toolStripButton1.Click += new EventHandler(toolStripButton1_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton8";
            this.toolStripButton2.Size = new System.Drawing.Size(64, 22);
            this.toolStripButton2.Text = "上一页";
            this.toolStripButton2.Click += new EventHandler(toolStripButton2_Click);
            // 
            // toolStripComboBox1
            // 
            this.toolStripComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBox1.Name = "toolStripComboBox1";
            this.toolStripComboBox1.Size = new System.Drawing.Size(121, 25);
            this.toolStripComboBox1.SelectedIndexChanged += new EventHandler(toolStripComboBox1_SelectedIndexChanged);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton9";
            this.toolStripButton3.Size = new System.Drawing.Size(64, 22);
            this.toolStripButton3.Text = "下一页";
            this.toolStripButton3.Click += new EventHandler(toolStripButton3_Click);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton12";
            this.toolStripButton4.Size = new System.Drawing.Size(52, 22);
            this.toolStripButton4.Text = "尾页";
            this.toolStripButton4.Click += new EventHandler(toolStripButton4_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(63, 22);
            this.toolStripLabel1.Text = "0-0/共0个";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(63, 22);
            this.toolStripLabel2.Text = "";
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(63, 22);
            this.toolStripLabel3.Text = "每页显示";
            // toolStripComboBox2
            // 
            this.toolStripComboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBox2.Name = "toolStripComboBox1";
            this.toolStripComboBox2.Size = new System.Drawing.Size(121, 25);
            this.toolStripComboBox2.Items.Add(50);
            this.toolStripComboBox2.Items.Add(100);
            this.toolStripComboBox2.Items.Add(150);
            this.toolStripComboBox2.Items.Add(200);
            this.toolStripComboBox2.SelectedIndexChanged += new EventHandler(toolStripComboBox2_SelectedIndexChanged);
            // Selecting here fires the handler, which sets PageSize to 100. View is still null at
            // this point, so the handler's null check keeps it from rendering.
            this.toolStripComboBox2.SelectedIndex = 1;
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new System.Drawing.Size(63, 22);
            this.toolStripLabel4.Text = "条记录";

            toolStrip.Items.AddRange(new ToolStripItem[] {
                                                        this.toolStripButton1,
                                                        this.toolStripButton2,
                                                        this.toolStripComboBox1,
                                                        this.toolStripButton3,
                                                        this.toolStripButton4,
                                                        this.toolStripLabel1,
                                                        this.toolStripLabel2,
                                                        this.toolStripLabel3,
                                                        this.toolStripComboBox2,
                                                        this.toolStripLabel4
                                                    });
            // View is assigned only after the size combo is set up. Assigning it earlier would
            // make the size handler render during construction, which throws when datas is null.
            View = view;
            View.ColumnHeaderMouseClick += ViewColumnHeaderMouseClick;
        }

        private void ViewColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
            // Only a single left click sorts. Double clicks and other buttons are ignored.
            if (e.Button != MouseButtons.Left || e.Clicks != 1) {
                return;
            }
            if (Datas == null || Datas.Count <= 0) {
                return;
            }
            var column = View.Columns[e.ColumnIndex];
            // The first item decides sortability. A null key for this column means the column is
            // not sortable, and nothing changes.
            if ((Datas[0] as IViewEntity).ToSort(e.ColumnIndex) == null) return;
            // The direction comes from the glyph already on the header, and this handler does not
            // change the glyph. With no glyph the order stays and the page is only redrawn.
            if (column.HeaderCell.SortGlyphDirection == SortOrder.Ascending) {
                // Sorting builds a new list, so a caller still holding the list it passed in keeps
                // the old order.
                Datas = Datas.OrderBy(a => (a as IViewEntity).ToSort(e.ColumnIndex)).ToList();
            }
            else if (column.HeaderCell.SortGlyphDirection == SortOrder.Descending) {
                Datas = Datas.OrderByDescending(a => (a as IViewEntity).ToSort(e.ColumnIndex)).ToList();
            }
            // Redraws the current page without the row action. The note argument is null, which
            // clears the status label.
            ShowGui(false);
        }
        private void toolStripComboBox1_SelectedIndexChanged(object sender, EventArgs e) {
            // "无" tells ShowGui to leave the status label as it is.
            ShowGui(false, null, "无");
        }
        private void toolStripComboBox2_SelectedIndexChanged(object sender, EventArgs e) {
            // Items were added as boxed ints, so the cast holds.
            PageSize = (int)toolStripComboBox2.SelectedItem;
            // View is null only during construction; see the selection at the end of the size
            // setup. The page list is rebuilt for the new size, starting again at the first page.
            if (View != null) ShowGui(true, null, "无");
        }
        private void toolStripButton1_Click(object sender, EventArgs e) {
            if (toolStripComboBox1.Items.Count > 0) toolStripComboBox1.SelectedIndex = 0;
        }
        private void toolStripButton2_Click(object sender, EventArgs e) {
            // Steps back one page and stops at the first page.
            if (toolStripComboBox1.Items.Count > 0) toolStripComboBox1.SelectedIndex = toolStripComboBox1.SelectedIndex - 1 > 0 ? toolStripComboBox1.SelectedIndex - 1 : 0;
        }
        private void toolStripButton3_Click(object sender, EventArgs e) {
            // Steps forward one page and stops at the last page.
            if (toolStripComboBox1.Items.Count > 0) toolStripComboBox1.SelectedIndex = toolStripComboBox1.SelectedIndex + 1 < toolStripComboBox1.Items.Count ? toolStripComboBox1.SelectedIndex + 1 : toolStripComboBox1.Items.Count - 1;
        }
        private void toolStripButton4_Click(object sender, EventArgs e) {
            if (toolStripComboBox1.Items.Count > 0) toolStripComboBox1.SelectedIndex = toolStripComboBox1.Items.Count - 1;
        }

        /// <summary>
        /// Renders the current page. When init is true the page list is rebuilt first. Note goes to
        /// the status label unless it is "无". Datas may be null only when init is true; otherwise
        /// it is read unchecked.
        /// </summary>
        internal void ShowGui(bool init, Action<DataGridViewRow, T> action = null, string note = null) {
            if (note != "无") toolStripLabel2.Text = note;
            if (init) {
                toolStripComboBox1.Items.Clear();
                if (Datas == null) {
                    return;
                }
                // Decimal division makes the ceiling count a partial page. For example, 250 items
                // at 100 per page gives 3 pages, and an empty list gives none.
                int pageCount = (int)Math.Ceiling((decimal)Datas.Count / PageSize);
                for (int i = 0; i < pageCount; i++) {
                    toolStripComboBox1.Items.Add(string.Format("第{0}页", i + 1));
                }
                if (toolStripComboBox1.Items.Count > 0) {
                    // This fires the page handler, which already renders page 0 without the
                    // action. The code below then renders it again with the action.
                    toolStripComboBox1.SelectedIndex = 0;
                }
            }
            toolStripLabel1.Text = "0-0/0";
            View.Rows.Clear();
            // Items left from Index, capped at one page. With an empty list this is 0 and GetRange
            // returns nothing.
            int surplus = Datas.Count - Index;
            if (surplus > PageSize) {
                surplus = PageSize;
            }
            List<T> viewDatas = Datas.GetRange(Index, surplus);
            // Example: Index 200, 50 rows shown and 250 in total gives "201-250/共 250 个". An empty
            // page shows 0 as its start.
            toolStripLabel1.Text = string.Format("{0}-{1}/共 {2} 个", viewDatas.Count > 0 ? Index + 1 : 0, Index + viewDatas.Count, Datas.Count);
            for (int i = 0; i < viewDatas.Count; i++) {
                var row = new DataGridViewRow();
                row.CreateCells(View);
                // The action runs before SetValues, so any cell values it writes within the ToRow
                // range are overwritten. Use it for style or other row state.
                if (action != null)
                    action(row, viewDatas[i]);
                // Row numbers passed to ToRow restart at 1 on every page.
                row.SetValues((viewDatas[i] as IViewEntity)?.ToRow(i + 1));
                // Tag keeps the item so handlers can get it back from a selected row.
                row.Tag = viewDatas[i];
                View.Rows.Add(row);
            }
        }

        public void Dispose() {
            View.ColumnHeaderMouseClick -= ViewColumnHeaderMouseClick;
        }
    }
}
