/*
 * Shows a list of items one page at a time in a DataGridView and builds the ToolStrip controls
 * that move between pages and set the page size. The page combo box holds the current page. The
 * first, previous, next and last buttons only change its selection, its change handler redraws the
 * grid, and a page-size change rebuilds the page list. ShowGui does the drawing: it turns each
 * item on the page into a row through IViewEntity.ToRow and keeps the item in the row's Tag. A
 * single left click on a column header reorders the whole list by IViewEntity.ToSort and redraws
 * the current page.
 */
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace IxviNo {
    public class Paging<T> : IDisposable where T : class {
        /// <summary>
        /// The full list being paged. Header sorting replaces it with a new sorted list, so a
        /// caller still holding the list it passed in does not see the new order.
        /// </summary>
        internal List<T> Datas { get; set; }
        private ToolStripButton firstPageButton;
        private ToolStripButton previousPageButton;
        private ToolStripComboBox pageComboBox;
        private ToolStripButton nextPageButton;
        private ToolStripButton lastPageButton;
        private ToolStripLabel rangeLabel;
        private ToolStripLabel noteLabel;
        private ToolStripLabel pageSizeLabel;
        private ToolStripLabel recordsLabel;
        private ToolStripComboBox pageSizeComboBox;

        /// <summary>
        /// Zero-based page taken from the page box. It is 0 while the box is empty, so with no
        /// pages every position below works out to the start of the list.
        /// </summary>
        internal int Page { get => pageComboBox.Items.Count > 0 ? pageComboBox.SelectedIndex : 0; }
        /// <summary>
        /// First list position on the current page; for example, page index 2 with PageSize 100
        /// gives 200.
        /// </summary>
        internal int Index { get => Page * PageSize; }
        internal int DataCount { get => Datas.Count; }
        /// <summary>
        /// Starts at 100 and is then overwritten from the size box, whose items are 50, 100, 150
        /// and 200.
        /// </summary>
        internal int PageSize { get; set; } = 100;
        // show data
        private DataGridView View;

        /// <summary>
        /// Empties the given ToolStrip, fills it with the paging controls and hooks the grid's
        /// header clicks. No rows are drawn here: the page list stays empty until ShowGui runs with
        /// init set. View is assigned last, and the size box's handler depends on that when the
        /// first size is selected.
        /// </summary>
        internal Paging(ToolStrip toolStrip, DataGridView view, List<T> datas) {
            Datas = datas;
            toolStrip.Items.Clear();

            this.firstPageButton = new ToolStripButton();
            this.previousPageButton = new ToolStripButton();
            this.nextPageButton = new ToolStripButton();
            this.lastPageButton = new ToolStripButton();
            this.pageComboBox = new ToolStripComboBox();
            this.pageSizeComboBox = new ToolStripComboBox();
            this.rangeLabel = new ToolStripLabel();
            this.noteLabel = new ToolStripLabel();
            this.pageSizeLabel = new ToolStripLabel();
            this.recordsLabel = new ToolStripLabel();

            this.firstPageButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.firstPageButton.Name = "firstPageButton";
            this.firstPageButton.Size = new System.Drawing.Size(52, 22);
            this.firstPageButton.Text = "首页";
            this.firstPageButton.Click += new EventHandler(firstPageButton_Click);
            // 
            // previousPageButton
            // 
            this.previousPageButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.previousPageButton.Name = "previousPageButton";
            this.previousPageButton.Size = new System.Drawing.Size(64, 22);
            this.previousPageButton.Text = "上一页";
            this.previousPageButton.Click += new EventHandler(previousPageButton_Click);
            // 
            // pageComboBox
            // 
            this.pageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pageComboBox.Name = "pageComboBox";
            this.pageComboBox.Size = new System.Drawing.Size(121, 25);
            // Every change of selection redraws the grid through this handler, whether it comes
            // from the dropdown, the four buttons or ShowGui.
            this.pageComboBox.SelectedIndexChanged += new EventHandler(pageComboBox_SelectedIndexChanged);
            // 
            // nextPageButton
            // 
            this.nextPageButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.nextPageButton.Name = "nextPageButton";
            this.nextPageButton.Size = new System.Drawing.Size(64, 22);
            this.nextPageButton.Text = "下一页";
            this.nextPageButton.Click += new EventHandler(nextPageButton_Click);
            // 
            // lastPageButton
            // 
            this.lastPageButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.lastPageButton.Name = "lastPageButton";
            this.lastPageButton.Size = new System.Drawing.Size(52, 22);
            this.lastPageButton.Text = "尾页";
            this.lastPageButton.Click += new EventHandler(lastPageButton_Click);
            // 
            // rangeLabel
            // 
            this.rangeLabel.Name = "rangeLabel";
            this.rangeLabel.Size = new System.Drawing.Size(63, 22);
            this.rangeLabel.Text = "0-0/共0个";
            // 
            // noteLabel
            // 
            this.noteLabel.Name = "noteLabel";
            this.noteLabel.Size = new System.Drawing.Size(63, 22);
            // Shows the note passed to ShowGui.
            this.noteLabel.Text = "";
            // 
            // pageSizeLabel
            // 
            this.pageSizeLabel.Name = "pageSizeLabel";
            this.pageSizeLabel.Size = new System.Drawing.Size(63, 22);
            this.pageSizeLabel.Text = "每页显示";
            // pageSizeComboBox
            // 
            this.pageSizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pageSizeComboBox.Name = "pageSizeComboBox";
            this.pageSizeComboBox.Size = new System.Drawing.Size(121, 25);
            this.pageSizeComboBox.Items.Add(50);
            this.pageSizeComboBox.Items.Add(100);
            this.pageSizeComboBox.Items.Add(150);
            this.pageSizeComboBox.Items.Add(200);
            this.pageSizeComboBox.SelectedIndexChanged += new EventHandler(pageSizeComboBox_SelectedIndexChanged);
            // The handler is hooked just above, so this selection also sets PageSize to 100.
            this.pageSizeComboBox.SelectedIndex = 1;
            // 
            // recordsLabel
            // 
            this.recordsLabel.Name = "recordsLabel";
            this.recordsLabel.Size = new System.Drawing.Size(63, 22);
            this.recordsLabel.Text = "条记录";

            toolStrip.Items.AddRange(new ToolStripItem[] {
                                                        this.firstPageButton,
                                                        this.previousPageButton,
                                                        this.pageComboBox,
                                                        this.nextPageButton,
                                                        this.lastPageButton,
                                                        this.rangeLabel,
                                                        this.noteLabel,
                                                        this.pageSizeLabel,
                                                        this.pageSizeComboBox,
                                                        this.recordsLabel
                                                    });
            View = view;
            // Removed again in Dispose.
            View.ColumnHeaderMouseClick += ViewColumnHeaderMouseClick;
        }

        /// <summary>
        /// Acts only on a single left click; double clicks and other buttons are ignored. The
        /// direction comes from the header's current sort glyph. Ascending or descending reorders
        /// the whole list, not just the page, and a header with no glyph keeps the order as it is.
        /// In every case the current page is redrawn without rebuilding the page list, so the
        /// selected page number stays.
        /// </summary>
        private void ViewColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.Button != MouseButtons.Left || e.Clicks != 1) {
                return;
            }
            // There is nothing to compare in an empty or missing list, and Datas[0] below needs at
            // least one item.
            if (Datas == null || Datas.Count <= 0) {
                return;
            }
            var column = View.Columns[e.ColumnIndex];
            // A column counts as sortable only when the first item gives a non-null key for it.
            // The entity wrappers return null for index 0, their Id column, so clicking that
            // header does nothing.
            if ((Datas[0] as IViewEntity).ToSort(e.ColumnIndex) == null) return;
            if (column.HeaderCell.SortGlyphDirection == SortOrder.Ascending) {
                // OrderBy is stable, so items with equal keys keep their previous relative order.
                Datas = Datas.OrderBy(a => (a as IViewEntity).ToSort(e.ColumnIndex)).ToList();
            }
            else if (column.HeaderCell.SortGlyphDirection == SortOrder.Descending) {
                Datas = Datas.OrderByDescending(a => (a as IViewEntity).ToSort(e.ColumnIndex)).ToList();
            }
            ShowGui(false);
        }
        private void pageComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            // Passing "无" leaves the note label unchanged while moving between pages.
            ShowGui(false, null, "无");
        }
        private void pageSizeComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            PageSize = (int)pageSizeComboBox.SelectedItem;
            // View is null only during construction; see the selection at the end of the size
            // setup. The page list is rebuilt for the new size, starting again at the first page.
            if (View != null) ShowGui(true, null, "无");
        }
        private void firstPageButton_Click(object sender, EventArgs e) {
            if (pageComboBox.Items.Count > 0) pageComboBox.SelectedIndex = 0;
        }
        private void previousPageButton_Click(object sender, EventArgs e) {
            // Steps back one page and stops at the first; from index 0 the target stays 0.
            if (pageComboBox.Items.Count > 0) pageComboBox.SelectedIndex = pageComboBox.SelectedIndex - 1 > 0 ? pageComboBox.SelectedIndex - 1 : 0;
        }
        private void nextPageButton_Click(object sender, EventArgs e) {
            // Steps forward one page and stops at the last; with 3 pages, index 2 stays 2.
            if (pageComboBox.Items.Count > 0) pageComboBox.SelectedIndex = pageComboBox.SelectedIndex + 1 < pageComboBox.Items.Count ? pageComboBox.SelectedIndex + 1 : pageComboBox.Items.Count - 1;
        }
        private void lastPageButton_Click(object sender, EventArgs e) {
            if (pageComboBox.Items.Count > 0) pageComboBox.SelectedIndex = pageComboBox.Items.Count - 1;
        }

        /// <summary>
        /// Redraws the grid with the current page. With init set, the page list is rebuilt first
        /// and the first page is selected; without it, the current selection is kept. When action
        /// is given, it sees each new row and its item before the row's values are set. note
        /// replaces the label text unless it is "無"-free sentinel "无", which leaves the label as it
        /// was; the default null empties it.
        /// </summary>
        internal void ShowGui(bool init, Action<DataGridViewRow, T> action = null, string note = null) {
            if (note != "无") noteLabel.Text = note;
            if (init) {
                pageComboBox.Items.Clear();
                if (Datas == null) {
                    return;
                }
                // Rounds up so a partial page still counts: 250 items at 100 per page give 3
                // pages, and 0 items give none.
                int pageCount = (int)Math.Ceiling((decimal)Datas.Count / PageSize);
                for (int i = 0; i < pageCount; i++) {
                    pageComboBox.Items.Add(string.Format("第{0}页", i + 1));
                }
                if (pageComboBox.Items.Count > 0) {
                    // Moving the selection from none to the first page fires the page box's
                    // handler, which draws page 1 without action. The rest of this call then
                    // clears the grid and draws the page again, this time with action.
                    pageComboBox.SelectedIndex = 0;
                }
            }
            rangeLabel.Text = "0-0/0";
            View.Rows.Clear();
            // Number of items from Index to the end of the list, capped at PageSize. With 250
            // items, page index 2 and size 100, this is 50 before the cap and stays 50.
            int surplus = Datas.Count - Index;
            if (surplus > PageSize) {
                surplus = PageSize;
            }
            List<T> viewDatas = Datas.GetRange(Index, surplus);
            // Shows the 1-based first and last positions and the total, for example "201-250/共 250
            // 个". An empty page shows 0 as its start, giving "0-0/共 0 个".
            rangeLabel.Text = string.Format("{0}-{1}/共 {2} 个", viewDatas.Count > 0 ? Index + 1 : 0, Index + viewDatas.Count, Datas.Count);
            for (int i = 0; i < viewDatas.Count; i++) {
                var row = new DataGridViewRow();
                row.CreateCells(View);
                if (action != null)
                    action(row, viewDatas[i]);
                // ToRow receives the row's 1-based position on this page, and its values replace
                // any cell values action wrote. Storing the item in Tag ties the row back to it.
                row.SetValues((viewDatas[i] as IViewEntity)?.ToRow(i + 1));
                row.Tag = viewDatas[i];
                View.Rows.Add(row);
            }
        }

        /// <summary>
        /// Only detaches the header-click handler from the grid; the ToolStrip items and their
        /// handlers stay in place.
        /// </summary>
        public void Dispose() {
            View.ColumnHeaderMouseClick -= ViewColumnHeaderMouseClick;
        }
    }
}
