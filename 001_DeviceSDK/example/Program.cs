using System;
using DeviceSDK;
using DeviceSDK.StandIn;

namespace DeviceSDK.Example
{
    /// <summary>
    /// Opens a PTDevice on the stand-in reader, reads its attributes, its record count and the
    /// newest record (an FDX-B temperature tag), and prints what the library decoded.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            var port = new StandInReader();
            using (var device = new PTDevice(port))
            {
                device.Open();

                port.Reply(0, 0x12, 0x34, 0x56, 0x78);
                Console.WriteLine("Address:  " + device.GetDeviceAddr());
                port.Reply(0, 0x78, 0x56, 0x34, 0x12);
                Console.WriteLine("Number:   " + device.GetDeviceNo());
                port.Reply(0, 0x50, 0x54);
                Console.WriteLine("Type:     " + device.GetDeviceType());
                port.Reply(0, 0x02, 0x10);
                Console.WriteLine("Version:  " + device.GetDeviceVersion());

                port.Reply(0, 3, 0, 0, 0);
                Console.WriteLine("Records:  " + device.GetRecordCount());

                // Seconds since 2000-01-01, type FDX-B, 11 tag bytes: the AID, then trailer 0x80
                // (temperature tag) and 30105 hundredths of a kelvin, big-endian.
                var aid = new ISO11784(156, 123456789012);
                uint seconds = (uint)(new DateTime(2026, 12, 14, 8, 30, 0) - new DateTime(2000, 1, 1)).TotalSeconds;
                byte[] record = new byte[6 + 11];
                BitConverter.GetBytes(seconds).CopyTo(record, 0);
                record[4] = 0x40;
                record[5] = 11;
                BitConverter.GetBytes(aid.AID).CopyTo(record, 6);
                record[14] = 0x80;
                record[15] = 0x75;
                record[16] = 0x99;
                port.Reply(0, record);
                var newest = device.GetRecord(0);
                Console.WriteLine("Record 0: {0} {1} at {2:yyyy-MM-dd HH:mm:ss}, {3:0.00} °C", newest.RecordType, newest.GetId(), newest.RecordTime,
                    newest.IsTemperatureTag ? newest.Temperature : double.NaN);
            }
        }
    }
}
