/*
 * Runs a PDA data-exchange session as a three-step wizard. It shows a QR code for a chosen local
 * IPv4 address and API port, and listens to HttpService events for device connections and transfer
 * progress. Step 0 lists connected devices, step 1 checks the active device's animals for
 * conflicts and offers repair, and step 2 lists device-animal records for the PDA to download. The
 * `step` field, HttpService.AccessId and ActiveTime are shared by the service callbacks, the
 * button handlers and the one-second timeout check. Service callbacks go through Invoke before
 * touching controls, and closing the form unsubscribes them and resets the service.
 */
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using NHibernate.Criterion;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Windows.Forms;

namespace IxviNo
{
    public partial class FormQRCoder : Form
    {
        /// <summary>
        /// Time of the last sign of life from the active device. It is set on connection and on
        /// every ShowState callback, and TimerContent_Tick compares it against a 30-second limit.
        /// </summary>
        private DateTimeOffset ActiveTime;

        public FormQRCoder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// All three panels fill panel1, so visibility alone decides which step is shown, starting
        /// with the device list. ActiveTime is set before the timer starts so the first tick
        /// measures from load time.
        /// </summary>
        private void FormQRCoder_Load(object sender, EventArgs e)
        {
            HttpService.Busy = false;
            HttpService.OnState += ShowState;
            HttpService.OnContent += ContentDevice;
            GetLocalIPAddress();
            PanelAnimal.Dock = DockStyle.Fill;
            PanelDevice.Dock = DockStyle.Fill;
            PanelDeviceAnimal.Dock = DockStyle.Fill;
            PanelAnimal.Visible = false;
            PanelDeviceAnimal.Visible = false;
            ActiveTime = DateTimeOffset.Now;
            TimerContent.Start();
        }
        /// <summary>
        /// Device ids already seen by this form, so each id gets at most one row in ViewDevice. Ids
        /// are removed on manual disconnect or timeout, which lets the device be added again.
        /// </summary>
        private List<string> ids = new List<string>();

        /// <summary>
        /// Connection callback from HttpService, run on the UI thread through Invoke. The first new
        /// id arriving while the grid is empty becomes the active session (AccessId) and is marked
        /// as connecting. For example, if device A connects first and device B after it, A takes
        /// the session and B only gets a row with an empty status.
        /// </summary>
        private void ContentDevice(string ip,string id)
        {
            this.Invoke(new Action(() =>
            {
                if (!ids.Contains(id))
                {
                    ids.Add(id);
                    if (ViewDevice.Rows.Count > 0)
                    {
                        ViewDevice.Rows.Add(new object[] { ip, id, "" });
                    }
                    else
                    {
                        HttpService.AccessId = id;
                        ViewDevice.Rows.Add(new object[] { ip, id, "接入中..." });
                        AddText($"{id}已连接,等待PDA上传数据。");
                        ActiveTime = DateTimeOffset.Now;
                    }                    
                }
                else
                {
                    // A repeat id takes the session only when AccessId is null or empty. The loop
                    // finds its row by the id in cell 1 and marks that row as connecting.
                    if (string.IsNullOrEmpty(HttpService.AccessId))
                    {
                        HttpService.AccessId = id;
                        for (int i = 0; i < ViewDevice.Rows.Count; i++)
                        {
                            if (ViewDevice.Rows[i].Cells[1].Value.ToString() == id)
                            {
                                ViewDevice.Rows[i].Cells[2].Value = "接入中...";
                                break;
                            }
                        }                        
                        AddText($"{id}已连接,等待PDA上传数据。");
                        ActiveTime = DateTimeOffset.Now;
                    }
                }
            }));
        }
        /// <summary>
        /// Wizard position: 0 is the device list, 1 the conflict check and 2 the download
        /// confirmation. DoRefreshAnimal resets it to 0 when conflicts remain, so the next press of
        /// Next re-runs the analysis instead of advancing.
        /// </summary>
        private int step = 0;

        /// <summary>
        /// Both buttons are disabled here; ShowState re-enables Next when it receives state 2.
        /// </summary>
        private void Step0()
        {
            BtnPrevious.Enabled = false;
            BtnNext.Enabled = false;
            PanelDevice.Visible = true;
            PanelAnimal.Visible = false;
            PanelDeviceAnimal.Visible = false;
        }
        /// <summary>
        /// Shows the animal panel and rebuilds its data for the given device id. Previous is
        /// enabled so the operator can return to the device list.
        /// </summary>
        private void Step1(string id)
        {
            BtnPrevious.Enabled = true;
            BtnNext.Enabled = false;
            PanelDevice.Visible = false;
            PanelAnimal.Visible = true;
            PanelDeviceAnimal.Visible = false;
            DoRefreshAnimal(true, id);
        }
        /// <summary>
        /// With init true, loads ViewAnimalEntity2 rows for this DeviceId, numbers them from 1 in
        /// PastureId order and then keeps only those where IsError() is true. Numbers therefore
        /// keep their place in the full list: with five animals where the 2nd and 5th conflict, the
        /// rows shown are numbered 2 and 5. With init false only the existing pagingAnimal is
        /// redrawn, so an init call must come first.
        /// </summary>
        private void DoRefreshAnimal(bool init,string id)
        {
            if (init)
            {
                AddText("数据分析中...");
                Conjunction query = Restrictions.Conjunction();
                query.Add(Restrictions.Eq("DeviceId", id));
                var entities = DBService.FindAll<ViewAnimalEntity2>(query);
                int i = 1;
                var data = entities.OrderBy(a => a.PastureId).Select(a => new Animal2() { Id = i++, Entity = a }).ToList();
                data = data.Where(a => a.IsError()).ToList();
                // With no conflicts step becomes 1, so Next moves on to step 2. Otherwise step is
                // 0, so Next re-runs this analysis after repairs.
                if (data.Count == 0)
                {
                    AddText("分析完成,没有冲突数据。开始调整动物，请点击\"下一步\"。");
                    step = 1;
                }
                else
                {
                    AddText($"分析完成,有{data.Count}个冲突数据，处理完成点击\"下一步\"。");
                    step = 0;
                }
                pagingAnimal = new Paging<Animal2>(StripAnimal, ViewAnimal, data);
                BtnNext.Enabled = true;
            }
            // The row callback paints every row whose item reports IsError() in wheat.
            pagingAnimal.ShowGui(init, (e, b) =>
            {
                if (b.IsError())
                {
                    e.DefaultCellStyle.BackColor = Color.Wheat;
                }
            });
        }
        /// <summary>
        /// Re-enables the device-animal panel, which finishing step 2 disables, then shows it and
        /// loads its records for id.
        /// </summary>
        private void Step2(string id)
        {            
            PanelDeviceAnimal.Enabled = true;
            PanelDevice.Visible = false;
            PanelAnimal.Visible = false;
            PanelDeviceAnimal.Visible = true;
            DoRefreshDeviceAnimal(true, id);
        }
        /// <summary>
        /// With init true, selects records with State 0 whose DeviceId equals id or is null. The
        /// Disjunction gives the OR and the Conjunction ANDs it with the state test. Records are
        /// numbered from 1 in query order; with init false only the existing paging is redrawn.
        /// </summary>
        private void DoRefreshDeviceAnimal(bool init, string id)
        {
            if (init)
            {
                AddText("请确认PDA下载的动物信息，确认点击\"下一步\"");
                Conjunction query = Restrictions.Conjunction();
                Disjunction query2 = Restrictions.Disjunction();
                query2.Add(Restrictions.Eq("DeviceId", id));
                query2.Add(Restrictions.Eq("DeviceId", null));
                query.Add(Restrictions.Eq("State", 0));
                query.Add(query2);
                var entities = DBService.FindAll<ViewDeviceAnimalEntity>(query);
                int i = 1;
                var data = entities.Select(a => new ViewDeviceAnimal() { Id = i++, Entity = a }).ToList();
                pagingDeviceAnimal = new Paging<ViewDeviceAnimal>(StripDeviceAnimal, ViewDeviceAnimal, data);
                BtnNext.Enabled = true;
            }
            pagingDeviceAnimal.ShowGui(init);
        }
        /// <summary>
        /// Both paging objects are replaced on every init refresh, and pagingAnimal stays null
        /// until Step1 has run once.
        /// </summary>
        private Paging<Animal2> pagingAnimal { get; set; }
        private Paging<ViewDeviceAnimal> pagingDeviceAnimal { get; set; }
        /// <summary>
        /// Appends a timestamped line to the log box. It touches a control, so callers on other
        /// threads reach it through Invoke.
        /// </summary>
        private void AddText(string text)
        {            
            TxtNote.AppendText($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}]{text}\r\n");
        }

        /// <summary>
        /// Progress callback from HttpService, run on the UI thread through Invoke. Every call
        /// refreshes ActiveTime, even the ignored state 1 with count 0, and this keeps the session
        /// from timing out. On "State", state 2 logs that the upload finished and enables Next;
        /// state 3 logs that the download finished and returns to step 0. For transfer methods,
        /// count 0 logs a start message and a positive count logs the number of items.
        /// </summary>
        private void ShowState(string method,int state,int count)
        {
            this.Invoke(new Action(() =>
            {
                ActiveTime = DateTimeOffset.Now;
                if (state == 1 && count == 0) return;
                switch (method)
                {
                    case "State":
                        {
                            if (state == 2)
                            {
                                AddText("数据上传完成,开始数据分析请点击\"下一步\"。");
                                BtnNext.Enabled = true;
                            }
                            else if (state == 3)
                            {
                                AddText("数据下载完成。");
                                step = 0;
                                Step0();
                            }
                        }
                        break;
                    case "UploadConfig":
                        {
                            AddText("上传配置中...");
                        }
                        break;
                    case "UploadAnimals":
                        {
                            if (count == 0)
                            {
                                AddText("上传动物中...");
                            }
                            else
                            {
                                AddText($"上传{count}个动物。");
                            }
                        }
                        break;
                    case "UploadRecords":
                        {
                            if (count == 0)
                            {
                                AddText("上传记录中...");
                            }
                            else
                            {
                                AddText($"上传{count}条记录。");
                            }
                        }
                        break;
                    case "DownloadConfig":
                        {
                            AddText("下载配置中...");
                        }
                        break;
                    case "DownloadAnimals":
                        {
                            if (count == 0)
                            {
                                AddText("下载动物中...");
                            }
                            else
                            {
                                AddText($"下载{count}个动物。");
                            }
                        }
                        break;
                    default:
                        break;
                }
            }));            
        }        
        /// <summary>
        /// Invoke wrapper so AddText can be reached from threads other than the UI thread.
        /// </summary>
        private void AddClickableText(string text)
        {
            this.Invoke(new Action(() =>
            {
                AddText(text);
            }));
        }
        /// <summary>
        /// Adds each IPv4 address of this host as "ip:port" using AppOptions.ApiPort, then tries to
        /// preselect the saved ApiIp. If that leaves no selection and the list is not empty, index
        /// 0 is chosen. Changing the selection fires CmbIp_SelectedIndexChanged, which draws the QR
        /// code as well.
        /// </summary>
        public void GetLocalIPAddress()
        {
            CmbIp.Items.Clear();
            
            var hostName = Dns.GetHostName();
            var hostEntry = Dns.GetHostEntry(hostName);
            foreach (var ip in hostEntry.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    CmbIp.Items.Add($"{ip}:{AppOptions.ApiPort}");
                }
            }
            if (!string.IsNullOrEmpty(AppOptions.ApiIp))
            {
                CmbIp.SelectedItem = $"{AppOptions.ApiIp}:{AppOptions.ApiPort}";
            }
            if (CmbIp.Items.Count > 0 && CmbIp.SelectedIndex < 0)
            {
                CmbIp.SelectedIndex = 0;
                ShowQR(CmbIp.SelectedItem as string);
            }
        }
        /// <summary>
        /// Encodes the text with error-correction level Q at 20 pixels per module. The previous
        /// bitmap is disposed before it is replaced; the new one stays owned by the PictureBox,
        /// which zooms it into its 280x280 area.
        /// </summary>
        public void ShowQR(string text)
        {
            using var qrGenerator = new QRCoder.QRCodeGenerator();
            using var qrCodeData = qrGenerator.CreateQrCode(text, QRCoder.QRCodeGenerator.ECCLevel.Q);
            using var qrCode = new QRCoder.QRCode(qrCodeData);
            var image = qrCode.GetGraphic(20);
            BoxQRCoder.Image?.Dispose();
            BoxQRCoder.Image = image;
        }

        /// <summary>
        /// The guard avoids drawing while the list is empty.
        /// </summary>
        private void CmbIp_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CmbIp.Items.Count > 0)
            {
                ShowQR(CmbIp.SelectedItem as string);
            }
        }

        /// <summary>
        /// Saves only the part before ':' of the selected item so the next load can preselect that
        /// address. Unsubscribing stops HttpService, which is used through static members, from
        /// calling into a closed form. Init(true) then resets the service.
        /// </summary>
        private void FormQRCoder_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(CmbIp.SelectedIndex >= 0)
            {
                AppOptions.ApiIp = (CmbIp.SelectedItem as string).Split(':')[0];
                AppOptions.Save();
            }            
            HttpService.OnState -= ShowState;
            HttpService.OnContent -= ContentDevice;
            HttpService.Init(true);
            TimerContent.Stop();
        }

        private void ViewDevice_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Column index 3 is the "disconnect" button column; the row is removed for any device,
            // but the session is released only when that device holds it. The id is removed from
            // ids so the same device can reconnect and be treated as new.
            if (e.RowIndex >= 0 && ViewDevice.Columns[e.ColumnIndex] is DataGridViewButtonColumn)
            {
                var row = ViewDevice.Rows[e.RowIndex];
                string id = row.Cells[1].Value.ToString();
                if (e.ColumnIndex == 3)
                {
                    ViewDevice.Rows.RemoveAt(e.RowIndex);
                    ids.Remove(id);
                    if (HttpService.AccessId == id)
                    {
                        HttpService.AccessId = null;
                        HttpService.Busy = false;
                        AddText($"{id}断开连接。");
                    }
                }
            }
        }

        private void ListNote_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void ListNote_DrawItem(object sender, DrawItemEventArgs e)
        {

        }

        private void ListNote_MouseDown(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// From step 1 this goes back to the device list and also calls HttpService.Init(false).
        /// From step 2 it re-runs step 1's analysis for the active device, and from step 0 it only
        /// redraws the list.
        /// </summary>
        private void BtnPrevious_Click(object sender, EventArgs e)
        {
            switch (step)
            {
                case 0:
                    step = 0;
                    Step0();
                    break;
                case 1:
                    step = 0;
                    Step0();
                    HttpService.Init(false);
                    break;
                case 2:
                    step = 1;
                    Step1(HttpService.AccessId);
                    break;
            }
        }
        /// <summary>
        /// Next is disabled first so a second click cannot advance twice; each step turns it on
        /// again once its data has loaded.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            BtnNext.Enabled = false;
            switch (step)
            {
                case 0:
                    step = 1;
                    Step1(HttpService.AccessId);
                    break;
                case 1:
                    step = 2;
                    Step2(HttpService.AccessId);
                    break;
                case 2:
                    BtnNext.Enabled = false;
                    BtnPrevious.Enabled = false;
                    PanelDeviceAnimal.Enabled = false;
                    // Step 2 marks the device for syncing and clears Busy so the service will
                    // serve the download; the panel is disabled until a session reaches step 2
                    // again.
                    IxviNo.ViewDevice.UpdateServerSyncId(HttpService.AccessId);
                    HttpService.Busy = false;
                    AddText($"等待PDA下载数据。");
                    step = 0;
                    Step0();
                    break;
            }
        }

        /// <summary>
        /// Needs exactly one selected row whose Tag holds an Animal2 that still reports IsError().
        /// After the repair dialog closes, the full analysis is rebuilt, and this can set step to 1
        /// once the last conflict is fixed.
        /// </summary>
        private void BtnRepair_Click(object sender, EventArgs e)
        {
            if (ViewAnimal.SelectedRows.Count != 1)
            {
                MessageBox.Show("请选择需要修复的动物");
                return;
            }
            var entity = ViewAnimal.SelectedRows[0].Tag as Animal2;
            if (!entity.IsError())
            {
                MessageBox.Show("不需要修复");
                return;
            }
            using (var f = new FormAnimalRepair2(entity))
            {
                f.ShowDialog();
                DoRefreshAnimal(true, HttpService.AccessId);
            }
        }

        /// <summary>
        /// Wraps the active id in an in-memory PDA DeviceEntity for FormAnimal, then reloads the
        /// device-animal list for that id when the dialog closes.
        /// </summary>
        private void BtnBinding_Click(object sender, EventArgs e)
        {
            ViewDevice device = new ViewDevice() { Entity = new DeviceEntity() { DeviceType = "PDA", Id = HttpService.AccessId } };
            using (var f = new FormAnimal(device))
            {
                f.ShowDialog();
                DoRefreshDeviceAnimal(true,device.Entity.Id);
            }
        }

        /// <summary>
        /// After a Yes confirmation, deletes the selected DeviceAnimalEntity by id, reloads the
        /// list for its DeviceId and calls UpdateServerSyncIdAll for that DeviceId. Any exception
        /// in these steps is shown in a message box.
        /// </summary>
        private void BtnRemoveAnimal_Click(object sender, EventArgs e)
        {
            try
            {
                if (ViewDeviceAnimal.SelectedRows.Count != 1)
                {
                    MessageBox.Show("请选择一个动物");
                    return;
                }
                if (MessageBox.Show("是否确认删除", "提示", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;

                ViewDeviceAnimal va = ViewDeviceAnimal.SelectedRows[0].Tag as ViewDeviceAnimal;
                DBService.Delete<DeviceAnimalEntity>(va.Entity.Id);
                DoRefreshDeviceAnimal(true, va.Entity.DeviceId);
                IxviNo.ViewDevice.UpdateServerSyncIdAll(va.Entity.DeviceId);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void TimerContent_Tick(object sender, EventArgs e)
        {
            // TimerContent fires every 1000 ms, and nothing happens while no session is active.
            // The test is strictly greater than 30: if the last ShowState came 31 seconds ago the
            // next tick ends the session, but at exactly 30 seconds it does not.
            if (string.IsNullOrEmpty(HttpService.AccessId)) return;
            // The timer ticks every second; with no activity for more than 30 seconds the session
            // is dropped, its row removed and the service reset so another device can connect. The
            // id is removed from ids, so a later connection from it gets a row again.
            if ((DateTimeOffset.Now - ActiveTime).TotalSeconds > 30)
            {
                AddText($"{HttpService.AccessId}连接超时，已断开。");
                ids.Remove(HttpService.AccessId);
                for (int i = 0; i < ViewDevice.Rows.Count; i++)
                {
                    if (ViewDevice.Rows[i].Cells[1].Value.ToString() == HttpService.AccessId)
                    {
                        ViewDevice.Rows.RemoveAt(i);
                        break;
                    }
                }
                // The row search above compares against AccessId, so AccessId is cleared only
                // after the row is removed and the wizard is reset.
                step = 0;
                Step0();
                HttpService.Init(false);
                HttpService.AccessId = null;
            }
        }
    }
}
