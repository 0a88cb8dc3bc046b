// Stand-in for the card reader COM component and the reader device behind it; it is not part of the
// library. It keeps one card in memory and computes what the component computes, so that a caller's
// code runs through ICardReader where there is no COM and no device.
namespace SolviNia.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class CardReader : ICardReader
    {
        /// <summary>The caller's event sink; it stands for the COM connection point.</summary>
        public ICardReaderEvents Events;

        /// <summary>Where the device signals are written, one line each.</summary>
        public TextWriter Log = Console.Out;

        private const string BlankBlock = "00000000000000000000000000000000";
        private const int BlocksPerSegment = 3;

        private bool open, writerLocked;
        private stdole.IFontDisp font;
        private string number = "", uniqueNumber = "", cardType = "", password;
        private Dictionary<int, string[]> segments = new Dictionary<int, string[]>();
        private List<string> authorisations = new List<string>();

        /// <summary>Puts a new blank card on the reader and raises OnCIR.</summary>
        public void PresentCard(string number, string uniqueNumber, string cardType)
        {
            this.number = number;
            this.uniqueNumber = uniqueNumber;
            this.cardType = cardType;
            password = null;
            authorisations = new List<string>();
            segments = Enum.GetValues(typeof(SegmentID)).Cast<int>()
                .ToDictionary(id => id, id => Enumerable.Repeat(BlankBlock, BlocksPerSegment).ToArray());
            Events?.OnCIR();
        }

        public void Click() => Events?.OnClick();

        /// <summary>Raises OnKeyPress and returns the key as the handler left it.</summary>
        public short PressKey(short key)
        {
            Events?.OnKeyPress(ref key);
            return key;
        }

        /// <summary>Status 1 when the device is closed, 2 for no such segment or block, 3 for a write
        /// while the card or the writer is locked, else 0.</summary>
        private int Check(int segId, int block, bool write)
        {
            if (!open) return 1;
            if (!segments.ContainsKey(segId) || block < 0 || block >= BlocksPerSegment) return 2;
            return write && (password != null || writerLocked) ? 3 : 0;
        }

        public stdole.IFontDisp get_Font() => font;
        public void let_Font(stdole.IFontDisp Value) => font = Value;
        public void set_Font(ref stdole.IFontDisp Value) => font = Value;

        public string GetCardNumber() => number;
        public string GetUniqueNumber() => uniqueNumber;
        public string GetVersion() => "1.0 (stand-in)";
        public string GetCardType() => cardType;

        public int ReadSegement(int SegID, out string Data)
        {
            Data = "";
            for (int block = 0; block < BlocksPerSegment; block++)
            {
                int status = ReadSegmentBlock(SegID, block, out string part);
                if (status != 0) return status;
                Data += part;
            }
            return 0;
        }

        public int WriteSegment(int SegID, string Data)
        {
            int status = 0;
            string padded = Data.PadRight(BlocksPerSegment * BlankBlock.Length, '0');
            for (int block = 0; block < BlocksPerSegment && status == 0; block++)
                status = WriteSegmentBlock(SegID, block, padded.Substring(block * BlankBlock.Length, BlankBlock.Length));
            return status;
        }

        public int ReadSegmentBlock(int SegID, int BlockNbr, out string Data)
        {
            int status = Check(SegID, BlockNbr, false);
            Data = status == 0 ? segments[SegID][BlockNbr] : "";
            return status;
        }

        public int WriteSegmentBlock(int SegID, int BlockNbr, string Data)
        {
            int status = Check(SegID, BlockNbr, true);
            if (status == 0) segments[SegID][BlockNbr] = Data.PadRight(BlankBlock.Length, '0').Substring(0, BlankBlock.Length);
            return status;
        }

        public int WriteCash(int SegID, int Value)
        {
            int status = ReadSegmentBlock(SegID, 0, out string block);
            return status != 0 ? status : WriteSegmentBlock(SegID, 0, ConvertIntToHEX(Value, 8) + block.Substring(8));
        }

        public int ReadCash(int SegID, out int Value)
        {
            int status = ReadSegmentBlock(SegID, 0, out string block);
            Value = status == 0 ? ConvertHexToInt(block, 1, 8) : 0;
            return status;
        }

        public void BC_NotImplementedYet3() => throw new NotImplementedException();
        public void BC_NotImplementedYet4() => throw new NotImplementedException();
        public string ReadAutorisation(int Position) =>
            Position >= 1 && Position <= authorisations.Count ? authorisations[Position - 1] : "";

        public bool OpenDevice() => open = true;

        public bool CloseDevice()
        {
            open = false;
            return true;
        }

        public bool ResetDevice()
        {
            writerLocked = false;
            return open;
        }

        /// <summary>The stand-in device is a loopback: it answers with the command.</summary>
        public string SendCommandHEX(ref string Command)
        {
            Log.WriteLine($"SendCommandHEX {Command}");
            return Command;
        }

        public void Beep(int Duration) => Log.WriteLine($"Beep {Duration} ms");
        public void LEDGreen(int Duration) => Log.WriteLine($"LEDGreen {Duration} ms");
        public void LEDRed(int Duration) => Log.WriteLine($"LEDRed {Duration} ms");
        public string BC_NotImplementedYet1() => throw new NotImplementedException();
        public void BC_NotImplementedYet2(ref string Data) => throw new NotImplementedException();
        public void WriterLock() => writerLocked = true;
        public void WriterUnlock() => writerLocked = false;

        public bool AddAuthorization()
        {
            if (!open || authorisations.Contains(GetDeviceID())) return false;
            authorisations.Add(GetDeviceID());
            return true;
        }

        public bool DeleteAuthorisation() => authorisations.Remove(GetDeviceID());

        public bool LockByPassword(string Password)
        {
            if (!open || password != null) return false;
            password = Password;
            return true;
        }

        public bool UnLockByPassword(string Password)
        {
            if (password == null || Password != password) return false;
            password = null;
            return true;
        }

        public int GetLockStatus() => password != null ? 1 : 0;
        public string GetDeviceName() => "Stand-in card reader";
        public string GetDeviceID() => "STANDIN-0001";
        public int ConvertHexToInt(string InStr, int Position, int Len) => Convert.ToInt32(InStr.Substring(Position - 1, Len), 16);
        public string ConvertIntToHEX(int Value, int Len) => Value.ToString("X" + Len);
        public string BC_NotImplementedYet5(string DateTimeStr) => throw new NotImplementedException();
        public string BC_NotImplementedYet6(string InStr, int Position, int Len) => throw new NotImplementedException();
        public string ConvertIntToBCD(int Value, int LenOut) => Value.ToString("D" + LenOut);
        public int ConvertBCDToInt(string InStr, int Position, int Len) => int.Parse(InStr.Substring(Position - 1, Len));

        public string GetStatusText(int Status) => Status switch
        {
            0 => "OK",
            1 => "Device not open",
            2 => "No such segment or block",
            3 => "Card or writer locked",
            _ => $"Unknown status {Status}",
        };

        public int ConvertDateTimeToHEX(DateTimeFormat Format, int Year, int Month, int Day, int Hour, int Minute, out string OutStr)
        {
            OutStr = ConvertIntToHEX(Year % 100, 2) + ConvertIntToHEX(Month, 2) + ConvertIntToHEX(Day, 2);
            if (Format == DateTimeFormat.DateTime) OutStr += ConvertIntToHEX(Hour, 2) + ConvertIntToHEX(Minute, 2);
            return 0;
        }

        public int ConvertHEXToDateTime(string InStr, int Position, DateTimeFormat Format, out int Year, out int Month, out int Day, out int Hour, out int Minute)
        {
            Year = 2000 + ConvertHexToInt(InStr, Position, 2);
            Month = ConvertHexToInt(InStr, Position + 2, 2);
            Day = ConvertHexToInt(InStr, Position + 4, 2);
            bool withTime = Format == DateTimeFormat.DateTime;
            Hour = withTime ? ConvertHexToInt(InStr, Position + 6, 2) : 0;
            Minute = withTime ? ConvertHexToInt(InStr, Position + 8, 2) : 0;
            return 0;
        }

        /// <summary>The stand-in card answers every system and service code alike.</summary>
        public string GetCardNumberKGH(string SSC, string SystemCode) => number;
    }
}
