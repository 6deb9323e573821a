// Stand-in for the vendor's ReaderA library and the ISO/IEC 15693 HF reader it drives on a
// serial port. Neither can be had here, so this simulates, in memory, one reader on each of
// COM1 to COM9 and the tags in their field, listed in tags.txt beside this assembly. Every
// answer is computed from the calls and that state, which lasts as long as the process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ReaderA
{
    public static class StaticClassReaderA
    {
        private class Tag
        {
            public byte[] Uid;
            public int BlockSize;
            public byte[] Memory;
            public bool[] Locked;
            public byte DSFID, AFI;
            public bool DSFIDLocked, AFILocked;
            public int State; // 0 ready, 1 selected, 2 quiet
        }

        private class Reader
        {
            public bool Open, Rf = true, Syncing;
            public byte PortBaud, Baud = 3, Addr, InventoryScanTime = 10, ParseMode, Relay, Output;
            public byte ANT = 0x01, AccessTime, ReceiveChannel = 3, PwrLevel = 39, PwrValue = 99, UserBlockLength = 4;
            public byte[] ScanMode = new byte[11];
            public HashSet<Tag> Handed = new HashSet<Tag>(), Reported = new HashSet<Tag>();
            public int InventoryTime;
        }

        private static readonly byte[] Marks = { 0x2C, 0x20, 0x3B, 0x09, 0x0D, 0x0A, 0x7C };
        private static readonly Reader[] Readers = new Reader[10];
        private static readonly List<Tag> Field = new List<Tag>();

        static StaticClassReaderA()
        {
            for (int i = 1; i < Readers.Length; i++)
                Readers[i] = new Reader();
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tags.txt")))
            {
                string[] f = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 3)
                    continue;
                Tag t = new Tag { Uid = new byte[8], BlockSize = int.Parse(f[2]) };
                for (int i = 0; i < 8; i++)
                    t.Uid[i] = Convert.ToByte(f[0].Substring(i * 2, 2), 16);
                t.Memory = new byte[int.Parse(f[1]) * t.BlockSize];
                t.Locked = new bool[int.Parse(f[1])];
                Field.Add(t);
            }
        }

        // The reader on an open port that answers this address, or the return code why none does.
        private static int Answer(ref byte ComAdr, int PortIndex, out Reader r)
        {
            r = null;
            if (PortIndex < 1 || PortIndex >= Readers.Length || !Readers[PortIndex].Open)
                return 0x36;
            if (Readers[PortIndex].PortBaud != Readers[PortIndex].Baud
                || (ComAdr != Readers[PortIndex].Addr && ComAdr != 0xFF))
                return 0x30;
            r = Readers[PortIndex];
            ComAdr = r.Addr;
            return 0x00;
        }

        // The tag a command reaches: the selected one, or the one whose UID is given.
        private static int TagFor(ref byte ComAdr, int PortIndex, bool selected, byte[] UID, bool quietAnswers, out Tag t)
        {
            Reader r;
            t = null;
            int ret = Answer(ref ComAdr, PortIndex, out r);
            if (ret != 0x00)
                return ret;
            if (!r.Rf)
                return 0x05;
            t = Field.FirstOrDefault(x => selected ? x.State == 1 : UID != null && x.Uid.SequenceEqual(UID));
            // Under ISO 15693 a quiet tag still answers requests addressed by its UID; in this
            // stub a quiet tag is reached only through Select and Reset to ready, which pass
            // quietAnswers true, and any other command on it gets 0x0E.
            if (t == null || (t.State == 2 && !quietAnswers))
            {
                t = null;
                return 0x0E;
            }
            return 0x00;
        }

        private static int TagError(ref byte errorCode, byte code)
        {
            errorCode = code;
            return 0x0F;
        }

        private static int Open(int port, ref byte ComAdr, byte Baud, ref int PortIndex)
        {
            if (port < 1 || port >= Readers.Length)
                return 0x38;
            Reader r = Readers[port];
            if (r.Open)
                return 0x35;
            if (Baud != r.Baud || (ComAdr != r.Addr && ComAdr != 0xFF))
                return 0x30;
            r.Open = true;
            r.PortBaud = Baud;
            ComAdr = r.Addr;
            PortIndex = port;
            return 0x00;
        }

        public static int OpenComPort(int Port, ref byte ComAdr, byte Baud, ref int PortIndex)
        {
            return Open(Port, ref ComAdr, Baud, ref PortIndex);
        }

        public static int AutoOpenComPort(ref int Port, ref byte ComAdr, byte Baud, ref int PortIndex)
        {
            int port = 1;
            while (port < Readers.Length && Readers[port].Open)
                port++;
            int ret = Open(port, ref ComAdr, Baud, ref PortIndex);
            if (ret == 0x00)
                Port = port;
            return ret;
        }

        public static int CloseSpecComPort(int PortIndex)
        {
            if (PortIndex < 1 || PortIndex >= Readers.Length || !Readers[PortIndex].Open)
                return 0x36;
            Readers[PortIndex].Open = false;
            return 0x00;
        }

        public static int GetReaderInformation(ref byte ComAdr, byte[] VersionInfo, ref byte ReaderType, byte[] TrType, ref byte InventoryScanTime, int PortIndex)
        {
            Reader r;
            int ret = Answer(ref ComAdr, PortIndex, out r);
            if (ret == 0x00)
            {
                // In this stub every port reports these same fixed version, type and TrType bytes;
                // the real library reads them from whichever reader answers.
                VersionInfo[0] = 6;
                VersionInfo[1] = 10;
                ReaderType = 0x3B;
                TrType[0] = 0x00;
                TrType[1] = 0x08;
                InventoryScanTime = r.InventoryScanTime;
            }
            return ret;
        }

        // The settings each stored by a setter and handed back by its getter.
        private delegate void Setting(Reader r, ref byte value);

        private static int Use(ref byte ComAdr, int PortIndex, ref byte value, Setting setting)
        {
            Reader r;
            int ret = Answer(ref ComAdr, PortIndex, out r);
            if (ret == 0x00)
                setting(r, ref value);
            return ret;
        }

        public static int WriteComAdr(ref byte ComAdr, ref byte ComAdrData, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref ComAdrData, (Reader r, ref byte v) => r.Addr = v);
        }

        public static int WriteInventoryScanTime(ref byte ComAdr, ref byte InventoryScanTime, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref InventoryScanTime, (Reader r, ref byte v) => r.InventoryScanTime = v);
        }

        public static int SetRelay(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => r.Relay = v);
        }

        public static int SetGeneralOutput(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => r.Output = v);
        }

        // Input 1 is wired to output 1.
        public static int GetGeneralInput(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => v = (byte)(r.Output & 0x01));
        }

        public static int SetActiveANT(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => r.ANT = v);
        }

        public static int GetANTStatus(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => v = r.ANT);
        }

        public static int SetAccessTime(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => r.AccessTime = v);
        }

        public static int GetAccessTime(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => v = r.AccessTime);
        }

        public static int SetReceiveChannel(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => r.ReceiveChannel = v);
        }

        public static int GetReceiveChannelStatus(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => v = r.ReceiveChannel);
        }

        public static int OpenRf(ref byte ComAdr, int PortIndex)
        {
            byte unused = 0;
            return Use(ref ComAdr, PortIndex, ref unused, (Reader r, ref byte v) => r.Rf = true);
        }

        public static int CloseRf(ref byte ComAdr, int PortIndex)
        {
            byte unused = 0;
            return Use(ref ComAdr, PortIndex, ref unused, (Reader r, ref byte v) => r.Rf = false);
        }

        public static int SetPwr(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            // This stub only stores the power, and neither power setting changes which tags
            // answer; on a real reader the power sets how far the field reaches.
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => r.PwrLevel = v);
        }

        public static int SetPwrByValue(ref byte ComAdr, ref byte Value, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref Value, (Reader r, ref byte v) => r.PwrValue = v);
        }

        // The low 7 bits of the baud byte are the baud code; bit 7, the alarm, stays clear.
        public static int GetPwr(ref byte ComAdr, ref byte Baud, ref byte Pwr, int PortIndex)
        {
            Reader r;
            int ret = Answer(ref ComAdr, PortIndex, out r);
            if (ret == 0x00)
            {
                Baud = (byte)(r.Baud & 0x7F);
                Pwr = r.PwrLevel;
            }
            return ret;
        }

        // Calibrated and normal.
        public static int CheckAntenna(ref byte ComAdr, ref byte State, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref State, (Reader r, ref byte v) => v = 0x00);
        }

        public static int GetParseMode(ref byte ComAdr, ref byte ParseMode, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref ParseMode, (Reader r, ref byte v) => v = r.ParseMode);
        }

        // With bit 3 set, bits 1 and 2 become the reader's baud code: the port opened at the old
        // code gets no answer until it is opened again at the new one.
        public static int SetParseMode(ref byte ComAdr, ref byte ParseMode, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref ParseMode, (Reader r, ref byte v) =>
            {
                r.ParseMode = v;
                if ((v & 0x08) == 0x08)
                    r.Baud = (byte)((v >> 1) & 0x03);
            });
        }

        public static int SetUserDefinedBlockLength(ref byte ComAdr, ref byte BlockLength, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref BlockLength, (Reader r, ref byte v) => r.UserBlockLength = v);
        }

        public static int GetUserDefinedBlocklength(ref byte ComAdr, ref byte BlockLength, int PortIndex)
        {
            return Use(ref ComAdr, PortIndex, ref BlockLength, (Reader r, ref byte v) => v = r.UserBlockLength);
        }

        // Bit 1 clear: the first tag not quiet. Bit 1 set: a scan, started over with bit 2, that
        // hands back at most InventoryScanTime tags a call. Bit 0 keeps only the tags of this AFI.
        public static int Inventory(ref byte ComAdr, ref byte State, ref byte AFI, byte[] DSFIDAndUID, ref byte CardNum, int PortIndex)
        {
            Reader r;
            Stopwatch watch = Stopwatch.StartNew();
            int ret = Answer(ref ComAdr, PortIndex, out r);
            if (ret != 0x00)
                return ret;
            if (!r.Rf)
                return 0x05;
            byte afi = AFI, flags = State;
            List<Tag> found = Field.Where(t => t.State != 2 && ((flags & 0x01) == 0 || t.AFI == afi)).ToList();
            if ((flags & 0x04) == 0x04)
                r.Handed.Clear();
            if ((flags & 0x02) == 0x02)
                found.RemoveAll(t => r.Handed.Contains(t));
            int count = Math.Min(found.Count, (flags & 0x02) == 0x02 ? Math.Min(r.InventoryScanTime, DSFIDAndUID.Length / 9) : 1);
            for (int i = 0; i < count; i++)
            {
                DSFIDAndUID[i * 9] = found[i].DSFID;
                Array.Copy(found[i].Uid, 0, DSFIDAndUID, i * 9 + 1, 8);
                r.Handed.Add(found[i]);
            }
            CardNum = (byte)count;
            r.InventoryTime = (int)watch.ElapsedMilliseconds;
            if ((flags & 0x02) == 0)
                return count == 0 ? 0x0E : 0x00;
            return found.Count > count ? 0x0B : 0x0E;
        }

        public static int GetInventoryTime(ref int InventoryTime, int PortIndex)
        {
            if (PortIndex < 1 || PortIndex >= Readers.Length || !Readers[PortIndex].Open)
                return 0x36;
            InventoryTime = Readers[PortIndex].InventoryTime;
            return 0x00;
        }

        private static int SetTagState(ref byte ComAdr, int PortIndex, bool selected, byte[] UID, int state)
        {
            Tag t;
            int ret = TagFor(ref ComAdr, PortIndex, selected, UID, state != 2, out t);
            if (ret == 0x00)
            {
                if (state == 1)
                    Field.ForEach(x => x.State = x.State == 1 ? 0 : x.State);
                t.State = state;
            }
            return ret;
        }

        public static int StayQuiet(ref byte ComAdr, byte[] UID, ref byte ErrorCode, int PortIndex)
        {
            return SetTagState(ref ComAdr, PortIndex, false, UID, 2);
        }

        public static int Select(ref byte ComAdr, byte[] UID, ref byte ErrorCode, int PortIndex)
        {
            return SetTagState(ref ComAdr, PortIndex, false, UID, 1);
        }

        public static int ResetToReady(ref byte ComAdr, ref byte State, byte[] UID, ref byte ErrorCode, int PortIndex)
        {
            return SetTagState(ref ComAdr, PortIndex, (State & 0x01) == 0x01, UID, 0);
        }

        public static int GetSystemInformation(ref byte ComAdr, ref byte State, byte[] UIDI, ref byte InformationFlag, byte[] UIDO, ref byte DSFID, ref byte AFI, byte[] MemorySize, ref byte ICReference, ref byte ErrorCode, int PortIndex)
        {
            Tag t;
            int ret = TagFor(ref ComAdr, PortIndex, (State & 0x01) == 0x01, UIDI, false, out t);
            if (ret == 0x00)
            {
                // This stub gives the same fixed information flag and IC reference for every tag;
                // a real tag reports its own.
                InformationFlag = 0x0F;
                Array.Copy(t.Uid, UIDO, 8);
                DSFID = t.DSFID;
                AFI = t.AFI;
                MemorySize[0] = (byte)(t.Locked.Length - 1);
                MemorySize[1] = (byte)(t.BlockSize - 1);
                ICReference = 0x00;
            }
            return ret;
        }

        // Copies block b of the tag into data at offset, as far as data reaches.
        private static void CopyBlock(Tag t, int b, byte[] data, int offset)
        {
            Array.Copy(t.Memory, b * t.BlockSize, data, offset, Math.Max(0, Math.Min(t.BlockSize, data.Length - offset)));
        }

        // An ISO 15693 block command on the tag, 0x20 read, 0x21 write or 0x22 lock, with the
        // block's bytes at offset in data: 0x00, or the tag's error code.
        private static byte BlockCommand(Tag t, byte command, int block, byte[] data, int offset)
        {
            if (block < 0 || block >= t.Locked.Length)
                return 0x10;
            if (command == 0x20)
                CopyBlock(t, block, data, offset);
            else if (t.Locked[block])
                return (byte)(command == 0x21 ? 0x12 : 0x11);
            else if (command == 0x22)
                t.Locked[block] = true;
            else
                Array.Copy(data, offset, t.Memory, block * t.BlockSize, Math.Min(t.BlockSize, data.Length - offset));
            return 0x00;
        }

        // The tag the flags reach runs the block command: 0x00, or 0x0F with the tag's error code.
        private static int Block(ref byte ComAdr, int PortIndex, byte State, byte[] UID, byte command, int BlockNum, byte[] Data, ref byte ErrorCode, out Tag t)
        {
            int ret = TagFor(ref ComAdr, PortIndex, (State & 0x01) == 0x01, UID, false, out t);
            if (ret != 0x00)
                return ret;
            byte code = BlockCommand(t, command, BlockNum, Data, 0);
            return code == 0x00 ? 0x00 : TagError(ref ErrorCode, code);
        }

        public static int ReadSingleBlock(ref byte ComAdr, ref byte State, byte[] UID, byte BlockNum, ref byte BlockSecStatus, byte[] Data, ref byte ErrorCode, int PortIndex)
        {
            Tag t;
            int ret = Block(ref ComAdr, PortIndex, State, UID, 0x20, BlockNum, Data, ref ErrorCode, out t);
            if (ret == 0x00)
                BlockSecStatus = (byte)(t.Locked[BlockNum] ? 1 : 0);
            return ret;
        }

        public static int ReadMultipleBlock(ref byte ComAdr, ref byte State, byte[] UID, byte BlockNum, byte BlockCount, byte[] BlockSecStatus, byte[] Data, ref byte ErrorCode, int PortIndex)
        {
            Tag t;
            int ret = TagFor(ref ComAdr, PortIndex, (State & 0x01) == 0x01, UID, false, out t);
            if (ret != 0x00)
                return ret;
            if (BlockNum + BlockCount > t.Locked.Length)
                return TagError(ref ErrorCode, 0x10);
            for (int i = 0; i < BlockCount && i < BlockSecStatus.Length; i++)
            {
                BlockSecStatus[i] = (byte)(t.Locked[BlockNum + i] ? 1 : 0);
                CopyBlock(t, BlockNum + i, Data, i * t.BlockSize);
            }
            return 0x00;
        }

        public static int WriteSingleBlock(ref byte ComAdr, ref byte State, byte[] UID, byte BlockNum, byte[] Data, ref byte ErrorCode, int PortIndex)
        {
            Tag t;
            return Block(ref ComAdr, PortIndex, State, UID, 0x21, BlockNum, Data, ref ErrorCode, out t);
        }

        public static int LockBlock(ref byte ComAdr, ref byte State, byte[] UID, byte BlockNum, ref byte ErrorCode, int PortIndex)
        {
            Tag t;
            return Block(ref ComAdr, PortIndex, State, UID, 0x22, BlockNum, null, ref ErrorCode, out t);
        }

        // AFI and DSFID: write (value set) or lock (value null); 0x12 once locked.
        private static int AFIOrDSFID(ref byte ComAdr, byte State, byte[] UID, bool isAFI, byte? value, ref byte ErrorCode, int PortIndex)
        {
            Tag t;
            int ret = TagFor(ref ComAdr, PortIndex, (State & 0x01) == 0x01, UID, false, out t);
            if (ret != 0x00)
                return ret;
            if (isAFI ? t.AFILocked : t.DSFIDLocked)
                return TagError(ref ErrorCode, 0x12);
            if (value == null && isAFI)
                t.AFILocked = true;
            else if (value == null)
                t.DSFIDLocked = true;
            else if (isAFI)
                t.AFI = value.Value;
            else
                t.DSFID = value.Value;
            return 0x00;
        }

        public static int WriteAFI(ref byte ComAdr, ref byte State, byte[] UID, byte AFI, ref byte ErrorCode, int PortIndex)
        {
            return AFIOrDSFID(ref ComAdr, State, UID, true, AFI, ref ErrorCode, PortIndex);
        }

        public static int LockAFI(ref byte ComAdr, ref byte State, byte[] UID, ref byte ErrorCode, int PortIndex)
        {
            return AFIOrDSFID(ref ComAdr, State, UID, true, null, ref ErrorCode, PortIndex);
        }

        public static int WriteDSFID(ref byte ComAdr, ref byte State, byte[] UID, byte DSFID, ref byte ErrorCode, int PortIndex)
        {
            return AFIOrDSFID(ref ComAdr, State, UID, false, DSFID, ref ErrorCode, PortIndex);
        }

        public static int LockDSFID(ref byte ComAdr, ref byte State, byte[] UID, ref byte ErrorCode, int PortIndex)
        {
            return AFIOrDSFID(ref ComAdr, State, UID, false, null, ref ErrorCode, PortIndex);
        }

        // The customized commands see the memory as one run of bytes cut in blocks of the user
        // block length; a block is locked when any tag block under it is.
        private static int UserBlock(ref byte ComAdr, int PortIndex, byte Mode, byte[] UID, int block, ref byte ErrorCode, out Tag t, out int start, out int length, out bool locked)
        {
            start = length = 0;
            locked = false;
            int ret = TagFor(ref ComAdr, PortIndex, (Mode & 0x01) == 0x01, UID, false, out t);
            if (ret != 0x00)
                return ret;
            length = Readers[PortIndex].UserBlockLength;
            start = block * length;
            if (length == 0 || start + length > t.Memory.Length)
                return TagError(ref ErrorCode, 0x10);
            for (int b = start / t.BlockSize; b <= (start + length - 1) / t.BlockSize; b++)
                locked |= t.Locked[b];
            return 0x00;
        }

        private static int CustomizedRead(ref byte ComAdr, ref byte Mode, byte[] UID, int first, int count, byte[] Data, ref byte ErrorCode, int PortIndex)
        {
            Tag t;
            int start, length, offset = 0;
            bool locked;
            for (int b = first; b < first + count; b++)
            {
                int ret = UserBlock(ref ComAdr, PortIndex, Mode, UID, b, ref ErrorCode, out t, out start, out length, out locked);
                if (ret != 0x00)
                    return ret;
                if (offset < Data.Length)
                    Data[offset] = (byte)(locked ? 1 : 0);
                Array.Copy(t.Memory, start, Data, Math.Min(offset + 1, Data.Length), Math.Max(0, Math.Min(length, Data.Length - offset - 1)));
                offset += length + 1;
            }
            return 0x00;
        }

        public static int CustomizedReadSingleBlock(ref byte ComAdr, ref byte Mode, byte[] UID, byte BlockNum, byte[] Data, ref byte ErrorCode, int PortIndex)
        {
            return CustomizedRead(ref ComAdr, ref Mode, UID, BlockNum, 1, Data, ref ErrorCode, PortIndex);
        }

        public static int CustomizedReadMultipleBlock(ref byte ComAdr, ref byte Mode, byte[] UID, byte BlockNum, byte BlockCount, byte[] Data, ref byte ErrorCode, int PortIndex)
        {
            return CustomizedRead(ref ComAdr, ref Mode, UID, BlockNum, BlockCount, Data, ref ErrorCode, PortIndex);
        }

        public static int CustomizedWriteSingleBlock(ref byte ComAdr, ref byte Mode, byte[] UID, byte BlockNum, byte[] Data, byte BlockLength, ref byte ErrorCode, int PortIndex)
        {
            Tag t;
            int start, length;
            bool locked;
            int ret = UserBlock(ref ComAdr, PortIndex, Mode, UID, BlockNum, ref ErrorCode, out t, out start, out length, out locked);
            if (locked)
                return TagError(ref ErrorCode, 0x12);
            if (ret == 0x00)
                Array.Copy(Data, 0, t.Memory, start, Math.Min(Math.Min(length, BlockLength), Data.Length));
            return ret;
        }

        // A raw ISO 15693 request (flags, command, UID with flag 0x20, parameters) goes to the
        // tag it addresses and its reply frame comes back.
        private static int Transparent(ref byte ComAdr, byte[] Request, int length, ref byte ReplyLength, byte[] Reply, int PortIndex)
        {
            Reader r;
            int ret = Answer(ref ComAdr, PortIndex, out r);
            if (ret != 0x00)
                return ret;
            if (!r.Rf)
                return 0x05;
            byte[] req = Request.Take(length).ToArray();
            byte flags = req.Length > 0 ? req[0] : (byte)0;
            int p = (flags & 0x20) == 0x20 ? 10 : 2;
            Tag t = Field.FirstOrDefault(x => x.State != 2 && ((flags & 0x20) == 0x20 ? req.Length >= 10 && x.Uid.SequenceEqual(req.Skip(2).Take(8))
                : (flags & 0x10) == 0x10 ? x.State == 1 : true));
            if (t == null)
                return 0x0E;
            List<byte> frame = new List<byte> { 0x00 };
            int block = req.Length > p ? req[p] : -1;
            byte command = req.Length > 1 ? req[1] : (byte)0;
            byte[] data = command == 0x20 ? new byte[t.BlockSize] : req;
            byte code;
            // In this stub only 0x20, 0x21, 0x22 and 0x2B get a tag's answer; other ISO 15693
            // requests that a real tag supports, such as Write AFI, get the error frame 0x01 0x01
            // here instead.
            if (command == 0x2B)
            {
                frame.Add(0x0F);
                frame.AddRange(t.Uid);
                frame.AddRange(new[] { t.DSFID, t.AFI, (byte)(t.Locked.Length - 1), (byte)(t.BlockSize - 1), (byte)0x00 });
            }
            else if (command < 0x20 || command > 0x22)
                frame = new List<byte> { 0x01, 0x01 };
            else if ((code = BlockCommand(t, command, block, data, command == 0x20 ? 0 : p + 1)) != 0x00)
                frame = new List<byte> { 0x01, code };
            else if (command == 0x20)
                frame.AddRange(data);
            ReplyLength = (byte)Math.Min(frame.Count, Reply.Length);
            frame.CopyTo(0, Reply, 0, ReplyLength);
            return 0x00;
        }

        public static int TransparentRead(ref byte ComAdr, byte CmdDataLen, byte Length, byte[] Data, ref byte ReplyLength, byte[] Reply, ref byte ErrorCode, int PortIndex)
        {
            return Transparent(ref ComAdr, Data, Length, ref ReplyLength, Reply, PortIndex);
        }

        public static int TransparentWrite(ref byte ComAdr, byte[] Mask, byte MaskBitLength, byte Length, byte[] Data, ref byte ReplyLength, byte[] Reply, ref byte ErrorCode, int PortIndex)
        {
            return Transparent(ref ComAdr, Data, Length, ref ReplyLength, Reply, PortIndex);
        }

        public static int TransparentCustomizedCmd(ref byte ComAdr, byte[] ResponseTime, byte ResponseTimeFlag, byte Length, byte[] Data, ref byte ReplyLength, byte[] Reply, ref byte ErrorCode, int PortIndex)
        {
            return Transparent(ref ComAdr, Data, Length, ref ReplyLength, Reply, PortIndex);
        }

        // Byte 0 bit 0 turns scan mode on; the tags already reported are forgotten.
        public static int SetScanMode(ref byte ComAdr, byte[] ScanModeData, int PortIndex)
        {
            Reader r;
            int ret = Answer(ref ComAdr, PortIndex, out r);
            if (ret == 0x00)
            {
                Array.Copy(ScanModeData, r.ScanMode, r.ScanMode.Length);
                r.Reported.Clear();
            }
            return ret;
        }

        public static int GetScanModeStatus(ref byte ComAdr, byte[] ScanModeData, int PortIndex)
        {
            Reader r;
            int ret = Answer(ref ComAdr, PortIndex, out r);
            if (ret == 0x00)
                Array.Copy(r.ScanMode, ScanModeData, r.ScanMode.Length);
            return ret;
        }

        public static int SyncScan(ref byte ComAdr, byte Scan, int PortIndex)
        {
            Reader r;
            int ret = Answer(ref ComAdr, PortIndex, out r);
            if (ret == 0x00)
            {
                r.Syncing = Scan == 1;
                if (r.Syncing)
                    r.Reported.Clear();
            }
            return ret;
        }

        private static byte Mark(byte oneHot, byte custom)
        {
            if ((oneHot & 0x80) == 0x80)
                return custom;
            int bit = 0;
            while (bit < 6 && (oneHot >> bit) != 1)
                bit++;
            return Marks[bit];
        }

        // One record for each tag not yet reported: 0x00; none, or scan mode off: 0x01.
        public static int ReadScanModeData(byte[] ScanModeData, ref int ValidDataLength, int PortIndex)
        {
            if (PortIndex < 1 || PortIndex >= Readers.Length || !Readers[PortIndex].Open)
                return 0x36;
            Reader r = Readers[PortIndex];
            byte[] m = r.ScanMode;
            if ((m[0] & 0x01) == 0 || !r.Rf || ((m[0] & 0x10) == 0x10 && !r.Syncing))
                return 0x01;
            List<byte> data = new List<byte>();
            foreach (Tag t in Field.Where(x => !r.Reported.Contains(x)))
            {
                List<byte[]> fields = new List<byte[]>();
                if ((m[1] & 0x01) == 0x01)
                    fields.Add(new[] { r.Addr });
                if ((m[1] & 0x02) == 0x02)
                    fields.Add(t.Uid);
                if ((m[1] & 0x04) == 0x04)
                    fields.Add(t.Memory.Skip(m[2] * t.BlockSize).Take(m[3] * t.BlockSize).Skip(m[4]).Take(m[5]).ToArray());
                for (int i = 0; i < fields.Count; i++)
                {
                    if (i > 0 && (m[0] & 0x02) == 0x02)
                        data.Add(Mark(m[6], m[7]));
                    foreach (byte b in fields[i])
                    {
                        if ((m[1] & 0x10) == 0x10)
                            data.Add(b);
                        else
                            data.AddRange(b.ToString("X2").Select(c => (byte)c));
                    }
                }
                if ((m[0] & 0x04) == 0x04)
                    data.Add(Mark(m[8], m[9]));
                r.Reported.Add(t);
            }
            if (data.Count == 0)
                return 0x01;
            ValidDataLength = Math.Min(data.Count, ScanModeData.Length);
            data.CopyTo(0, ScanModeData, 0, ValidDataLength);
            return 0x00;
        }
    }
}
