/*
 * Covers the windows that bind animals to a PDA: the binding dialog FormAnimal, and the sync
 * wizard FormQRCoder, which steps through conflicts, the device's animal list and the download.
 * Window handlers are run through DbTest.Click. PDA calls go through Pump, so while a worker waits
 * for the reply, the service's calls into the wizard are handled on this thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxviNo.Tests
{
    public class SyncWizardTests : ServiceTest
    {
        /// <summary>
        /// Returns the animal's Id read after SaveOne, which callers use as the stored key for
        /// bindings; the eid is E followed by the short id.
        /// </summary>
        private static long AddAnimal(string shortId, string pid)
        {
            var animal = new AnimalEntity { ShortId = shortId, Pid = pid, Eid = "E" + shortId, Male = 1, Flag = "红", Birthday = "2025-06-01", CreateTime = "2026-01-01T00:00:00Z" };
            DBService.SaveOne(animal);
            return animal.Id;
        }

        [Fact]
        public void BindingDialogBindsCheckedAnimalsThatTheDownloadThenSends()
        {
            DBService.SaveOne(new DeviceEntity { Id = "PDA1", DeviceType = "PDA" });
            // TagTypes {2} replaces ServiceTest's list, so the dialog's tag type box starts at HDX
            // and the new binding is stored with PidType 2.
            FormMain.DeviceTypeList = new System.Collections.Generic.List<DeviceType> { new DeviceType { Id = "PDA", TagTypes = new[] { 2 }, Types = new string[0] } };
            AddAnimal("1001", "P1");
            AddAnimal("1002", "P2");
            var device = new ViewDevice { Entity = new DeviceEntity { DeviceType = "PDA", Id = "PDA1" } };
            using (var form = new FormAnimal(device))
            {
                // An empty list means the handler opened no message box.
                Assert.Empty(Click(form, "FormAnimal_Load"));
                var view = Field<DataGridView>(form, "ViewAnimal");
                Assert.Equal("HDX", ((TagType)Field<ToolStripComboBox>(form, "CmbTagType").SelectedItem).Name);
                // Unchecking the second row leaves only 1001 to be bound by OK.
                view.Rows[1].Cells[0].Value = false;
                Assert.Empty(Click(form, "BtnOk_Click"));
            }

            var binding = DBService.FindAll<DeviceAnimalEntity>().Single();
            Assert.Equal(2, binding.PidType);
            Assert.Equal(0, binding.DeviceAnimalId);
            // The download is read straight from ViewDeviceAnimal2; id is null because the
            // binding's DeviceAnimalId is still 0.
            var sent = ViewDeviceAnimal2.Download("PDA1", out int count)["animals"].Single();
            Assert.Equal("1001", (string)sent["shortId"]);
            Assert.Null(sent["id"]);
        }

        /// <summary>
        /// Makes a PDA's call from another thread while this one, the windows' thread, handles the
        /// service's calls into the sync window.
        /// </summary>
        private static T Pump<T>(Func<T> call)
        {
            var task = Task.Run(call);
            while (!task.IsCompleted)
            {
                // DoEvents lets the window thread run the service's calls into the sync window
                // while the worker waits; Result then rethrows any failure wrapped in
                // AggregateException.
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return task.Result;
        }

        [Fact]
        public void WizardShowsConflictsRemovesBindingsAndThenLetsThePdaDownload()
        {
            long stored = AddAnimal("1001", "P1");
            DBService.SaveOne(new DeviceAnimalEntity { DeviceId = "PDA1", DeviceAnimalId = 11, AnimalId = stored, Pid = "P1", Eid = "E1001", ShortId = "1001" });
            // AccessId is cleared, unlike in the other service tests, yet the State call below
            // must still be accepted, since Call throws on any refusal.
            HttpService.AccessId = null;
            using (var form = new FormQRCoder())
            {
                form.Show();
                Pump(() => Call("State", new { deviceId = "PDA1", serverSyncId = 0, mobileSyncId = 0, deviceType = "PDA" }));
                Pump(() => { UploadConfig(); return 0; });
                // Animal 11's eid E9 differs from the stored E1001 bound as 11, which the wizard's
                // first step lists as a conflict; animal 12 is new.
                Pump(() => Call("UploadAnimals", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 5, animals = new[] { Animal(11, "P1", "E9", "1001"), Animal(12, "P2", "E2", "1002") } }));
                Pump(() => Call("State", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 5, finished = 1 }));

                Assert.Empty(Click(form, "BtnNext_Click"));
                var conflicts = Field<DataGridView>(form, "ViewAnimal");
                // The conflict row shows the stored eid marked with an asterisk in column 4.
                Assert.Equal("E1001*", conflicts.Rows.Cast<DataGridViewRow>().Single().Cells[4].Value);

                // 修复 takes the PDA's eid, the analysis is run again and finds no conflict.
                EventHandler repair = (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<FormAnimalRepair2>().SingleOrDefault();
                    // Idle fires repeatedly, so the null and OK checks keep the handler from
                    // acting before the dialog opens or clicking it again once it has been
                    // accepted.
                    if (dialog == null || dialog.DialogResult == DialogResult.OK) return;
                    Field<RadioButton[]>(dialog, "RadioPda")[0].Checked = true;
                    Click(dialog, "BtnOk_Click");
                };
                conflicts.Rows[0].Selected = true;
                Application.Idle += repair;
                Assert.Empty(Click(form, "BtnRepair_Click"));
                Application.Idle -= repair;
                Assert.Empty(conflicts.Rows);
                Assert.Equal("E9", DBService.FindAll<AnimalEntity>().Single(a => a.ShortId == "1001").Eid);

                Assert.Empty(Click(form, "BtnNext_Click"));
                var list = Field<DataGridView>(form, "ViewDeviceAnimal");
                Assert.Equal(2, list.Rows.Count);
                list.ClearSelection();
                list.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[1].Value == "1002").Selected = true;
                // The removal asks for confirmation; answering Yes removes only the selected 1002
                // binding.
                Assert.Equal(new[] { "是否确认删除" }, Click(form, "BtnRemoveAnimal_Click", DialogResult.Yes));
                Assert.Equal(new[] { "1001" }, DBService.FindAll<DeviceAnimalEntity>().Select(b => b.ShortId));

                // Until the wizard moves on, downloads are still refused as in manual processing.
                Assert.Equal("In manual processing", Pump(() => Refusal("DownloadAnimals", new { deviceId = "PDA1" })));
                Assert.Empty(Click(form, "BtnNext_Click"));
                var sent = (JArray)Pump(() => Call("DownloadAnimals", new { deviceId = "PDA1" }))["animals"];
                Assert.Equal(new[] { "1001" }, sent.Select(a => (string)a["shortId"]));
                Assert.Equal("E9", (string)sent[0]["eid"]);
                Assert.False(Field<Panel>(form, "PanelDeviceAnimal").Enabled);

                // The next round reaches the download list with its buttons usable again.
                Pump(() => Call("State", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 5, finished = 2 }));
                // finished 2 closes the round and finished 1 starts the next; two Next clicks then
                // bring the wizard back to the download list.
                Pump(() => Call("State", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 5, finished = 1 }));
                Assert.Empty(Click(form, "BtnNext_Click"));
                Assert.Empty(Click(form, "BtnNext_Click"));
                Assert.True(Field<Panel>(form, "PanelDeviceAnimal").Enabled);
                form.Close();
            }
        }
    }
}
