/*
 * Drives the PDA sync service with real JSON-RPC calls through ServiceTest and checks both the
 * replies and the rows left in a fresh database. A test usually registers PDA1 with State, uploads
 * pastures, sheds, task types and styles with UploadConfig, then sends animals, records, downloads
 * or a finished State. Later calls depend on the names the config upload added, and an animal
 * naming an unknown pasture is refused. Refusals are read through Refusal, which returns the
 * error's data text.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxviNo.Tests
{
    public class HttpServiceTests : ServiceTest
    {
        [Fact]
        public void StateRegistersDeviceAndFinishedEndsUploadAndDownload()
        {
            // The device is found below as PDA1 though it was sent as pda1, so registration stores
            // the id upper-cased and the later calls use PDA1.
            var result = Call("State", new { deviceId = "pda1", serverSyncId = 0, mobileSyncId = 0, deviceType = "PDA" });
            Assert.Equal(1, (int)result["serverSyncId"]);
            Assert.False((bool)result["busy"]);
            Assert.Equal("PDA", DBService.FindAll<DeviceEntity>().Single(d => d.Id == "PDA1").DeviceType);

            UploadConfig();
            Call("UploadAnimals", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 5, animals = new[] { Animal(11, "P1", "E1", "1001"), Animal(12, "P2", "", "1002") } });
            // Only animal 12 is re-sent, under mobileSyncId 6, so animal 11's binding is left with
            // 5.
            Call("UploadAnimals", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 6, animals = new[] { Animal(12, "P2", "", "1002") } });

            // finished 1 ends the upload: the device takes the sent mobileSyncId, its ServerSyncId
            // drops to 0, UpdateT is set, and the service turns busy, which refuses the
            // DownloadConfig below.
            result = Call("State", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 6, finished = 1 });
            Assert.True((bool)result["busy"]);
            Assert.Equal(6, (int)result["mobileSyncId"]);
            var device = DBService.FindAll<DeviceEntity>().Single();
            Assert.Equal(6, device.MobileSyncId);
            Assert.Equal(0, device.ServerSyncId);
            Assert.NotNull(device.UpdateT);
            // The binding last uploaded before mobileSyncId 6 is stale and deleted.
            Assert.Equal(new long[] { 12 }, DBService.FindAll<DeviceAnimalEntity>().Select(b => b.DeviceAnimalId));
            Assert.Equal("In manual processing", Refusal("DownloadConfig", new { deviceId = "PDA1" }));

            // Busy is a static flag the test clears itself; finished 2 then raises OnState for
            // State with states 2 and 3, which ServiceTest logs as State2 and State3.
            HttpService.Busy = false;
            Call("State", new { deviceId = "PDA1", serverSyncId = 0, mobileSyncId = 6, finished = 2 });
            Assert.Contains("State2", states);
            Assert.Contains("State3", states);
        }

        [Fact]
        public void StateRefusesUnknownDeviceType()
        {
            // The type must be in FormMain.DeviceTypeList, which ServiceTest fills with PDA alone,
            // and the message names the refused type; a device not yet registered must send
            // deviceType, or the call is Invalid params.
            Assert.Equal("XX不存在", Refusal("State", new { deviceId = "PDA1", serverSyncId = 0, mobileSyncId = 0, deviceType = "XX" }));
            Assert.Equal("Invalid params", Refusal("State", new { deviceId = "PDA1", serverSyncId = 0, mobileSyncId = 0 }));
        }

        [Fact]
        public void UploadConfigAddsByNameAndBumpsOtherDevices()
        {
            // PDA2 is saved at ServerSyncId 3 so the test can see whether a config upload from
            // PDA1 moves other devices.
            Call("State", new { deviceId = "PDA1", serverSyncId = 0, mobileSyncId = 0, deviceType = "PDA" });
            DBService.SaveOne(new DeviceEntity { Id = "PDA2", DeviceType = "PDA", ServerSyncId = 3 });
            UploadConfig();
            UploadConfig();

            // Each name appears once after the second upload, so names already present are not
            // added again.
            Assert.Equal(new[] { "东区牧场" }, DBService.FindAll<PastureEntity>().Select(p => p.Name));
            Assert.Equal(new[] { "A1", "A2" }, DBService.FindAll<ViewShedPastureEntity>().Where(s => s.PastureName == "东区牧场").Select(s => s.Name));
            Assert.Equal(new[] { "测温" }, DBService.FindAll<TaskTypeEntity>().Select(t => t.Name));
            Assert.Equal(new[] { "西门塔尔", "安格斯" }, DBService.FindAll<AnimalTypeEntity>().Select(t => t.Name));
            // Two identical uploads leave PDA2 at 4, one step above its saved 3, and PDA1, the
            // uploader, at the 1 it got when registering.
            Assert.Equal(4, DBService.FindAll<DeviceEntity>().Single(d => d.Id == "PDA2").ServerSyncId);
            Assert.Equal(1, DBService.FindAll<DeviceEntity>().Single(d => d.Id == "PDA1").ServerSyncId);

            // A new pasture listed twice is added once, with its shed once.
            var twice = new { name = "西区牧场", sheds = new[] { new { name = "B1" } } };
            Call("UploadConfig", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 5, pastures = new[] { twice, twice }, taskTypes = new object[0], styles = new object[0] });
            Assert.Equal(new[] { "B1" }, DBService.FindAll<ViewShedPastureEntity>().Where(s => s.PastureName == "西区牧场").Select(s => s.Name));
        }

        [Fact]
        public void UploadAnimalsCreatesMatchesAndClaimsBindings()
        {
            Call("State", new { deviceId = "PDA1", serverSyncId = 0, mobileSyncId = 0, deviceType = "PDA" });
            UploadConfig();
            // A binding made on the PC (DeviceAnimalId 0) for an animal the PDA then reports.
            DBService.SaveOne(new AnimalEntity { Pid = "P3", ShortId = "1003", CreateTime = "2026-01-01T00:00:00Z" });
            long pcAnimal = DBService.FindAll<AnimalEntity>().Single().Id;
            // DeviceAnimalId is left at 0, the value a binding has before any PDA reports it.
            DBService.SaveOne(new DeviceAnimalEntity { DeviceId = "PDA1", AnimalId = pcAnimal, Pid = "P3", ShortId = "1003" });

            Call("UploadAnimals", new
            {
                deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 5,
                animals = new[] { Animal(11, "P1", "E1", "1001"), Animal(12, "P9", "E1", "1002", "B7"), Animal(13, "P3", "", "1003") }
            });

            var animals = DBService.FindAll<AnimalEntity>();
            // Only two animals exist afterwards, P1's new one and the PC's: animal 12 is matched
            // to P1's animal through the shared eid E1, and animal 13 to the PC binding.
            Assert.Equal(2, animals.Count);
            var first = animals.Single(a => a.ShortId == "1001");
            Assert.Equal("P1", first.Pid);
            var bindings = DBService.FindAll<DeviceAnimalEntity>();
            Assert.Equal(3, bindings.Count);
            // Matched by eid: the existing animal keeps its fields, the binding keeps the PDA's.
            var second = bindings.Single(b => b.DeviceAnimalId == 12);
            Assert.Equal(first.Id, second.AnimalId);
            Assert.Equal("P9", second.Pid);
            // Shed B7, absent from the uploaded config, is created under the pasture the animal
            // names.
            Assert.Contains(DBService.FindAll<ViewShedPastureEntity>(), s => s.Name == "B7" && s.PastureName == "东区牧场");
            // The unbound PC binding is claimed instead of a new one being made.
            var claimed = bindings.Single(b => b.DeviceAnimalId == 13);
            Assert.Equal(pcAnimal, claimed.AnimalId);
            Assert.Equal(5, claimed.MobileSyncId);

            // Re-sending animal 11 updates its binding's MobileSyncId in place, so the binding
            // count stays at 3.
            Call("UploadAnimals", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 6, animals = new[] { Animal(11, "P1", "E1", "1001", "A2") } });
            Assert.Equal(6, DBService.FindAll<DeviceAnimalEntity>().Single(b => b.DeviceAnimalId == 11).MobileSyncId);
            Assert.Equal(3, DBService.FindAll<DeviceAnimalEntity>().Count);

            // A pasture the config never listed makes the whole upload Invalid params.
            Assert.Equal("Invalid params", Refusal("UploadAnimals", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 6, animals = new[] { Animal(14, "P4", "", "1004", "", "安格斯", "无此牧场") } }));
        }

        [Fact]
        public void UploadRecordsAreStoredAndShownInTheRecordViews()
        {
            Call("State", new { deviceId = "PDA1", serverSyncId = 0, mobileSyncId = 0, deviceType = "PDA" });
            UploadConfig();
            Call("UploadAnimals", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 5, animals = new[] { Animal(11, "P1", "E1", "1001") } });
            // id is the PDA's binding id 11, so the record is tied to animal 1001 though pid and
            // eid are empty; t is in epoch milliseconds.
            var records = new[] { new { id = 11L, pid = "", eid = "", taskId = "1", t = 1765710000000L, temperature = 38.65, source = "PDA" } };
            Call("UploadRecords", new { deviceId = "PDA1", records });
            // The same record sent twice is stored once.
            Call("UploadRecords", new { deviceId = "PDA1", records });

            var record = DBService.FindAll<ViewRecordEntity>().Single();
            Assert.Equal("1001", record.ShortId);
            Assert.Equal("测温", record.TaskTypeName);
            Assert.Equal(1, record.TaskTypeId);
            Assert.Equal("2025-12-14T11:00:00Z", record.RecordTime);
            // The source record keeps the raw integer 31180, while column 8 of the row built by
            // ToRow shows 38.65.
            Assert.Equal(38.65, (double)new ViewRecordInfo { Id = 1, Entity = record }.ToRow(1)[8], 6);
            var source = DBService.FindAll<ViewSourceRecordEntity>().Single();
            Assert.Equal(31180, source.Temperature);
            Assert.Equal(source.Id, record.SourceRecordId);
            Assert.NotNull(DBService.FindAll<DeviceEntity>().Single().UpdateT);
        }

        [Fact]
        public void DownloadSendsConfigAndTheDeviceAnimalsWholeAndPaged()
        {
            Call("State", new { deviceId = "PDA1", serverSyncId = 0, mobileSyncId = 0, deviceType = "PDA" });
            UploadConfig();
            Call("UploadAnimals", new { deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 5, animals = new[] { Animal(11, "P1", "E1", "1001"), Animal(12, "P2", "", "1002", "A2", "安格斯") } });

            // Sheds come back in the order UploadConfig gave them, so the first pasture's second
            // shed is A2.
            var config = Call("DownloadConfig", new { deviceId = "PDA1" });
            Assert.Equal("A2", (string)config["pastures"][0]["sheds"][1]["name"]);
            // taskTypes is compared as exact JSON text, so any added or renamed property fails
            // this check.
            Assert.Equal(new JArray(new JObject { { "id", 1 }, { "name", "测温" }, { "shortName", null } }).ToString(), config["taskTypes"].ToString());
            Assert.Equal(2, ((JArray)config["styles"]).Count);
            Assert.NotNull(DBService.FindAll<DeviceEntity>().Single().DownloadT);

            var all = (JArray)Call("DownloadAnimals", new { deviceId = "PDA1" })["animals"];
            Assert.Equal(new[] { "1001", "1002" }, all.Select(a => (string)a["shortId"]));
            // id is the PDA's own binding id 12, not the server's animal id.
            Assert.Equal(12, (long)all[1]["id"]);
            Assert.Equal("安格斯", (string)all[1]["style"]);
            // t comes back as the same millisecond value the PDA sent.
            Assert.Equal(1765700000000L, (long)all[1]["t"]);
            // pageNumber counts from 1: page 2 of size 1 is the second animal, 1002.
            var page = (JArray)Call("DownloadAnimals", new { deviceId = "PDA1", pageNumber = 2, pageSize = 1 })["animals"];
            Assert.Equal("1002", (string)page.Single()["shortId"]);
        }

        [Fact]
        public void RefusalsComeBackAsInternalErrors()
        {
            Call("State", new { deviceId = "PDA1", serverSyncId = 0, mobileSyncId = 0, deviceType = "PDA" });
            Assert.Equal("Invalid params", Refusal("State", new { serverSyncId = 0 }));
            // params given as an array instead of an object is also Invalid params.
            Assert.Equal("Invalid params", Refusal("State", new[] { 1 }));
            // Only HttpService.AccessId, PDA1 here, is served; any other device id is refused.
            Assert.Equal("Access not allowed", Refusal("State", new { deviceId = "PDA2", serverSyncId = 0, mobileSyncId = 0, deviceType = "PDA" }));
            Assert.Equal("Method 'Nope' not found", Refusal("Nope", new { deviceId = "PDA1" }));
            // While busy, UploadAnimals is refused but State still answers, and the already
            // registered PDA1 may leave out deviceType.
            HttpService.Busy = true;
            Assert.Equal("In manual processing", Refusal("UploadAnimals", new { deviceId = "PDA1" }));
            Assert.Equal(1, (int)Call("State", new { deviceId = "PDA1", serverSyncId = 0, mobileSyncId = 0 })["serverSyncId"]);
        }
    }
}
