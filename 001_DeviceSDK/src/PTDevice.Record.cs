/*
 * Wraps each record, setting, task, warning-list and mapping-list operation of the device in one
 * command/response exchange. Each method builds a Command with the shared class byte and its own
 * instruction code, and packs its arguments into Params. Multi-byte integers go low byte first,
 * and fixed-width text fields take one byte per character. The command goes out through
 * ExecuteCmd, and a nonzero ErrorCode becomes a DeviceException. Reads then check the reply length
 * where they do and decode Params, and stored records become typed objects through
 * Record.BuildRecord. The only shared state is the static verify code used by the clear commands,
 * which stays in force for every instance until it is replaced.
 */
using System;
using System.Text;
using DeviceSDK;
using DeviceSDK.Miscellaneous;

namespace DeviceSDK
{
    public partial class PTDevice
    {
        /// <summary>
        /// Static, so one value serves every PTDevice in the process. _ClearRecords sends its first
        /// 8 characters, so any replacement needs at least 8 characters or the indexing there
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static string _init_pwd = "INIT_PWD";

        /// <summary>
        /// Write-only: the code can be replaced but not read back through this class. The new value
        /// applies to the next clear on any instance.
        /// </summary>
        public static string InitVerifyCode
        {
            set { _init_pwd = value; }
        }

        /// <summary>
        /// Builds a 12-byte payload. The first 8 bytes are the verify-code characters, each cast to
        /// a byte, so only the low 8 bits of each char survive. The last 4 bytes are the count, low
        /// byte first: iCount = 300 gives 0x2C, 0x01, 0x00, 0x00. A count of 0 is reached only
        /// through ClearAllRecords, since ClearRecords rejects it.
        /// </summary>
        protected void _ClearRecords(int iCount)
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_CLEARRECORD,8+4);
            Response oRsp;

            for( int i = 0; i < 8; i++ )
                oCmd.Params[i] = (byte)_init_pwd[i];

            oCmd.Params[8]  = (byte) iCount;
            oCmd.Params[9]  = (byte)(iCount>>8);
            oCmd.Params[10] = (byte)(iCount>>16);
            oCmd.Params[11] = (byte)(iCount>>24);

            oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }
        /// <summary>
        /// 设备中删除指定数量的缓存数据
        /// </summary>
        /// <param name="iCount">要删除的数量</param>
        /// <remarks>
        /// 调用此方法后,设备会删除缓存中指定数量的记录。
        /// </remarks>
        public void ClearRecords( int iCount )
        {
            // Zero and negatives are refused before any command is sent. A count of 0 is left to
            // ClearAllRecords, which uses it to clear the whole cache.
            if( iCount <= 0 )
            {
                throw new DeviceException(DeviceException.ERRCODE_FUNCTION_PARAM);
            }
            _ClearRecords(iCount);
        }
        /// <summary>
        /// 设备中删除全部的缓存数据
        /// </summary>
        /// <remarks>
        /// 调用此方法后,设备会删除缓存中的所有记录。
        /// </remarks>
        /// <seealso cref="ClearRecords(int)"/>
        public void ClearAllRecords()
        {
            _ClearRecords(0);
        }
        /// <summary>
        /// 获取设备缓存的记录数
        /// </summary>
        /// <returns>缓存的记录数</returns>
        public int GetRecordCount()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_GETRECORDCOUNT,0);
            Response oRsp = ExecuteCmd(oCmd);
            // The length is checked before ErrorCode here, so a short error reply surfaces as a
            // protocol error rather than as the device's own code.
            if( oRsp.ParamsLen < 4 )
            {
                throw new DeviceException(DeviceException.ERRCODE_PROTOCOL_RSP);
            }

            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }

            // BitConverter reads the 4 bytes in host order, which is low byte first on
            // little-endian machines.
            return BitConverter.ToInt32(oRsp.Params,0);
        }
        /// <summary>
        /// 获取指定的记录
        /// </summary>
        /// <param name="nIndex">记录位置</param>
        /// <returns>指定的记录</returns>
        /// <remarks> 
        /// 记录指定的记录为缓存记录中从后至前的的第几个。
        /// 所以获取第0个记录为获O取最新的记录，如此类推。
        /// 所有的旧记录在读取后都会自动从缓存中删除。
        /// </remarks>
        public Record GetRecord( int nIndex )
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_GETRECORD,4);
            // The index goes out as 4 bytes, low byte first: index 1 is sent as 01 00 00 00.
            oCmd.Params[0] = (byte)nIndex;
            oCmd.Params[1] = (byte)(nIndex>>8);
            oCmd.Params[2] = (byte)(nIndex>>16);
            oCmd.Params[3] = (byte)(nIndex>>24);

            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }

            // BuildRecord picks the Record subclass from the type byte at offset 4 of the reply,
            // and the record keeps its own copy of the bytes.
            return Record.BuildRecord(oRsp.Params);
        }
        /// <summary>
        /// 获取设备自动关机的延迟时间
        /// </summary>
        /// <returns>自动关机延迟时间。单位:分钟。</returns>.
        public byte GetShutDelay()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_GETSHUTDELAY,0);
            Response oRsp= ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }

            if( oRsp.ParamsLen < 1 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }

            // Only the first reply byte is used; a reply with no parameters is rejected above.
            return oRsp.Params[0];
        }
        /// <summary>
        /// 设置设备自动关机的延迟时间
        /// </summary>
        /// <param name="nMinute">自动关机延迟时间。单位:分钟。</param>
        /// <remarks>
        /// <para>设备上电时,会根据此处设置的延迟时间进行关机操作。</para>
        /// <para>如果这个值设置为零,则设备不会自动关机。</para>
        /// </remarks>
        public void SetShutDelay( byte nMinute )
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_SETSHUTDELAY,1);
            // One byte, so the delay ranges from 0 to 255 minutes.
            oCmd.Params[0] = nMinute;
            Response oRsp= ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }
        /// <summary>
        /// 获取设备动作提示模式
        /// </summary>
        /// <returns>
        /// 0: 关闭声音提示<br />
        /// 1: 播放声音提示
        /// </returns>
        public byte GetBeepMode()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_GETBEEPMODE,0);

            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }

            if( oRsp.ParamsLen < 1 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }

            return oRsp.Params[0];
        }
        /// <summary>
        /// The mode byte is sent unchecked, and the device's ErrorCode decides whether it is
        /// accepted. GetBeepMode lists 0 and 1 as the known modes.
        /// </summary>
        public void SetBeepMode( byte nMode )
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_SETBEEPMODE,1);
            oCmd.Params[0] = nMode;

            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }

        /// <summary>
        /// 获取扫码器工作模式
        /// </summary>
        /// <returns>
        /// 扫码器工作模式
        /// 0: 识读模式<br />
        /// 1: 配对模式(发射ID64)<br />
        /// 2: 配对模式(发射FDXM)<br />
        /// 3: 配对模式(发射BARCODE)
        /// </returns>
        public byte GetScanMode()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_GETSCANMODE,0);

            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            if( oRsp.ParamsLen < 1 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            return oRsp.Params[0];
        }
        /// <summary>
        /// No range check is made here; the value goes out as is, and only a nonzero ErrorCode
        /// reports a rejection.
        /// </summary>
        public void SetScanMode( byte nMode )
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_SETSCANMODE,1);
            oCmd.Params[0] = nMode;
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }

        /// <summary>
        /// 获取设备任务模式
        /// </summary>
        /// <returns>
        /// 任务模式<br />
        /// 0: Standard 任务模式<br />
        /// 1: Advanced 任务模式
        /// </returns>
        /// <seealso cref="SetTaskMode(byte)"/>
        public byte GetTaskMode()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_GETTASKMODE,0);
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            if( oRsp.ParamsLen < 1 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            return oRsp.Params[0];
        }
        /// <summary>
        /// 设置设备任务模式
        /// </summary>
        /// <param name="nMode">任务模式</param>
        /// <seealso cref="GetTaskMode"/>
        public void SetTaskMode( byte nMode )
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_SETTASKMODE,1);
            oCmd.Params[0] = nMode;
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }

        /// <summary>
        /// 获取设备当前的任务Id
        /// </summary>
        /// <returns>任务Id</returns>
        /// <seealso cref="SetTaskId"/>
        public string GetTaskId()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_GETTASKID,0);
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }

            // The ID is read as one byte per character until a zero byte or the end of the reply.
            // Bytes above 0x7F therefore become the chars U+0080 to U+00FF.
            StringBuilder oTaskId = new StringBuilder();
            for( int i = 0; i < oRsp.ParamsLen; i++ )
            {
                if( oRsp.Params[i]==0 )
                    break;

                oTaskId.Append((char)oRsp.Params[i]);
            }

            return oTaskId.ToString();
        }
        /// <summary>
        /// 设置设备的任务Id
        /// </summary>
        /// <param name="taskId">任务Id</param>
        /// <seealso cref="GetTaskId"/>
        public void SetTaskId(string taskId)
        {
            int nLen;
            // The payload is always 16 bytes. A null ID sends no characters, and a longer ID is
            // cut to its first 16.
            Command oCmd = new Command(CLA_PTDEVICE,INS_SELECTTASK,16);

            if(taskId == null)
            {
                nLen = 0;
            }
            else
            {
                if( taskId.Length > 16 )
                {
                    nLen = 16;
                }
                else
                {
                    nLen = taskId.Length;
                }
            }

            for( int i = 0; i < nLen; i++ )
            {
                // Only the low 8 bits of each char are kept, so characters beyond U+00FF do not
                // survive a round trip through GetTaskId.
                oCmd.Params[i] = (byte) taskId[i];
            }
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }
        /// <summary>
        /// 获取设备支持的任务个数
        /// </summary>
        /// <returns>支持的任务个数</returns>
        public int GetTaskCount()
        {
            Command oCmd = new Command(CLA_PTDEVICE, INS_GETTASKCNT, 0);
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            if( oRsp.ParamsLen < 4 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            // Assembled low byte first: bytes 05 01 00 00 give 5 + 1*256 = 261.
            int nCount = oRsp.Params[0]
                        +oRsp.Params[1]*256
                        +oRsp.Params[2]*256*256
                        +oRsp.Params[3]*256*256*256;
            return nCount;
        }
        /// <summary>
        /// 获取Advance任务模式中列表中第index的任务信息
        /// </summary>
        /// <param name="index">任务序号</param>
        /// <param name="taskId">任务Id</param>
        /// <param name="repeatMode">重复方式</param>
        /// <param name="taskName">任务名</param>
        /// <remarks>
        /// <para>在Advance任务模式中，可以定义多个任务，Id必须各不相同。</para>
        /// <para>调用函数<see cref="GetTaskCount"/>可以获得列表中任务的数量。</para>
        /// </remarks>
        public void GetTask(int index, out string taskId,out byte repeatMode,out string taskName)
        {
            Command oCmd = new Command(CLA_PTDEVICE, INS_GETTASKINFO, 4);
            // The index is packed low byte first, as in GetRecord.
            oCmd.Params[0] = (byte)index;
            oCmd.Params[1] = (byte)(index>>8);
            oCmd.Params[2] = (byte)(index>>16);
            oCmd.Params[3] = (byte)(index>>24);
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            if( oRsp.ParamsLen < 32 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }

            // The reply is laid out as follows. Bytes 0-15 hold the ID, one byte per character,
            // zero-terminated if shorter. Byte 16 is the repeat mode, and byte 17 is not read.
            // From byte 18 comes the name, up to 15 two-byte characters, low byte first.
            StringBuilder oTaskId = new StringBuilder();
            for( int i = 0; i < 16; i++ )
            {
                if( oRsp.Params[i]==0 )
                    break;
                oTaskId.Append((char)oRsp.Params[i]);
            }
            taskId = oTaskId.ToString();
            repeatMode = oRsp.Params[16];
            StringBuilder oTaskName = new StringBuilder();
            for( int i = 0; i < 15; i++ )
            {
                // Each name character joins two bytes, low byte first: 0x2D then 0x4E give U+4E2D.
                // A zero pair ends the name early.
                char chTemp = (char)(oRsp.Params[18+i*2]+oRsp.Params[19+i*2]*256);
                if( chTemp == 0 )
                    break;
                oTaskName.Append(chTemp);
            }
            taskName = oTaskName.ToString();
        }

        /// <summary>
        /// 获取设备击键结束符的相关信息
        /// </summary>
        /// <param name="suffix">击键结束符</param>
        /// <returns>
        /// <para> 返回设备是否允许击键。</para>
        /// <para> 如果设备允许击键,参数<paramref name="suffix"/>用来返回设备击键的结束符。</para>
        /// </returns>
        /// <seealso cref="EnableKB(char)"/>
        public bool GetKBSuffix(out char suffix)
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_GETKBSUFFIX,0);
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            if( oRsp.ParamsLen < 2 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            // suffix is filled from byte 1 whether or not byte 0 reports keys enabled; only byte 0
            // decides the return value.
            suffix = (char)oRsp.Params[1];

            if(oRsp.Params[0]==0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 设置设备允许击键,并设置击键的结束符
        /// </summary>
        /// <param name="suffix">击键的结束符</param>
        /// <seealso cref="DisableKB"/>
        /// <seealso cref="DeviceSDK.Miscellaneous.PublicKey.AsciiKey"/>
        public void EnableKB(char suffix)
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_SETKBSUFFIX,2);
            // Byte 0 is the enable flag (1) and byte 1 the terminator; the char is cut to its low
            // 8 bits.
            oCmd.Params[0] = 0x01;
            oCmd.Params[1] = (byte) suffix;
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }
        /// <summary>
        /// 设置设备禁止击键。
        /// </summary>
        /// <seealso cref="EnableKB(Char)"/>
        public void DisableKB()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_SETKBSUFFIX,2);
            // Disabling sends the same instruction as EnableKB with the flag and terminator both
            // zero.
            oCmd.Params[0] = 0x00;
            oCmd.Params[1] = 0x00;
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }

        /// <summary>
        /// 启动设备的阅读任务
        /// </summary>
        /// <remarks>
        /// 此方法可以让设备从通信模式转为"Monitor模式",在此模式下设备会过滤掉其它所有协议数据包,仅发送七字母模式数据。
        /// 采用此方法后,如果要重新与设备通信,必须重启设备,使其恢复通信模式。
        /// </remarks>
        public void StartTasks()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_STARTTASKS,0);
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }

        /// <summary>
        /// 使用此方法在设备中添加相应的任务
        /// </summary>
        /// <param name="taskId">阅读模块id</param>
        /// <param name="repeatMode">重复方式</param>
        /// <param name="taskName">任务名称</param>
        /// <returns>返回添加后的任务数量</returns>
        public int AddTask(string taskId,byte repeatMode,string taskName)
        {
            // Builds a 48-byte payload in the layout GetTask reads. The ID fills bytes 0-15, the
            // repeat mode goes at 16 and a zero at 17. Up to 15 name characters follow, two bytes
            // each, low byte first. taskId and taskName must not be null, since their Length is
            // read directly.
            Command oCmd = new Command(CLA_PTDEVICE,INS_ADDTASK,48);
            int nLen;
            if(taskId.Length>16)
                nLen = 16;
            else
                nLen = taskId.Length;
            for( int i = 0; i < nLen; i++ )
            {
                oCmd.Params[i]=(byte)taskId[i];
            }
            oCmd.Params[16] = repeatMode;
            oCmd.Params[17] = 0x00;
            // The loop stops at the end of the name or after 15 characters, whichever comes first.
            // For example, "AB" fills bytes 18-21 with 0x41, 0x00, 0x42, 0x00.
            for(int i=18,j=0;j<taskName.Length&&j<15; j++,i+=2)
            {
                oCmd.Params[i]   = (byte)taskName[j];
                oCmd.Params[i+1] = (byte)(taskName[j]>>8);
            }

            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            if( oRsp.ParamsLen < 4 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            // The first four reply bytes give the resulting task count, low byte first.
            return oRsp.Params[0]+oRsp.Params[1]*256
             +oRsp.Params[2]*256*256
             +oRsp.Params[3]*256*256*256;
        }
        /// <summary>
        /// Sends the end instruction and needs a reply of at least 4 bytes. Those bytes are
        /// returned as an integer, low byte first, as in AddTask.
        /// </summary>
        public int EndTasks()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_ENDTASKS,0);
            Response oRsp = ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }

            if( oRsp.ParamsLen < 4 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            return oRsp.Params[0]+oRsp.Params[1]*256
             +oRsp.Params[2]*256*256
             +oRsp.Params[3]*256*256*256;
        }

        public int GetWarningCount()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_WARNING_COUNT,0);

            Response oRsp = ExecuteCmd(oCmd);
            if(oRsp.ErrorCode != 0)
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            // The count is read with BitConverter from the first 4 bytes of Params, in host order.
            return BitConverter.ToInt32(oRsp.Params,0);
        }

        public string[] GetWarningTag(int index)
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_WARNING_TAG,4);
            // This index is packed with BitConverter in host order, which matches the manual
            // low-byte-first packing elsewhere on little-endian machines.
            Array.Copy(BitConverter.GetBytes(index),oCmd.Params,4);

            Response oRsp =  ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            // The reply holds the tag type in byte 0, the data length in byte 1 and the data from
            // byte 2. Types 1 and 2 ignore byte 1 and use fixed widths: 8 bytes read as an ISO
            // 11784 code, or 5 bytes shown as hex. Types 3 and 4 take their length from byte 1.
            // Any other type returns null rather than throwing.
            byte btType = oRsp.Params[0];
            if( btType == 1 )
            {
                ISO11784 oId = new ISO11784( BitConverter.ToUInt64(oRsp.Params,2));
                return new string[]{"ISO11784",oId.Id};
            }

            if( btType == 2 )
            {
                return new string[]{"ID64",Assistant.ToHexString(oRsp.Params,2,5)};
            }
            if( btType == 3 )
            {
                return new string[]{"UHF",Assistant.ToHexString(oRsp.Params,2,oRsp.Params[1])};
            }
            if( btType == 4 )
            {
                return new string[]{"BARCODE",Assistant.ToHexString(oRsp.Params,2,oRsp.Params[1])};
            }
            return null;
        }
        /// <summary>
        /// type selects the encoding and is expected to be 1 to 4. Type 1 wants decimal digits: the
        /// first three are the country and the rest the national number. For example,
        /// "156000012345678" gives country 156 and national 12345678. Its 8-byte AID goes into an
        /// 11-byte buffer whose last 3 bytes stay zero. Type 2 always declares 5 bytes, whatever
        /// the hex text length. Types 3 and 4 send id.Length/2 bytes, so "E2003412" sends 4.
        /// </summary>
        public int AddWarningTag( string id,int type )
        {
            int nLen = 0;
            byte[] btId = null;
            if(type == 1)
            {
                nLen = 11;
                ISO11784 oCode = new ISO11784();
                oCode.Country  = short.Parse(id.Substring(0,3));
                oCode.National = long.Parse(id.Substring(3));
                
                btId = new byte[11];
                Array.Copy(BitConverter.GetBytes(oCode.AID),btId,8);
            }
            else if(type == 2)
            {
                nLen = 5;
                btId = Assistant.HexToBytes(id);
            }
            else if(type == 3)
            {
                nLen = id.Length/2;
                btId = Assistant.HexToBytes(id);
            }
            else if(type == 4)
            {
                nLen = id.Length/2;
                btId = Assistant.HexToBytes(id);
            }
            // The payload is the type, the length, then the ID bytes. nLen also sets the declared
            // command size, cast to short.
            Command oCmd = new Command(CLA_PTDEVICE,INS_WARNING_ADD,(short)(2+nLen));
            oCmd.Params[0] = (byte)type;
            oCmd.Params[1] = (byte)nLen;
            Array.Copy(btId,0,oCmd.Params,2,btId.Length);

            Response oRsp = ExecuteCmd(oCmd);
            if(oRsp.ErrorCode!=0)
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            // The first four reply bytes are returned, read in host order.
            return BitConverter.ToInt32(oRsp.Params,0);
        }

        public void ClearWarningTag()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_WARNING_CLEAR,0);
            Response oRsp = ExecuteCmd(oCmd);
            if(oRsp.ErrorCode!=0)
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }

        public void ClearMappingTag()
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_MAPPING_CLEAR,0);
            Response oRsp = ExecuteCmd(oCmd);
            if(oRsp.ErrorCode!=0)
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }

        /// <summary>
        /// Both strings are encoded as ASCII, where .NET turns any non-ASCII character into '?',
        /// and a null string throws ArgumentNullException. The payload is the UHF-ASCII type byte,
        /// then the mapping ID length and bytes, then the tag ID length and bytes. For example, id
        /// "AB" with mapping "XYZ" gives 0x12, 3, 'X', 'Y', 'Z', 2, 'A', 'B' (8 bytes). Each length
        /// is cast to a byte, so it is exact only up to 255.
        /// </summary>
        public void AddMappingTag(string id,string mappingId)
        {
            byte[] btId = null;
            byte[] btMappingId = null;
            
            btId = Encoding.ASCII.GetBytes(id);
            btMappingId = Encoding.ASCII.GetBytes(mappingId);

            Command oCmd = new Command(CLA_PTDEVICE,INS_MAPPING_ADD,(short)(3+btId.Length+btMappingId.Length));
            oCmd.Params[0] = (byte)RecordType.RT_UHF_ASCII;
            oCmd.Params[1] = (byte)btMappingId.Length;
            Array.Copy(btMappingId,0,oCmd.Params,2,btMappingId.Length);
            oCmd.Params[2+btMappingId.Length] = (byte)btId.Length;
            Array.Copy(btId,0,oCmd.Params,3+btMappingId.Length,btId.Length);

            Response oRsp = ExecuteCmd(oCmd);
            if(oRsp.ErrorCode!=0)
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
        }

        public string[] GetMappingTag(int index)
        {
            Command oCmd = new Command(CLA_PTDEVICE,INS_MAPPING_TAG,4);
            Array.Copy(BitConverter.GetBytes(index),oCmd.Params,4);

            Response oRsp =  ExecuteCmd(oCmd);
            if( oRsp.ErrorCode != 0 )
            {
                throw new DeviceException(oRsp.ErrorCode);
            }
            // Same layout as AddMappingTag: record type, mapping-ID length, mapping ID, tag-ID
            // length, tag ID. The result is the tag ID then the mapping ID.
            int nMappingLen = oRsp.Params[1];
            string strMappingId = Encoding.ASCII.GetString(oRsp.Params,2,nMappingLen);
            // Both strings are cut with the lengths the reply declares, and ASCII decoding turns
            // bytes above 0x7F into '?'.
            string strId = Encoding.ASCII.GetString(oRsp.Params,3+nMappingLen,oRsp.Params[2+nMappingLen]);
            return new string[]{strId,strMappingId};
        }

    }
}
