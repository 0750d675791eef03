/*
 * Tests the task-type add, update and list forms against the DbTest database. Each test sets a
 * form's text boxes, invokes its OK or remove handler, and checks the returned messages and the
 * stored entities; Add seeds the types.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace IxviNo.Tests
{
    public class TaskTypeTests : DbTest
    {
        private static string Add(string name, string shortName)
        {
            using (var form = new FormTaskTypeAdd())
            {
                Field<TextBox>(form, "TxtId").Text = name;
                Field<TextBox>(form, "TxtShortId").Text = shortName;
                // Returns the first message shown, or null when there was none.
                return Click(form, "BtnOk_Click").FirstOrDefault();
            }
        }

        [Fact]
        public void AddRefusesEmptyAndClashingAndBumpsDevices()
        {
            // Only two of the five adds below succeed, and the final assertion expects this
            // device's ServerSyncId to be 2.
            DBService.SaveOne(new DeviceEntity { Id = "PDA1", DeviceType = "PDA" });
            Assert.Null(Add("称重", "CZ"));
            Assert.Equal("请输入类型", Add(" ", "X"));
            Assert.Equal("请输入类型缩写", Add("免疫", ""));
            Assert.Null(Add("免疫", "MY"));
            // The add is refused when either the name or the short name is already in use.
            Assert.Equal("称重或MY已存在", Add("称重", "MY"));

            Assert.Equal(new[] { "称重", "免疫" }, DBService.FindAll<TaskTypeEntity>().Select(t => t.Name));
            Assert.Equal(2, DBService.FindAll<DeviceEntity>()[0].ServerSyncId);
        }

        [Fact]
        public void UpdateChangesTheTypeButNotIntoAnother()
        {
            Add("称重", "CZ");
            Add("免疫", "MY");
            var weigh = DBService.FindAll<TaskTypeEntity>().First(t => t.Name == "称重");
            using (var form = new FormTaskTypeUpdate(new TaskType { Entity = weigh }))
            {
                Field<TextBox>(form, "TxtId").Text = "称重";
                // The form keeps its own name but takes the other type's short name, so it gets
                // the same clash message as add.
                Field<TextBox>(form, "TxtShortId").Text = "MY";
                Assert.Equal("称重或MY已存在", Click(form, "BtnOk_Click").FirstOrDefault());
                Field<TextBox>(form, "TxtId").Text = "称重2";
                Field<TextBox>(form, "TxtShortId").Text = "CZ2";
                Assert.Empty(Click(form, "BtnOk_Click"));
            }
            Assert.Equal("CZ2", DBService.FindAll<TaskTypeEntity>().First(t => t.Id == weigh.Id).ShortName);
        }

        [Fact]
        public void DeleteRefusesTypeZeroAndTypesInUse()
        {
            Add("称重", "CZ");
            Add("免疫", "MY");
            var types = DBService.FindAll<TaskTypeEntity>();
            // These records use the first type's Id as text in TaskId, which marks that type as in
            // use.
            DBService.SaveOne(new RecordEntity { TaskId = types[0].Id.ToString(), RecordTime = "2026-12-14T08:00:00Z" });
            DBService.SaveOne(new RecordEntity { TaskId = types[0].Id.ToString(), RecordTime = "2026-12-14T09:00:00Z" });
            using (var form = new FormTaskType())
            {
                var view = Field<DataGridView>(form, "ViewTaskType");
                // DoRefresh is non-public, so reflection calls it to fill the grid.
                form.GetType().GetMethod("DoRefresh", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(form, new object[] { true });
                view.Rows[0].Selected = true;
                // The Yes answer goes to the confirmation prompt, and the in-use refusal comes
                // after it.
                Assert.Equal(new[] { "是否确定删除", "已使用，不能删除" }, Click(form, "BtnRemove_Click", DialogResult.Yes));
                view.ClearSelection();
                view.Rows[1].Selected = true;
                Assert.Equal(new[] { "是否确定删除" }, Click(form, "BtnRemove_Click", DialogResult.Yes));
                ((TaskType)view.Rows[0].Tag).Entity.Id = 0;
                view.ClearSelection();
                view.Rows[0].Selected = true;
                Assert.Equal(new[] { "称重不能删除" }, Click(form, "BtnRemove_Click", DialogResult.Yes));
            }
            Assert.Equal(new[] { "称重" }, DBService.FindAll<TaskTypeEntity>().Select(t => t.Name));
        }
    }
}
