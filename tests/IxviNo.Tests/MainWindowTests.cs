/*
 * Builds FormMain over a fresh database and checks its Excel exports and how its device and animal
 * grids respond. The export tests compare NPOI header cells with data cells at the same index. The
 * other two tests show the window, so they first move the PDA service to a free port, then drive
 * the window through reflection and tool-strip items.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using Xunit;

namespace IxviNo.Tests
{
    public class MainWindowTests : DbTest
    {
        /// <summary>
        /// Loads an .xls file with NPOI's HSSF reader; the stream is closed once the workbook is
        /// built.
        /// </summary>
        private static HSSFWorkbook Read(string path)
        {
            using (var fs = File.OpenRead(path))
                return new HSSFWorkbook(fs);
        }

        [Fact]
        public void RecordExportHeadersLineUpWithRows()
        {
            DBService.SaveOne(new AnimalEntity { ShortId = "1001", Pid = "P1", CreateTime = "2026-01-01T00:00:00Z" });
            DBService.SaveOne(new RecordEntity { AnimalId = DBService.FindAll<AnimalEntity>()[0].Id, Pid = "P1", RecordTime = "2026-12-14T08:00:00Z", Temperature = 31180 });
            // GetTempFileName already creates the file; Export writes to that path, which is read
            // back after the window is disposed.
            string path = Path.GetTempFileName();
            using (var form = new FormMain())
            {
                var datas = DBService.FindAll<ViewRecordEntity>().Select(r => new ViewRecordInfo { Id = 1, Entity = r }).ToList();
                Assistant.Export(Field<DataGridView>(form, "ViewRecords"), path, datas);
            }
            var sheet = Read(path).GetSheetAt(0);
            File.Delete(path);
            Assert.Equal("可视耳号", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("1001", sheet.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal("无源标签编号", sheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal("P1", sheet.GetRow(1).GetCell(1).StringCellValue);
            // Header and value meet at column 7, where the stored 31180 shows as 38.65.
            Assert.Equal("温度(℃)", sheet.GetRow(0).GetCell(7).StringCellValue);
            Assert.Equal(38.65, sheet.GetRow(1).GetCell(7).NumericCellValue, 6);
            // LastCellNum is one past the last cell's index, so the header holds cells 0 to 10.
            Assert.Equal(11, sheet.GetRow(0).LastCellNum);
        }

        [Fact]
        public void AnimalExportHeadersLineUpWithRows()
        {
            DBService.SaveOne(new AnimalEntity { ShortId = "1001", Pid = "P1", Eid = "E1", Flag = "红", Male = 1, CreateTime = "2026-01-01T00:00:00Z" });
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            using (var form = new FormMain())
            {
                // The static Export writes the grid's headers in row 0; the instance Export below
                // fills row 1 from the view entity.
                Animal2.Export(Field<DataGridView>(form, "ViewAnimals"), sheet);
            }
            new Animal2 { Id = 1, Entity = DBService.FindAll<ViewAnimalEntity2>().Single() }.Export(sheet.CreateRow(1));
            var header = sheet.GetRow(0);
            var row = sheet.GetRow(1);
            Assert.Equal(new[] { "可视耳号", "无源标签编号", "有源标签编号", "性别", "辅助标记" }, new[] { 0, 2, 3, 4, 9 }.Select(i => header.GetCell(i).StringCellValue));
            // Male 1 appears as 公 and the flag as stored, each under the header at the same index.
            Assert.Equal(new[] { "1001", "P1", "E1", "公", "红" }, new[] { 0, 2, 3, 4, 9 }.Select(i => row.GetCell(i).StringCellValue));
        }

        [Fact]
        public void DeviceRowOpensATabWithTheDevicesBindings()
        {
            DBService.SaveOne(new DeviceEntity { Id = "PDA1", DeviceType = "PDA" });
            var taskType = new TaskTypeEntity { Name = "测温" };
            DBService.SaveOne(taskType);
            DBService.SaveOne(new DeviceTaskTypeEntity { Id = new DeviceTaskTypePKCompositeId { TaskTypeId = taskType.Id, DeviceId = "PDA1" } });
            // PDA2's binding has no device row of its own and checks that the tab lists only
            // PDA1's bindings.
            foreach (var (device, shortId) in new[] { ("PDA1", "1001"), ("PDA1", "1002"), ("PDA2", "1003") })
            {
                var animal = new AnimalEntity { ShortId = shortId, Pid = "P" + shortId, CreateTime = "2026-01-01T00:00:00Z" };
                DBService.SaveOne(animal);
                DBService.SaveOne(new DeviceAnimalEntity { DeviceId = device, AnimalId = animal.Id, ShortId = shortId, Pid = animal.Pid });
            }
            UseFreeApiPort();
            using (var form = new FormMain())
            {
                form.Show();
                var devices = Field<DataGridView>(form, "ViewDevices");
                Assert.Equal("PDA1", devices.Rows[0].Cells[1].Value);

                // The grid raises CellDoubleClick for the device row, as a user's double-click does.
                typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(devices, new object[] { new DataGridViewCellEventArgs(1, 0) });
                var page = Field<TabControl>(form, "TabMain").SelectedTab;
                Assert.Equal("PDA1", page.Tag);
                // The tab's grids are found by names built from the device id.
                var bindings = (DataGridView)page.Controls["ViewBindingPDA1"];
                Assert.Equal(new[] { "1001", "1002" }, bindings.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value));
                var task = (DeviceTaskType)((DataGridView)page.Controls["ViewDeviceTaskPDA1"]).Rows[0].Tag;
                // Assert.Equal compares two separately built composite keys, so it passes only if
                // the key type compares by value.
                Assert.Equal(new DeviceTaskTypePKCompositeId { TaskTypeId = taskType.Id, DeviceId = "PDA1" }, task.Entity.Id);
                form.Close();
            }
        }

        [Fact]
        public void PageSizeChangedOnTheLastPageShowsTheFirstPage()
        {
            // 101 animals leave only the 101st on the last page, as the label's 101-101 shows.
            for (int i = 0; i < 101; i++)
                DBService.SaveOne(new AnimalEntity { ShortId = (1000 + i).ToString(), Pid = "P" + i, CreateTime = "2026-01-01T00:00:00Z" });
            UseFreeApiPort();
            using (var form = new FormMain())
            {
                form.Show();
                var items = Field<ToolStrip>(form, "StripAnimals").Items;
                // Items are found by position: item 4 moves to that last page, item 5 is the range
                // label and item 8 the page-size box.
                items[4].PerformClick();
                Assert.Equal("101-101/共 101 个", items[5].Text);
                ((ToolStripComboBox)items[8]).SelectedItem = 150;
                // With 150 per page all animals fit on one page, and the grid shows all 101 rows
                // from the first.
                Assert.Equal("1-101/共 101 个", items[5].Text);
                Assert.Equal(101, Field<DataGridView>(form, "ViewAnimals").Rows.Count);
                form.Close();
            }
        }
    }
}
