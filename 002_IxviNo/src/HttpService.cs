/*
 * Runs a JSON-RPC 2.0 server over HttpListener that devices call to report sync state and to
 * upload or download configuration, animals and records. Run accepts connections until Stop
 * cancels the shared token, and hands each request to the thread pool, so requests are handled at
 * the same time. Each request is parsed, checked against AccessId and dispatched by method name,
 * and any exception becomes a 500 error reply. The static Busy flag and stateValue are shared
 * across requests: while Busy is true, every method except State is refused. Callers watch
 * progress through the OnRefresh, OnFinished, OnState and OnContent callbacks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate.Criterion;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IxviNo
{
    internal class HttpService
    {
        /// <summary>
        /// Created fresh on each Run; Stop cancels it to end the accept loop.
        /// </summary>
        private static CancellationTokenSource _token;

        /// <summary>
        /// Only requests whose upper-cased deviceId equals this exactly are served, so a match
        /// needs this value in upper case.
        /// </summary>
        public static string AccessId { get; set; }

        public static Action OnRefresh;

        public static Action OnFinished;

        /// <summary>
        /// Receives a method name, a phase and a count: 0 when a method starts and 1 when it ends
        /// with the number of items handled; State also reports 2 after a finish and 3 when
        /// finished is 2.
        /// </summary>
        public static Action<string, int, int> OnState;

        public static Action<string, string> OnContent;

        /// <summary>
        /// While true, the upload and download methods throw; State sets it back to true after
        /// handling a finish report.
        /// </summary>
        public static bool Busy { get; set; } = true;

        internal static async void Run()
        {
            var listener = new HttpListener();
            try
            {
                // The wildcard host prefix listens on every address at the configured port.
                listener.Prefixes.Add(string.Format("http://*:{0}/", AppOptions.ApiPort));
                listener.Start();
                _token = new CancellationTokenSource();
                // A delay of -1 never ends on its own, so this task completes only when the token
                // is cancelled, which lets WhenAny below wake up on Stop even while no request is
                // pending.
                Task stopTask = Task.Delay(-1, _token.Token);
                while (!_token.IsCancellationRequested)
                {
                    Task<HttpListenerContext> contextTask = listener.GetContextAsync();
                    Task completedTask = await Task.WhenAny(contextTask, stopTask);
                    if (completedTask == contextTask)
                    {
                        HttpListenerContext context = await contextTask;
                        // The task is not awaited, so the loop goes straight back to accepting
                        // while this request runs on the thread pool.
                        _ = Task.Run(() => ProcessJsonRpcRequestAsync(context));
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                listener.Stop();
            }
        }

        public static void Stop()
        {
            _token?.Cancel();
        }

        /// <summary>
        /// Sets Busy and clears stateValue, so the next finish report in State is acted on again.
        /// </summary>
        public static void Init(bool busy = true)
        {
            Busy = busy;
            stateValue = 0;
        }

        /// <summary>
        /// Remembers the last finished value acted on (0 none, 1 or 2), so repeated State calls
        /// with the same finished value fire their actions only once.
        /// </summary>
        private static int stateValue = 0;

        private static async Task ProcessJsonRpcRequestAsync(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            // Taken from the socket and passed on as Ip so OnContent can report who called.
            var clientIP = context.Request.RemoteEndPoint.Address.ToString();
            try
            {
                Exception exception = null;
                try
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        var requestBody = await reader.ReadToEndAsync();
                        Console.WriteLine("Received request: " + requestBody);
                        var jsonRpcRequest = JsonConvert.DeserializeObject<JsonRpcRequest>(requestBody);
                        // A body that does not parse, or whose params is missing or is not a JSON
                        // object, ends here and gets the 500 reply; an empty body yields a null
                        // request and also fails on this line.
                        if (!(jsonRpcRequest.Params is JObject))
                        {
                            throw new Exception("Invalid params");
                        }
                        jsonRpcRequest.Ip = clientIP;
                        var jsonRpcResponse = HandleJsonRpcMethod(jsonRpcRequest);
                        var responseBody = JsonConvert.SerializeObject(jsonRpcResponse);
                        Console.WriteLine(responseBody);
                        response.ContentType = "application/json";
                        response.ContentEncoding = Encoding.UTF8;
                        using (var writer = new StreamWriter(response.OutputStream, Encoding.UTF8))
                        {
                            await writer.WriteAsync(responseBody);
                        }
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                // Only a caught exception reaches the error path below; a normal reply has already
                // been written.
                if (exception == null)
                {
                    return;
                }
                response.StatusCode = 500;
                // The error object uses -32603, the JSON-RPC 2.0 code for an internal error, puts
                // the exception message in data and sets id to null because the request id may not
                // be known.
                var errorResponse = JsonConvert.SerializeObject(new
                {
                    jsonrpc = "2.0",
                    error = new
                    {
                        code = -32603,
                        message = "Internal error",
                        data = exception.Message
                    },
                    id = (string)null
                });
                using (var writer = new StreamWriter(response.OutputStream, Encoding.UTF8))
                {
                    await writer.WriteAsync(errorResponse);
                }
            }
            finally
            {
                // Closing the output stream in every case sends the reply and ends the HTTP
                // exchange.
                response.OutputStream.Close();
            }
        }

        private static JsonRpcResponse HandleJsonRpcMethod(JsonRpcRequest request)
        {
            var parameters = (JObject)request.Params;
            var deviceId = (string)parameters.GetValue("deviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new Exception("Invalid params");
            }

            deviceId = deviceId.ToUpper();
            // OnContent fires before the access check, so callers also see devices that are then
            // refused.
            OnContent?.Invoke(request.Ip, deviceId);

            if (AccessId != deviceId)
            {
                throw new Exception("Access not allowed");
            }

            switch (request.Method)
            {
                case "State":
                    OnState?.Invoke("State", 0, 0);

                    if (!parameters.ContainsKey("serverSyncId") || !parameters.ContainsKey("mobileSyncId"))
                    {
                        throw new Exception("Invalid params");
                    }
                    var serverSyncId = (int)parameters.GetValue("serverSyncId");
                    var mobileSyncId = (int)parameters.GetValue("mobileSyncId");

                    var junction0 = Restrictions.Conjunction();
                    junction0.Add(Restrictions.Eq("Id", deviceId));
                    var device0 = DBService.FindOne<DeviceEntity>(junction0);
                    // An unknown device is registered on its first State call, but only if
                    // deviceType names an entry in FormMain.DeviceTypeList; a null list or no
                    // match throws, and a new device starts with ServerSyncId 1.
                    if (device0 == null)
                    {
                        if (!parameters.ContainsKey("deviceType"))
                        {
                            throw new Exception("Invalid params");
                        }
                        var deviceType = (string)parameters.GetValue("deviceType");
                        var type0 = FormMain.DeviceTypeList?.Find(t => t.Id == deviceType);
                        if (type0 == null)
                        {
                            throw new Exception($"{deviceType}不存在");
                        }
                        device0 = new DeviceEntity { Id = deviceId, DeviceType = deviceType, ServerSyncId = 1 };
                        DBService.SaveOne(device0);
                    }

                    if (Busy == false)
                    {
                        // Interlocked.Exchange stores 1 and returns the old value, so of several
                        // State calls that report finished = 1 only the first one runs the finish
                        // steps until the value is reset.
                        if (parameters.ContainsKey("finished") && (int)parameters.GetValue("finished") == 1 && Interlocked.Exchange(ref stateValue, 1) != 1)
                        {
                            OnFinished?.Invoke();

                            // The device row gets the reported MobileSyncId, ServerSyncId 0 and an
                            // UpdateT time in UTC with no offset; the same values are copied onto
                            // device0 so the reply below shows them.
                            DBService.Update<DeviceEntity>(junction0, (devices, session) =>
                            {
                                devices[0].MobileSyncId = mobileSyncId;
                                devices[0].ServerSyncId = 0;
                                devices[0].UpdateT = DateTimeOffset.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
                                session.Update(devices[0]);
                            });

                            device0.ServerSyncId = 0;
                            device0.MobileSyncId = mobileSyncId;
                            // Removes this device's animal rows stamped with an older mobile sync
                            // id; for example, a reported mobileSyncId of 5 deletes rows with
                            // MobileSyncId 4 or lower. Single quotes in the id are doubled before
                            // it goes into the SQL text.
                            var sql = $"delete from DeviceAnimalEntity where DeviceId = '{deviceId.Replace("'", "''")}' and DeviceAnimalId != 0l and MobileSyncId < {mobileSyncId}";
                            DBService.Delete(sql);
                            OnState?.Invoke("State", 2, 0);
                            // Setting Busy again blocks further uploads and downloads until Init
                            // clears it.
                            Busy = true;
                        }
                        else if (parameters.ContainsKey("finished") && (int)parameters.GetValue("finished") == 2 && Interlocked.Exchange(ref stateValue, 2) != 2)
                        {
                            OnState?.Invoke("State", 3, 0);
                        }
                        else if (!parameters.ContainsKey("finished"))
                        {
                            stateValue = 0;
                        }
                    }


                    // The reply always carries the device's sync ids and the current Busy flag,
                    // whether or not a finish was handled.
                    return new JsonRpcResponse
                    {
                        JsonRpc = "2.0",
                        Id = request.Id,
                        Result = new { serverSyncId = device0.ServerSyncId, mobileSyncId = device0.MobileSyncId, busy = Busy }
                    };
                case "UploadConfig":
                    if (Busy)
                    {
                        throw new Exception("In manual processing");
                    }

                    OnState?.Invoke("UploadConfig", 0, 0);
                    // 找到本地数据库中的设备
                    var junction1 = Restrictions.Conjunction();
                    junction1.Add(Restrictions.Eq("Id", deviceId));
                    var device1 = DBService.FindOne<DeviceEntity>(junction1) ?? throw new Exception(deviceId + " not found");
                    // 解析参数
                    if (!parameters.ContainsKey("serverSyncId") || !parameters.ContainsKey("mobileSyncId")
                        || !parameters.ContainsKey("pastures") || !parameters.ContainsKey("taskTypes") || !parameters.ContainsKey("styles"))
                    {
                        throw new Exception("Invalid params");
                    }

                    var serverSyncId1 = (int)parameters.GetValue("serverSyncId");
                    var mobileSyncId1 = (int)parameters.GetValue("mobileSyncId");
                    var pastures = (JArray)parameters.GetValue("pastures");
                    // All three Check calls run before the flags are tested, so each list is
                    // processed even when an earlier one already returned true.
                    var pct = Pasture.Check(pastures, deviceId);
                    var taskTypes = (JArray)parameters.GetValue("taskTypes");
                    var ttct = TaskType.Check(taskTypes);
                    var animalTypes = (JArray)parameters.GetValue("styles");
                    var atct = AnimalType.Check(animalTypes);
                    // A true result from any of the three checks calls
                    // ViewDevice.UpdateServerSyncIdOther with this device's id, while OnRefresh is
                    // raised only for pasture or task type results.
                    if (pct || ttct || atct)
                    {
                        ViewDevice.UpdateServerSyncIdOther(deviceId);
                    }


                    if (pct || ttct)
                    {
                        OnRefresh?.Invoke();
                    }
                    OnState?.Invoke("UploadConfig", 1, 0);

                    return new JsonRpcResponse
                    {
                        JsonRpc = "2.0",
                        Result = null,
                        Id = request.Id
                    };
                case "UploadAnimals":
                    if (Busy)
                    {
                        throw new Exception("In manual processing");
                    }

                    OnState?.Invoke("UploadAnimals", 0, 0);
                    // 找到本地数据库中的设备
                    var junction2 = Restrictions.Conjunction();
                    junction2.Add(Restrictions.Eq("Id", deviceId));
                    var device2 = DBService.FindOne<DeviceEntity>(junction2) ?? throw new Exception(deviceId + " not found");

                    if (!parameters.ContainsKey("serverSyncId") || !parameters.ContainsKey("mobileSyncId")
                        || !parameters.ContainsKey("animals"))
                    {
                        throw new Exception("Invalid params");
                    }

                    var animals = (JArray)parameters.GetValue("animals");
                    var serverSyncId2 = (int)parameters.GetValue("serverSyncId");
                    var mobileSyncId2 = (int)parameters.GetValue("mobileSyncId");
                    var act = false;
                    for (var i = 0; i < animals.Count; i++)
                    {
                        var animal = (JObject)animals[i];
                        // Both lookup tables are read again from the database for every animal,
                        // and the result of Check is not used here.
                        var isSave = ViewDeviceAnimal2.Check(animal, DBService.FindAll<ViewShedPastureEntity>(), DBService.FindAll<AnimalTypeEntity>(), deviceId, mobileSyncId2);
                        // act ends up true whenever the array has at least one animal, so any
                        // non-empty upload raises OnRefresh.
                        act = true;
                    }

                    if (act)
                    {
                        OnRefresh?.Invoke();
                    }

                    OnState?.Invoke("UploadAnimals", 1, animals.Count);
                    return new JsonRpcResponse
                    {
                        JsonRpc = "2.0",
                        Result = null,
                        Id = request.Id
                    };
                case "UploadRecords":
                    if (Busy)
                    {
                        throw new Exception("In manual processing");
                    }

                    OnState?.Invoke("UploadRecords", 0, 0);
                    // 找到本地数据库中的设备
                    var junction3 = Restrictions.Conjunction();
                    junction3.Add(Restrictions.Eq("Id", deviceId));
                    var device3 = DBService.FindOne<DeviceEntity>(junction3) ?? throw new Exception(deviceId + " not found");

                    if (!parameters.ContainsKey("records"))
                    {
                        throw new Exception("Invalid params");
                    }

                    var records = (JArray)parameters.GetValue("records");

                    // Each record is checked and then saved one at a time; an element that is not
                    // a JSON object fails its cast and turns the whole request into a 500 reply,
                    // leaving earlier records already processed.
                    for (var i = 0; i < records.Count; i++)
                    {
                        var record = (JObject)records[i];
                        var isSave = SourceRecord.Check(record, deviceId);
                        SourceRecord.Save(isSave, deviceId);
                    }

                    // UpdateT is stamped only after every record has been handled.
                    DBService.Update<DeviceEntity>(junction3, (devices, session) =>
                    {
                        devices[0].UpdateT = DateTimeOffset.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
                        session.Update(devices[0]);
                    });

                    OnState?.Invoke("UploadRecords", 1, records.Count);
                    return new JsonRpcResponse
                    {
                        JsonRpc = "2.0",
                        Result = null,
                        Id = request.Id
                    };
                case "DownloadConfig":
                    if (Busy)
                    {
                        throw new Exception("In manual processing");
                    }

                    OnState?.Invoke("DownloadConfig", 0, 0);
                    // 找到本地数据库中的设备
                    var junction4 = Restrictions.Conjunction();
                    junction4.Add(Restrictions.Eq("Id", deviceId));
                    var device4 = DBService.FindOne<DeviceEntity>(junction4) ?? throw new Exception(deviceId + " not found");

                    // The reply bundles the device's two sync ids with the full pasture, task type
                    // and style lists.
                    var res = new JObject();
                    res.Add("serverSyncId", device4.ServerSyncId);
                    res.Add("mobileSyncId", device4.MobileSyncId);
                    res.Add("pastures", Pasture.Download());
                    res.Add("taskTypes", TaskType.Download());
                    res.Add("styles", AnimalType.Download());

                    DBService.Update<DeviceEntity>(junction4, (devices, session) =>
                    {
                        devices[0].DownloadT = DateTimeOffset.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
                        session.Update(devices[0]);
                    });

                    OnState?.Invoke("DownloadConfig", 1, 0);
                    return new JsonRpcResponse
                    {
                        JsonRpc = "2.0",
                        Result = res,
                        Id = request.Id
                    };
                case "DownloadAnimals":
                    if (Busy)
                    {
                        throw new Exception("In manual processing");
                    }

                    OnState?.Invoke("DownloadAnimals", 0, 0);
                    // 找到本地数据库中的设备
                    var junction5 = Restrictions.Conjunction();
                    junction5.Add(Restrictions.Eq("Id", deviceId));
                    var device5 = DBService.FindOne<DeviceEntity>(junction5) ?? throw new Exception(deviceId + " not found");

                    // DownloadT is stamped before the animal data is built, so it is set even if
                    // building the reply then fails.
                    DBService.Update<DeviceEntity>(junction5, (devices, session) =>
                    {
                        devices[0].DownloadT = DateTimeOffset.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
                        session.Update(devices[0]);
                    });

                    JObject res2;
                    int len = 0;
                    // Paging is used only when both pageNumber and pageSize are given; otherwise
                    // all of the device's animals are returned, and len receives the count
                    // reported to OnState.
                    if (parameters.ContainsKey("pageNumber") && parameters.ContainsKey("pageSize"))
                    {
                        var pageNumber = (int)parameters.GetValue("pageNumber");
                        var pageSize = (int)parameters.GetValue("pageSize");
                        res2 = ViewDeviceAnimal2.Download(deviceId, pageNumber, pageSize, out len);
                    }
                    else
                    {
                        res2 = ViewDeviceAnimal2.Download(deviceId, out len);
                    }
                    OnState?.Invoke("DownloadAnimals", 1, len);
                    return new JsonRpcResponse
                    {
                        JsonRpc = "2.0",
                        Result = res2,
                        Id = request.Id
                    };
                // An unknown method name throws and so comes back as a 500 internal error, not as
                // a method-not-found error.
                default:
                    throw new Exception("Method '" + request.Method + "' not found");
            }
        }
    }
}
