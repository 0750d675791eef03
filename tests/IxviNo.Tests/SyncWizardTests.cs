using System.Linq;
using System.Windows.Forms;
using NHibernate.Criterion;
using Xunit;

namespace IxviNo.Tests
{
    public class SyncWizardTests : DbTest
    {
        private static long AddAnimal(string shortId, string pid, long shedId = 0)
        {
            var animal = new AnimalEntity { ShortId = shortId, Pid = pid, Eid = "E" + shortId, ShedId = shedId, Male = 1, Flag = "红", Birthday = "2025-06-01", CreateTime = "2026-01-01T00:00:00Z" };
            DBService.SaveOne(animal);
            return animal.Id;
        }

        private static Animal2 Conflict(string deviceId)
        {
            var query = Restrictions.Conjunction();
            query.Add(Restrictions.Eq("DeviceId", deviceId));
            return DBService.FindAll<ViewAnimalEntity2>(query).Select(a => new Animal2 { Id = 1, Entity = a }).SingleOrDefault(a => a.IsError());
        }

        [Fact]
        public void RepairWritesTheChosenSideToAnimalAndBinding()
        {
            var shed1 = new ShedEntity { Name = "A1" };
            var shed2 = new ShedEntity { Name = "A2" };
            DBService.SaveOne(shed1);
            DBService.SaveOne(shed2);
            long animalId = AddAnimal("1001", "P1", shed1.Id);
            DBService.SaveOne(new DeviceAnimalEntity { DeviceId = "PDA1", DeviceAnimalId = 11, AnimalId = animalId, Pid = "P1", Eid = "E9", ShortId = "1001", ShedId = shed2.Id, Male = 1, Flag = "红", Birthday = "2025-06-01" });

            var conflict = Conflict("PDA1");
            Assert.Equal("E1001*", conflict.ToRow(1)[4]);
            using (var form = new FormAnimalRepair2(conflict))
            {
                var pda = Field<RadioButton[]>(form, "RadioPda");
                Assert.Equal("E9", pda[0].Text);
                Assert.Equal("A2", pda[2].Text);
                pda[0].Checked = true;
                Assert.Empty(Click(form, "BtnOk_Click"));
            }

            Assert.Null(Conflict("PDA1"));
            var animal = DBService.FindAll<AnimalEntity>().Single();
            Assert.Equal("E9", animal.Eid);
            Assert.Equal(shed1.Id, animal.ShedId);
            Assert.Equal(shed1.Id, DBService.FindAll<DeviceAnimalEntity>().Single().ShedId);
        }

        [Fact]
        public void BindingDialogBindsCheckedAnimalsThatTheDownloadThenSends()
        {
            DBService.SaveOne(new DeviceEntity { Id = "PDA1", DeviceType = "PDA" });
            FormMain.DeviceTypeList = new System.Collections.Generic.List<DeviceType> { new DeviceType { Id = "PDA", TagTypes = new[] { 2 }, Types = new string[0] } };
            AddAnimal("1001", "P1");
            AddAnimal("1002", "P2");
            var device = new ViewDevice { Entity = new DeviceEntity { DeviceType = "PDA", Id = "PDA1" } };
            using (var form = new FormAnimal(device))
            {
                Assert.Empty(Click(form, "FormAnimal_Load"));
                var view = Field<DataGridView>(form, "ViewAnimal");
                Assert.Equal("HDX", ((TagType)Field<ToolStripComboBox>(form, "CmbTagType").SelectedItem).Name);
                view.Rows[1].Cells[0].Value = false;
                Assert.Empty(Click(form, "BtnOk_Click"));
            }

            var binding = DBService.FindAll<DeviceAnimalEntity>().Single();
            Assert.Equal(2, binding.PidType);
            Assert.Equal(0, binding.DeviceAnimalId);
            var sent = ViewDeviceAnimal2.Download("PDA1", out int count)["animals"].Single();
            Assert.Equal("1001", (string)sent["shortId"]);
            Assert.Null(sent["id"]);
        }

        [Fact]
        public void DownloadListHasBindingsAndUnboundAnimalsWithTheirOwnIds()
        {
            long bound = AddAnimal("1001", "P1");
            AddAnimal("1002", "P2");
            var binding = new DeviceAnimalEntity { DeviceId = "PDA1", AnimalId = bound, ShortId = "1001" };
            DBService.SaveOne(binding);

            var rows = DBService.FindAll<ViewDeviceAnimalEntity>().OrderBy(r => r.ShortId).ToList();
            Assert.Equal(binding.Id, rows[0].Id);
            Assert.Equal("PDA1", rows[0].DeviceId);
            Assert.True(rows[1].Id < 0);
            Assert.Null(rows[1].DeviceId);
            Assert.Equal(new object[] { 2, "1002", "红", "P2", "E1002", "公" }, new ViewDeviceAnimal { Id = 2, Entity = rows[1] }.ToRow(2).Take(6));

            // Removing the unbound row's "binding" removes nothing.
            DBService.Delete<DeviceAnimalEntity>(rows[1].Id);
            Assert.Single(DBService.FindAll<DeviceAnimalEntity>());
            DBService.Delete<DeviceAnimalEntity>(rows[0].Id);
            Assert.Equal(2, DBService.FindAll<ViewDeviceAnimalEntity>().Count(r => r.DeviceId == null));
        }
    }
}
