// Replaces the vendor's ECRCommX COM interop assembly (ECRCommXLib), which can't be had or run here; on a Windows
// register the vendor's interop takes its place. BPOS1LibClass has just the members IngenicoWindows calls and does
// the client's work of the stand-ins' ECR link (README.md, "The stand-ins' ECR link"): TCP, or the serial device that
// the variable COMn names (as Wine maps COM ports), made raw at the baud rate, with a time-out on every answer. Text
// from the terminal (CP1251 bytes) becomes a string with the ANSI code page of the current culture, as Windows makes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace ECRCommXLib
{
    /// <summary>
    /// Every command method goes through Call. With no open link, Call only sets error 5. Otherwise
    /// it escapes the command name and arguments into one tab-separated line (strings in CP1251,
    /// bools as 1 or 0, numbers in invariant form) and writes it. It then reads Name=value lines
    /// into _fields until an empty line, within one deadline of ten seconds plus ReadKey's own
    /// seconds. The properties read _fields, which is never cleared, so a field that an answer
    /// leaves out keeps its older value. A time-out sets error 12 and keeps the link; an I/O
    /// failure or end of stream closes the link and sets error 11.
    /// </summary>
    public class BPOS1LibClass
    {
        private const int AnswerTimeout = 10000, TCSANOW = 0;
        private const byte ECRC_OK = 0, ECRC_FAILEDTOOPENPORT = 2, ECRC_FAILEDTOENUMETAREPORTS = 3, ECRC_FAILEDTOCONNECT = 4,
            ECRC_NOTOPENED = 5, ECRC_DISCONNECTED = 11, ECRC_RECVTIMEOUT = 12, ECRC_READ_FILE = 15;

        private readonly Dictionary<string, byte[]> _fields = new Dictionary<string, byte[]>();
        private readonly byte[] _buffer = new byte[4096];
        private int _buffered, _next;
        private Stream _link;
        private Func<int, bool> _readable;
        private string _logPath;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events, Revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int poll(ref PollFd fd, nuint count, int timeout);

        // The line's settings (struct termios) live in a buffer larger than any libc's struct
        [DllImport("libc")]
        private static extern int tcgetattr(int fd, [In, Out] byte[] settings);

        [DllImport("libc")]
        private static extern void cfmakeraw([In, Out] byte[] settings);

        [DllImport("libc")]
        private static extern int cfsetspeed([In, Out] byte[] settings, uint speed);

        [DllImport("libc")]
        private static extern int tcsetattr(int fd, int optionalActions, byte[] settings);

        public byte LastResult => (byte)Number("LastResult");
        public byte LastErrorCode => (byte)Number("LastErrorCode");
        public string LastErrorDescription => Text("LastErrorDescription");
        public byte LastStatMsgCode => (byte)Number("LastStatMsgCode");
        public string LastStatMsgDescription => Text("LastStatMsgDescription");
        public uint ResponseCode => Number("ResponseCode");
        public string PAN => Text("PAN");
        public string DateTime => Text("DateTime");
        public string TerminalID => Text("TerminalID");
        public string MerchantID => Text("MerchantID");
        public string AuthCode => Text("AuthCode");
        public string ExpDate => Text("ExpDate");
        public string CardHolder => Text("CardHolder");
        public string IssuerName => Text("IssuerName");
        public uint InvoiceNum => Number("InvoiceNum");
        public string RRN => Text("RRN");
        public uint TotalsDebitAmt => Number("TotalsDebitAmt");
        public uint TotalsDebitNum => Number("TotalsDebitNum");
        public uint TotalsCreditAmt => Number("TotalsCreditAmt");
        public uint TotalsCreditNum => Number("TotalsCreditNum");
        public uint TotalsCancelledAmt => Number("TotalsCancelledAmt");
        public uint TotalsCancelledNum => Number("TotalsCancelledNum");
        public byte SignVerif => (byte)Number("SignVerif");
        public uint TxnNum => Number("TxnNum");
        public uint Amount => Number("Amount");
        public uint AddAmount => Number("AddAmount");
        public string Receipt => Text("Receipt");
        public string emvAID => Text("emvAID");
        public byte EntryMode => (byte)Number("EntryMode");
        public byte TxnType => (byte)Number("TxnType");
        public byte TermStatus => (byte)Number("TermStatus");
        public byte Key => (byte)Number("Key");
        public string Track3 => Text("Track3");
        public byte TrnStatus => (byte)Number("TrnStatus");
        public string Currency => Text("Currency");
        public uint TrnBatchNum => Number("TrnBatchNum");
        public string RNK => Text("RNK");
        public string CurrencyCode => Text("CurrencyCode");
        public string AddData => Text("AddData");
        public string TerminalInfo => Text("TerminalInfo");
        public string DiscountName => Text("DiscountName");
        public uint DiscountAttribute => Number("DiscountAttribute");
        public string ECRDataTM => Text("ECRDataTM");
        public string LibraryVersion => "ECRCommXLib stand-in 1.0";
        public string ScenarioData => Text("ScenarioData");
        public uint CompletionInvoiceNum => Number("CompletionInvoiceNum");
        public uint FlagAcquirer => Number("FlagAcquirer");
        public string CryptedData => Text("CryptedData");
        public string ExtraCardData => Text("ExtraCardData");
        public object DataFile => Text("DataFile");
        public string PanHash => Text("PanHash");
        public byte SlipPrinted => (byte)Number("SlipPrinted");

        public void CommOpenTCP(string ip, string port)
        {
            CommClose();
            var client = new TcpClient();
            try
            {
                client.Connect(ip, int.Parse(port));
            }
            catch (Exception ex) when (ex is SocketException || ex is FormatException)
            {
                client.Dispose();
                SetResult(ECRC_FAILEDTOCONNECT, "Failed to connect");
                return;
            }
            _link = client.GetStream();
            _readable = ms => client.Client.Poll(ms * 1000, SelectMode.SelectRead);
            SetResult(ECRC_OK, "");
        }

        public void CommOpen(byte port, int baudRate)
        {
            CommClose();
            string device = Environment.GetEnvironmentVariable("COM" + port);
            try
            {
                var tty = new FileStream(device, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
                var fd = new PollFd { Fd = (int)tty.SafeFileHandle.DangerousGetHandle(), Events = 1 };
                var settings = new byte[256];
                if (tcgetattr(fd.Fd, settings) != 0)
                {
                    tty.Dispose();
                    throw new IOException(device + " is not a serial line");
                }
                cfmakeraw(settings);
                cfsetspeed(settings, (uint)baudRate);
                tcsetattr(fd.Fd, TCSANOW, settings);
                _link = tty;
                _readable = ms => poll(ref fd, 1, ms) > 0;
                SetResult(ECRC_OK, "");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                SetResult(ECRC_FAILEDTOOPENPORT, "Failed to open port COM" + port);
            }
        }

        public void CommOpenAuto(int baudRate)
        {
            for (int port = 1; port <= 255; port++)
            {
                if (Environment.GetEnvironmentVariable("COM" + port) == null)
                    continue;
                CommOpen((byte)port, baudRate);
                if (LastResult == 0)
                    Ping();
                if (LastResult == 0)
                    return;
                CommClose();
            }
            SetResult(ECRC_FAILEDTOENUMETAREPORTS, "No port answers");
        }

        public void CommClose()
        {
            _link?.Dispose();
            _link = null;
            _buffered = _next = 0;
            SetResult(ECRC_OK, "");
        }

        public void useLogging(byte loggingLevel, string filePath)
        {
            _logPath = loggingLevel > 0 ? filePath : null;
            SetResult(ECRC_OK, "");
        }

        public void SendFile(string fullPath, byte dataType, byte command)
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(fullPath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                SetResult(ECRC_READ_FILE, "Failed to read " + fullPath);
                return;
            }
            Call("SendFile", dataType, command, data);
        }

        public void Purchase(uint amount, uint addAmount, byte merchIdx) => Call("Purchase", amount, addAmount, merchIdx);
        public void Refund(uint amount, uint addAmount, byte merchIdx, string bsRRN) => Call("Refund", amount, addAmount, merchIdx, bsRRN);
        public void Void(uint invoiceNum, byte merchIdx) => Call("Void", invoiceNum, merchIdx);
        public void Settlement(byte merchIdx) => Call("Settlement", merchIdx);
        public void PrintBatchTotals(byte merchIdx) => Call("PrintBatchTotals", merchIdx);
        public void Confirm() => Call("Confirm");
        public void Cancel() => Call("Cancel");
        public void GetTxnNum() => Call("GetTxnNum");
        public void GetTxnDataByOrder(uint orderNum) => Call("GetTxnDataByOrder", orderNum);
        public void GetTxnDataByInv(uint invoiceNum, byte merchIdx) => Call("GetTxnDataByInv", invoiceNum, merchIdx);
        public void GetBatchTotals(byte merchIdx) => Call("GetBatchTotals", merchIdx);
        public void CheckConnection(byte merchIdx) => Call("CheckConnection", merchIdx);
        public void PrintLastSettleCopy(byte merchIdx) => Call("PrintLastSettleCopy", merchIdx);
        public void PrintBatchJournal(byte merchIdx) => Call("PrintBatchJournal", merchIdx);
        public void ReqCurrReceipt() => Call("ReqCurrReceipt");
        public void ReqReceiptByInv(uint invoiceNum, byte merchIdx) => Call("ReqReceiptByInv", invoiceNum, merchIdx);
        public void SetErrorLang(byte errLanguage) => Call("SetErrorLang", errLanguage);
        public void SetControlMode(bool isCtrlMode) => Call("SetControlMode", isCtrlMode);
        public void ReadKey(byte timeOut) => Call("ReadKey", timeOut);
        public void DisplayText(byte beep) => Call("DisplayText", beep);
        public void SetLine(byte row, byte col, string text, byte invert) => Call("SetLine", row, col, text, invert);
        public void ExchangeStatuses(byte status) => Call("ExchangeStatuses", status);
        public void Completion(byte merchIdx, uint amount, string bsRRN, uint invoiceNum) => Call("Completion", merchIdx, amount, bsRRN, invoiceNum);
        public void ReadCard() => Call("ReadCard");
        public void Balance(byte merchIdx, string currCode, byte accNumber) => Call("Balance", merchIdx, currCode, accNumber);
        public void Deposit(byte merchIdx, uint amount, string currCode, byte accNumber) => Call("Deposit", merchIdx, amount, currCode, accNumber);
        public void PurchaseService(byte merchIdx, uint amount, string serviceParams) => Call("PurchaseService", merchIdx, amount, serviceParams);
        public void IdentifyCard(byte merchIdx, string currCode, byte accNumber) => Call("IdentifyCard", merchIdx, currCode, accNumber);
        public void POSGetInfo() => Call("POSGetInfo");
        public void POSExTransaction() => Call("POSExTransaction");
        public void SelectApp(string appName, uint appIdx) => Call("SelectApp", appName, appIdx);
        public void CloseApp() => Call("CloseApp");
        public void StartScenario(uint scenarioId, string scenarioData) => Call("StartScenario", scenarioId, scenarioData);
        public void SetExtraPrintData(string extraPrintData) => Call("SetExtraPrintData", extraPrintData);
        public void SetScreen(uint screenNumber) => Call("SetScreen", screenNumber);
        public void CorrectTransaction(uint amount, uint addAmount) => Call("CorrectTransaction", amount, addAmount);
        public void SetExtraXmlData(string extraXmlData) => Call("SetExtraXmlData", extraXmlData);
        public void CashAdvance(byte merchIdx, uint amount, string currCode, byte accNumber) => Call("CashAdvance", merchIdx, amount, currCode, accNumber);
        public void ReadBankCard() => Call("ReadBankCard");
        public void ReqDataFile() => Call("ReqDataFile");
        public void Ping() => Call("ping");
        public void CheckTerminal() => Call("CheckTerminal");
        public void UseMac(byte macType, string key) => Call("UseMac", macType, key);

        private uint Number(string name) => _fields.TryGetValue(name, out byte[] value) && value.Length > 0 ? uint.Parse(Encoding.ASCII.GetString(value)) : 0;

        private string Text(string name) => _fields.TryGetValue(name, out byte[] value)
            ? CodePagesEncodingProvider.Instance.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage).GetString(value) : "";

        private void SetResult(byte code, string description)
        {
            _fields["LastResult"] = Encoding.ASCII.GetBytes(code == ECRC_OK ? "0" : "1");
            _fields["LastErrorCode"] = Encoding.ASCII.GetBytes(code.ToString());
            _fields["LastErrorDescription"] = Encoding.ASCII.GetBytes(description);
        }

        private void Call(string command, params object[] args)
        {
            if (_link == null)
            {
                SetResult(ECRC_NOTOPENED, "Port is not opened");
                return;
            }
            var request = EcrLine.Request(new[] { command }.Concat(args).Select(arg => arg switch
            {
                byte[] bytes => bytes,
                string text => EcrLine.Cp1251.GetBytes(text ?? ""),
                bool flag => Encoding.ASCII.GetBytes(flag ? "1" : "0"),
                _ => Encoding.ASCII.GetBytes(Convert.ToString(arg, CultureInfo.InvariantCulture))
            }));
            long deadline = Environment.TickCount64 + AnswerTimeout + (command == "ReadKey" ? (byte)args[0] * 1000 : 0);
            var answer = new List<byte>();
            int NextByte()
            {
                if (_next == _buffered)
                {
                    if (!_readable((int)Math.Max(0, deadline - Environment.TickCount64)))
                        throw new TimeoutException();
                    _buffered = _link.Read(_buffer, 0, _buffer.Length);
                    _next = 0;
                    if (_buffered == 0)
                        return -1;
                }
                answer.Add(_buffer[_next]);
                return _buffer[_next++];
            }
            try
            {
                _link.Write(request);
                if (!EcrLine.ReadResponse(NextByte, _fields))
                    throw new IOException();
            }
            catch (TimeoutException)
            {
                SetResult(ECRC_RECVTIMEOUT, "No answer in time");
            }
            catch (IOException)
            {
                CommClose();
                SetResult(ECRC_DISCONNECTED, "The link dropped");
            }
            if (_logPath != null)
                File.AppendAllText(_logPath, EcrLine.Cp1251.GetString(request.Concat(answer).ToArray()), EcrLine.Cp1251);
        }
    }
}
