-- IxviNo database schema (SQLite). Applied by NHibernateHelper when the database has no Device table.
CREATE TABLE Device (Id TEXT PRIMARY KEY, DeviceType TEXT, Notes TEXT, State INTEGER NOT NULL DEFAULT 0, UpdateT TEXT, DownloadT TEXT, ServerSyncId INTEGER NOT NULL DEFAULT 0, MobileSyncId INTEGER NOT NULL DEFAULT 0);
CREATE TABLE AnimalType (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Notes TEXT);
CREATE TABLE Pasture (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Notes TEXT);
CREATE TABLE Shed (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Notes TEXT, PastureId INTEGER NOT NULL DEFAULT 0);
CREATE TABLE TaskType (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, ShortName TEXT);
CREATE TABLE PidMapping (Id INTEGER PRIMARY KEY AUTOINCREMENT, Pid TEXT, MappingId TEXT);
CREATE TABLE Animal (Id INTEGER PRIMARY KEY AUTOINCREMENT, Pid TEXT, Eid TEXT, ShortId TEXT, ShedId INTEGER NOT NULL DEFAULT 0, StyleId INTEGER NOT NULL DEFAULT 0,
  State INTEGER NOT NULL DEFAULT 0, Alarm INTEGER NOT NULL DEFAULT 0, Notes TEXT, CreateTime TEXT, Male INTEGER NOT NULL DEFAULT 0, Flag TEXT, Birthday TEXT);
CREATE TABLE DeviceAnimal (Id INTEGER PRIMARY KEY AUTOINCREMENT, DeviceId TEXT, DeviceAnimalId INTEGER NOT NULL DEFAULT 0, AnimalId INTEGER NOT NULL DEFAULT 0,
  Pid TEXT, Eid TEXT, ShortId TEXT, ShedId INTEGER NOT NULL DEFAULT 0, StyleId INTEGER NOT NULL DEFAULT 0, PidType INTEGER NOT NULL DEFAULT 0,
  MobileSyncId INTEGER NOT NULL DEFAULT 0, CreateTime TEXT, Male INTEGER NOT NULL DEFAULT 0, Flag TEXT, Birthday TEXT);
CREATE TABLE SourceRecord (Id INTEGER PRIMARY KEY AUTOINCREMENT, TaskId TEXT, DeviceId TEXT, RecordTime TEXT, AnimalId INTEGER NOT NULL DEFAULT 0,
  Pid TEXT, Eid TEXT, Temperature INTEGER NOT NULL DEFAULT 0, Source TEXT, State INTEGER NOT NULL DEFAULT 0);
CREATE TABLE RecordInfo (Id INTEGER PRIMARY KEY AUTOINCREMENT, TaskId TEXT, DeviceId TEXT, RecordTime TEXT, AnimalId INTEGER NOT NULL DEFAULT 0,
  Pid TEXT, Eid TEXT, Temperature REAL NOT NULL DEFAULT 0, SourceRecordId INTEGER NOT NULL DEFAULT 0);
CREATE TABLE DeviceTaskType (TaskTypeId INTEGER NOT NULL, DeviceId TEXT NOT NULL, PRIMARY KEY (TaskTypeId, DeviceId));

CREATE VIEW ViewShedPasture AS
  SELECT s.Id, s.Name, s.Notes, s.PastureId, p.Name AS PastureName FROM Shed s LEFT JOIN Pasture p ON p.Id = s.PastureId;

CREATE VIEW ViewAnimalPastureShedStyle AS
  SELECT a.Id, a.Pid, a.Eid, a.ShortId, a.ShedId, a.StyleId, a.State, a.Notes, a.Alarm, t.Name AS StyleName, s.Name AS ShedName,
    IFNULL(s.PastureId, 0) AS PastureId, p.Name AS PastureName, (SELECT m.MappingId FROM PidMapping m WHERE m.Pid = a.Pid ORDER BY m.Id LIMIT 1) AS MappingId,
    a.CreateTime, a.Birthday, a.Male, a.Flag
  FROM Animal a LEFT JOIN AnimalType t ON t.Id = a.StyleId LEFT JOIN Shed s ON s.Id = a.ShedId LEFT JOIN Pasture p ON p.Id = s.PastureId;

-- One row per animal, paired with its newest binding (the device side, columns ending in 2).
CREATE VIEW ViewAnimal2 AS
  SELECT v.Id, v.Pid, v.Eid, v.ShortId, v.ShedId, v.StyleId, v.Alarm, v.MappingId, v.State, v.Notes, v.StyleName, v.ShedName, v.PastureId, v.PastureName,
    IFNULL(d.Id, 0) AS DeviceAnimalkey, IFNULL(d.DeviceAnimalId, 0) AS DeviceAnimalId, d.DeviceId, d.Pid AS Pid2, d.Eid AS Eid2, d.ShortId AS ShortId2,
    d.ShedId AS ShedId2, d.StyleId AS StyleId2, CASE WHEN d.Id IS NULL THEN 0 ELSE 1 END AS State2, t2.Name AS StyleName2, s2.Name AS ShedName2,
    s2.PastureId AS PastureId2, p2.Name AS PastureName2, v.CreateTime, v.Birthday, v.Male, v.Flag, d.CreateTime AS CreateTime2, d.Birthday AS Birthday2,
    d.Male AS Male2, d.Flag AS Flag2
  FROM ViewAnimalPastureShedStyle v
    LEFT JOIN DeviceAnimal d ON d.Id = (SELECT MAX(x.Id) FROM DeviceAnimal x WHERE x.AnimalId = v.Id)
    LEFT JOIN AnimalType t2 ON t2.Id = d.StyleId LEFT JOIN Shed s2 ON s2.Id = d.ShedId LEFT JOIN Pasture p2 ON p2.Id = s2.PastureId;

-- One row per binding. Id is the binding's Id, negated when its animal is gone; the PC columns then repeat the device side.
CREATE VIEW ViewDeviceAnimal2 AS
  SELECT CASE WHEN v.Id IS NULL THEN -d.Id ELSE d.Id END AS Id, d.DeviceId, d.DeviceAnimalId, d.AnimalId,
    IFNULL(v.Pid, d.Pid) AS Pid, IFNULL(v.Eid, d.Eid) AS Eid, IFNULL(v.ShortId, d.ShortId) AS ShortId, IFNULL(v.ShedId, d.ShedId) AS ShedId,
    IFNULL(v.StyleId, d.StyleId) AS StyleId, IFNULL(v.PastureId, IFNULL(s2.PastureId, 0)) AS PastureId, IFNULL(v.StyleName, t2.Name) AS StyleName,
    IFNULL(v.ShedName, s2.Name) AS ShedName, IFNULL(v.PastureName, p2.Name) AS PastureName, IFNULL(v.State, 0) AS State, IFNULL(v.Alarm, 0) AS Alarm,
    v.Notes, v.MappingId, IFNULL(v.CreateTime, d.CreateTime) AS CreateTime, IFNULL(v.Male, d.Male) AS Male, IFNULL(v.Flag, d.Flag) AS Flag,
    IFNULL(v.Birthday, d.Birthday) AS Birthday, d.Pid AS Pid2, d.Eid AS Eid2, d.ShortId AS ShortId2, t2.Name AS StyleName2, s2.Name AS ShedName2,
    p2.Name AS PastureName2,
    CASE WHEN v.Id IS NULL THEN 1
      ELSE (CASE WHEN IFNULL(v.Pid, '') <> IFNULL(d.Pid, '') OR IFNULL(v.Eid, '') <> IFNULL(d.Eid, '') THEN 2 ELSE 0 END)
         | (CASE WHEN IFNULL(v.ShortId, '') <> IFNULL(d.ShortId, '') THEN 36 ELSE 0 END) END AS State2
  FROM DeviceAnimal d LEFT JOIN ViewAnimalPastureShedStyle v ON v.Id = d.AnimalId
    LEFT JOIN AnimalType t2 ON t2.Id = d.StyleId LEFT JOIN Shed s2 ON s2.Id = d.ShedId LEFT JOIN Pasture p2 ON p2.Id = s2.PastureId;

-- One row per binding (Id = binding Id) and one per animal bound to no device (Id = minus the animal Id, DeviceId null).
CREATE VIEW ViewDeviceAnimal AS
  SELECT d.Id, d.DeviceId, v.Id AS AnimalId, v.Pid, v.Eid, v.ShortId, v.Flag, v.Male, v.Birthday, v.StyleName, v.ShedName, v.PastureName, v.State, v.Notes
  FROM DeviceAnimal d JOIN ViewAnimalPastureShedStyle v ON v.Id = d.AnimalId
  UNION ALL
  SELECT -v.Id, NULL, v.Id, v.Pid, v.Eid, v.ShortId, v.Flag, v.Male, v.Birthday, v.StyleName, v.ShedName, v.PastureName, v.State, v.Notes
  FROM ViewAnimalPastureShedStyle v WHERE NOT EXISTS (SELECT 1 FROM DeviceAnimal d WHERE d.AnimalId = v.Id);

CREATE VIEW ViewRecord AS
  SELECT r.Id, r.TaskId, r.DeviceId, r.RecordTime, r.AnimalId, r.Pid, r.Eid, r.Temperature, r.SourceRecordId, v.StyleName, v.ShedName, v.PastureName,
    v.Notes, v.ShortId, IFNULL(v.State, 0) AS State, IFNULL(CAST(r.TaskId AS INTEGER), 0) AS TaskTypeId, t.Name AS TaskTypeName,
    IFNULL(v.CreateTime, r.RecordTime) AS CreateTime
  FROM RecordInfo r LEFT JOIN ViewAnimalPastureShedStyle v ON v.Id = r.AnimalId LEFT JOIN TaskType t ON t.Id = CAST(r.TaskId AS INTEGER);

CREATE VIEW ViewSourceRecord AS
  SELECT r.Id, r.TaskId, r.DeviceId, r.RecordTime, r.AnimalId, r.Pid, r.Eid, r.Temperature, r.Source, r.State, IFNULL(v.State, 0) AS AnimalState,
    v.StyleName, v.ShedName, v.PastureName, v.Notes, v.Pid AS AnimalPid, v.Eid AS AnimalEid, v.ShortId, t.Name AS TaskName
  FROM SourceRecord r LEFT JOIN ViewAnimalPastureShedStyle v ON v.Id = r.AnimalId LEFT JOIN TaskType t ON t.Id = CAST(r.TaskId AS INTEGER);

CREATE VIEW ViewDeviceTaskType AS
  SELECT dt.TaskTypeId, dt.DeviceId, t.Name, t.ShortName, d.DeviceType, d.State, d.Notes, d.DownloadT, d.UpdateT
  FROM DeviceTaskType dt JOIN TaskType t ON t.Id = dt.TaskTypeId JOIN Device d ON d.Id = dt.DeviceId;
