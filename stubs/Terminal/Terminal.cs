// A plain stand-in for the Ingenico payment terminal (a device these machines lack), not the vendor's firmware.
// It listens on 127.0.0.1 and answers the stand-ins' ECR link (README.md, "The stand-ins' ECR link"), one link at
// a time; its state lasts for the life of the process. The library's tests start it in-process.
//   dotnet run --project stubs/Terminal -- PORT [BALANCE [PAN [EXPDATE [HOLDER]]]]    (PORT 0: a free one)
// A key pressed on the terminal is a digit typed on its console (then Enter); a test calls PressKey.
// GetTxnDataByOrder counts from 1 over the open batches, merchant 0's first, in the order booked.
// POSExTransaction runs the operation that the extra XML (SetExtraXmlData) names, in this form:
//   <Transaction Operation="Purchase|CashAdvance|Deposit" Amount="kopecks" MerchIdx="0"
//                Discount="name" DiscountAttribute="number" EcrData="text" />
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using ECRCommXLib;

namespace Mint.Hardware.PosTerminal.Stubs
{
    /// <summary>
    /// A background thread serves one TCP client at a time. It splits each request line, has Answer
    /// build the reply under a lock on _journal, then adds the last status message. Purchase and
    /// PurchaseService wait in _waiting until Confirm books them into _journal and _balance or
    /// Cancel drops them. Refunds, cash advances and deposits book at once, and refunds and
    /// deposits add to the balance. Settlement raises the merchant's batch number, so totals,
    /// journals, Void and order lookups see only the current batch. A malformed number or a missing
    /// argument in any command gives the reply Malformed request.
    /// </summary>
    public class Terminal : IDisposable
    {
        private const int ECRC_FAIL = 1;
        private const int ECRC_RECVTIMEOUT = 12;
        private const byte TxnPurchase = 1, TxnRefund = 2, TxnCompletion = 3, TxnCashAdvance = 4, TxnDeposit = 5, TxnService = 6;
        private static readonly string[] Operations = { "", "ОПЛАТА", "ПОВЕРНЕННЯ", "ЗАВЕРШЕННЯ", "ВИДАЧА ГОТІВКИ", "ПОПОВНЕННЯ", "ОПЛАТА ПОСЛУГ" };
        private static readonly string[] Screens = { "READY", "INSERT CARD", "ENTER PIN", "PLEASE WAIT" };
        private static readonly string[] Apps = { "PAYMENT", "LOYALTY" };
        private static readonly Dictionary<int, string> Scenarios = new() { [1] = "BONUS", [2] = "SURVEY" };

        private class Merchant
        {
            public string TerminalId, MerchantId, LastSettlement;
            public int Batch = 1, NextInvoice = 1;
        }

        private class Txn
        {
            public byte Type, Status; // Status: 0 waits for Confirm, 1 booked, 2 voided
            public int Merch, Batch, Invoice, Amount, AddAmount, Refunded, CompletionInvoice;
            public string Rrn, AuthCode, DateTime, AddData;
            public bool Debit => Type != TxnRefund && Type != TxnDeposit;
        }

        private class Reply : List<KeyValuePair<string, string>>
        {
            public Reply Add(string name, object value)
            {
                Add(new KeyValuePair<string, string>(name, Convert.ToString(value, CultureInfo.InvariantCulture)));
                return this;
            }
        }

        private readonly Merchant[] _merchants =
        {
            new Merchant { TerminalId = "IN000001", MerchantId = "M00000000001" },
            new Merchant { TerminalId = "IN000002", MerchantId = "M00000000002" }
        };
        private readonly List<Txn> _journal = new List<Txn>();
        private readonly BlockingCollection<byte> _keys = new BlockingCollection<byte>();
        private readonly char[][] _display = Enumerable.Range(0, 4).Select(r => new string(' ', 20).ToCharArray()).ToArray();
        private readonly TcpListener _listener;
        private TcpClient _link;
        private readonly string _pan, _expDate, _holder;
        private long _balance;
        private int _lastRrn;
        private Txn _waiting, _current;
        private bool _control;
        private byte _statCode, _language, _macType;
        private string _statText = "", _app, _extraPrintData = "", _extraXml;
        private byte[] _dataFile;

        public Terminal(int port, long balance = 1000000, string pan = "4111111111111111", string expDate = "2812", string holder = "TEST CARDHOLDER")
        {
            _balance = balance;
            _pan = pan;
            _expDate = expDate;
            _holder = holder;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>What the display showed last (DisplayText, SetScreen)</summary>
        public string Shown { get; private set; } = "";

        public long CardBalance => _balance;

        public void PressKey(byte key) => _keys.Add(key);

        public void Dispose()
        {
            _listener.Stop();
            _link?.Dispose();
        }

        public static void Main(string[] args)
        {
            var terminal = new Terminal(int.Parse(args[0]), args.Length > 1 ? long.Parse(args[1]) : 1000000,
                args.Length > 2 ? args[2] : "4111111111111111", args.Length > 3 ? args[3] : "2812", args.Length > 4 ? args[4] : "TEST CARDHOLDER");
            Console.WriteLine($"Terminal stand-in listening on 127.0.0.1:{terminal.Port}");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (byte.TryParse(line.Trim(), out byte key) && key < 10)
                    terminal.PressKey(key);
            }
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _link = _listener.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is InvalidOperationException)
                {
                    return;
                }
                using (client)
                {
                    try
                    {
                        var stream = client.GetStream();
                        var input = new BufferedStream(stream);
                        byte[] line;
                        while ((line = EcrLine.ReadLine(input.ReadByte)) != null)
                        {
                            byte[][] fields = EcrLine.SplitRequest(line);
                            Reply reply;
                            lock (_journal)
                            {
                                reply = Answer(Encoding.ASCII.GetString(fields[0]), fields.Skip(1).ToArray());
                            }
                            reply.Add("LastStatMsgCode", _statCode).Add("LastStatMsgDescription", _statText);
                            stream.Write(EcrLine.Response(reply));
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is NotSupportedException)
                    {
                    }
                }
            }
        }

        private Reply Answer(string command, byte[][] args)
        {
            string Text(int i) => EcrLine.Cp1251.GetString(args[i]);
            int Number(int i) => (int)uint.Parse(Text(i));
            Merchant merchant = null;
            try
            {
                switch (command)
                {
                    case "ping":
                        return Done();
                    case "CheckTerminal":
                    case "ExchangeStatuses":
                        return Done().Add("TermStatus", TermStatus());
                    case "CheckConnection":
                        return Known(Number(0), out merchant) ? Done() : Refuse("Unknown merchant index");
                    case "Purchase":
                        return Pay(TxnPurchase, Number(0), Number(1), Number(2), "");
                    case "PurchaseService":
                        return Pay(TxnService, Number(1), 0, Number(0), Text(2));
                    case "CashAdvance":
                    case "Deposit":
                        return !Regex.IsMatch(Text(2), "^[0-9]{3}$") ? Refuse("Currency code is not three digits")
                            : Pay(command == "Deposit" ? TxnDeposit : TxnCashAdvance, Number(1), 0, Number(0), "");
                    case "Balance":
                        if (!Known(Number(0), out merchant))
                            return Refuse("Unknown merchant index");
                        if (!Regex.IsMatch(Text(1), "^[0-9]{3}$"))
                            return Refuse("Currency code is not three digits");
                        ShowStatus(1, "Card read");
                        return Done().Add("Amount", _balance).Add("CurrencyCode", Text(1)).Add("PAN", Masked());
                    case "Confirm":
                        if (_waiting == null)
                            return Refuse("No transaction waits for Confirm");
                        Book(_waiting);
                        _waiting = null;
                        return Done().Add("TrnStatus", 1);
                    case "Cancel":
                        if (_waiting == null)
                            return Refuse("No transaction waits for Confirm");
                        _waiting = _current = null;
                        return Done().Add("TrnStatus", 0);
                    case "CorrectTransaction":
                        if (_waiting == null)
                            return Refuse("No transaction waits for Confirm");
                        if (Number(0) == 0)
                            return Refuse("Amount is zero");
                        if (_waiting.Debit && Number(0) + Number(1) > _balance)
                            return Refuse("Declined: insufficient funds").Add("ResponseCode", 51);
                        _waiting.Amount = Number(0);
                        _waiting.AddAmount = Number(1);
                        return Fields(Done(), _waiting);
                    case "Refund":
                        return Refund(Number(0), Number(1), Number(2), Text(3));
                    case "Void":
                        return Void(Number(0), Number(1));
                    case "Completion":
                        return Completion(Number(0), Number(1), Text(2), Number(3));
                    case "IdentifyCard":
                        return Known(Number(0), out merchant) ? Card() : Refuse("Unknown merchant index");
                    case "ReadCard":
                    case "ReadBankCard":
                        return Card();
                    case "GetBatchTotals":
                        return Known(Number(0), out merchant) ? Totals(Done(), merchant) : Refuse("Unknown merchant index");
                    case "PrintBatchTotals":
                        return Known(Number(0), out merchant) ? Print(Report("ПІДСУМКИ ПАКЕТУ", merchant)) : Refuse("Unknown merchant index");
                    case "PrintBatchJournal":
                        return Known(Number(0), out merchant) ? Print(Journal(merchant)) : Refuse("Unknown merchant index");
                    case "PrintLastSettleCopy":
                        if (!Known(Number(0), out merchant))
                            return Refuse("Unknown merchant index");
                        return merchant.LastSettlement == null ? Refuse("No settlement yet") : Print("КОПІЯ\n" + merchant.LastSettlement);
                    case "Settlement":
                        if (!Known(Number(0), out merchant))
                            return Refuse("Unknown merchant index");
                        var settled = Totals(Done(), merchant);
                        merchant.LastSettlement = Report("ЗВІРКА ПІДСУМКІВ", merchant);
                        merchant.Batch++;
                        return settled.Add("TrnBatchNum", merchant.Batch).Add("Receipt", merchant.LastSettlement);
                    case "GetTxnNum":
                        return Done().Add("TxnNum", OpenBatches().Count);
                    case "GetTxnDataByOrder":
                        var open = OpenBatches();
                        return Number(0) >= 1 && Number(0) <= open.Count ? Fields(Done(), open[Number(0) - 1]) : Refuse("No transaction with that order number");
                    case "GetTxnDataByInv":
                    case "ReqReceiptByInv":
                        var found = _journal.Find(t => t.Invoice == Number(0) && t.Merch == Number(1));
                        if (found == null)
                            return Refuse("Unknown invoice");
                        return command == "ReqReceiptByInv" ? Done().Add("Receipt", Receipt(found)) : Fields(Done(), found);
                    case "ReqCurrReceipt":
                        return _current == null ? Refuse("No current transaction") : Done().Add("Receipt", Receipt(_current));
                    case "SetExtraPrintData":
                        _extraPrintData = Text(0);
                        return Done();
                    case "SetControlMode":
                        _control = Number(0) != 0;
                        return Done().Add("TermStatus", TermStatus());
                    case "SetLine":
                    case "DisplayText":
                    case "SetScreen":
                    case "ReadKey":
                        return _control ? Screen(command, args.Select((a, i) => Text(i)).ToArray()) : Refuse("The terminal is not under ECR control");
                    case "POSGetInfo":
                        return Done().Add("TerminalInfo", "7.4.2;PROFILE-0042");
                    case "SelectApp":
                        if (Number(1) >= Apps.Length || Apps[Number(1)] != Text(0))
                            return Refuse("Unknown application");
                        _app = Text(0);
                        return Done();
                    case "CloseApp":
                        if (_app == null)
                            return Refuse("No application is open");
                        _app = null;
                        return Done();
                    case "StartScenario":
                        if (!Scenarios.TryGetValue(Number(0), out string scenario))
                            return Refuse("Unknown scenario");
                        return Done().Add("ScenarioData", $"{scenario};{Text(1)};{Masked()}");
                    case "SetExtraXmlData":
                        _extraXml = Text(0);
                        return Done();
                    case "POSExTransaction":
                        return ExTransaction();
                    case "SendFile":
                        _dataFile = args[2];
                        return Done();
                    case "ReqDataFile":
                        return _dataFile == null ? Refuse("No data file") : Done().Add("DataFile", EcrLine.Cp1251.GetString(_dataFile));
                    case "SetErrorLang":
                        if (Number(0) > 2)
                            return Refuse("Unknown language");
                        _language = (byte)Number(0);
                        return Done();
                    case "UseMac":
                        if (Number(0) > 2)
                            return Refuse("Unknown MAC type");
                        _macType = (byte)Number(0);
                        return Done();
                    default:
                        return Refuse("Unknown command " + command);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException)
            {
                return Refuse("Malformed request");
            }
        }

        private static Reply Done() => new Reply().Add("LastResult", 0).Add("LastErrorCode", 0).Add("LastErrorDescription", "");

        private static Reply Refuse(string why, int code = ECRC_FAIL) => new Reply().Add("LastResult", 1).Add("LastErrorCode", code).Add("LastErrorDescription", why);

        private bool Known(int merchIdx, out Merchant merchant)
        {
            merchant = merchIdx < _merchants.Length ? _merchants[merchIdx] : null;
            return merchant != null;
        }

        private byte TermStatus() => (byte)(_waiting != null ? 2 : _control ? 1 : 0);

        private void ShowStatus(byte code, string text)
        {
            _statCode = code;
            _statText = text;
        }

        private string Masked() => _pan.Substring(0, 6) + new string('*', _pan.Length - 10) + _pan.Substring(_pan.Length - 4);

        private List<Txn> OpenBatches() => _journal.Where(t => t.Batch == _merchants[t.Merch].Batch).OrderBy(t => t.Merch).ToList();

        private Reply Pay(byte type, int amount, int addAmount, int merchIdx, string addData)
        {
            if (!Known(merchIdx, out Merchant merchant))
                return Refuse("Unknown merchant index");
            if (amount == 0)
                return Refuse("Amount is zero");
            ShowStatus(1, "Card read");
            var txn = new Txn { Type = type, Merch = merchIdx, Batch = merchant.Batch, Amount = amount, AddAmount = addAmount, AddData = addData };
            if (txn.Debit && amount + addAmount > _balance)
                return Refuse("Declined: insufficient funds").Add("ResponseCode", 51);
            txn.Invoice = merchant.NextInvoice++;
            txn.Rrn = (++_lastRrn).ToString("D12");
            txn.AuthCode = (_lastRrn * 7919 % 1000000).ToString("D6");
            txn.DateTime = System.DateTime.Now.ToString("yyMMddHHmmss");
            _current = txn;
            if (type == TxnPurchase || type == TxnService)
                _waiting = txn;
            else
                Book(txn);
            return Fields(Done(), txn).Add("Receipt", Receipt(txn));
        }

        private void Book(Txn txn)
        {
            txn.Status = 1;
            _balance += (txn.Debit ? -1 : 1) * (txn.Amount + txn.AddAmount);
            _journal.Add(txn);
        }

        private Reply Refund(int amount, int addAmount, int merchIdx, string rrn)
        {
            var purchase = _journal.Find(t => t.Merch == merchIdx && t.Rrn == rrn && t.Status == 1 && t.Debit && t.Type != TxnCashAdvance);
            if (purchase == null)
                return Known(merchIdx, out _) ? Refuse("Unknown RRN") : Refuse("Unknown merchant index");
            if (amount > purchase.Amount - purchase.Refunded)
                return Refuse("Amount exceeds what is left of the purchase");
            var reply = Pay(TxnRefund, amount, addAmount, merchIdx, "");
            if (reply[0].Value == "0")
                purchase.Refunded += amount;
            return reply;
        }

        private Reply Void(int invoiceNum, int merchIdx)
        {
            if (!Known(merchIdx, out Merchant merchant))
                return Refuse("Unknown merchant index");
            var txn = _journal.Find(t => t.Merch == merchIdx && t.Batch == merchant.Batch && t.Invoice == invoiceNum && t.Status == 1);
            if (txn == null)
                return Refuse("Unknown or voided invoice");
            txn.Status = 2;
            _balance -= (txn.Debit ? -1 : 1) * (txn.Amount + txn.AddAmount);
            _current = txn;
            return Fields(Done(), txn).Add("Receipt", Receipt(txn));
        }

        private Reply Completion(int merchIdx, int amount, string rrn, int invoiceNum)
        {
            if (!Known(merchIdx, out Merchant merchant))
                return Refuse("Unknown merchant index");
            var txn = _journal.Find(t => t.Merch == merchIdx && t.Rrn == rrn && t.Invoice == invoiceNum && t.Status == 1 && t.Type == TxnPurchase);
            if (txn == null)
                return Refuse("Unknown transaction");
            if (amount > txn.Amount)
                return Refuse("Amount exceeds the original");
            _balance += txn.Amount - amount;
            txn.Amount = amount;
            txn.Type = TxnCompletion;
            txn.CompletionInvoice = merchant.NextInvoice++;
            _current = txn;
            return Fields(Done(), txn).Add("Receipt", Receipt(txn));
        }

        private Reply ExTransaction()
        {
            if (string.IsNullOrEmpty(_extraXml))
                return Refuse("No extra XML data");
            XElement xml;
            try
            {
                xml = XElement.Parse(_extraXml);
            }
            catch (System.Xml.XmlException)
            {
                return Refuse("Malformed extra XML data");
            }
            string Attr(string name) => (string)xml.Attribute(name) ?? "";
            int amount = int.Parse(Attr("Amount")), merchIdx = int.Parse(Attr("MerchIdx"));
            byte type = Attr("Operation") switch { "Purchase" => TxnPurchase, "CashAdvance" => TxnCashAdvance, "Deposit" => TxnDeposit, _ => 0 };
            if (type == 0)
                return Refuse("Unknown operation");
            var reply = Pay(type, amount, 0, merchIdx, "");
            if (reply[0].Value != "0")
                return reply;
            return reply.Add("DiscountName", Attr("Discount")).Add("DiscountAttribute", Attr("DiscountAttribute") == "" ? "0" : Attr("DiscountAttribute"))
                .Add("ECRDataTM", Attr("EcrData")).Add("FlagAcquirer", merchIdx).Add("RNK", _merchants[merchIdx].TerminalId + "-" + _current.Invoice);
        }

        private Reply Card()
        {
            ShowStatus(1, "Card read");
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(_pan)));
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.ASCII.GetBytes("terminal stand-in key"));
            string crypted = Convert.ToHexString(aes.EncryptEcb(Encoding.ASCII.GetBytes(_pan + "=" + _expDate), PaddingMode.PKCS7));
            return Done().Add("PAN", Masked()).Add("ExpDate", _expDate).Add("CardHolder", _holder).Add("IssuerName", Issuer())
                .Add("Track3", "016" + _pan + "=" + _expDate).Add("PanHash", hash).Add("CryptedData", crypted)
                .Add("ExtraCardData", $"{Issuer()};{_expDate}");
        }

        private string Issuer() => _pan[0] == '4' ? "VISA" : _pan[0] == '5' ? "MASTERCARD" : "CARD";

        private Reply Fields(Reply reply, Txn txn)
        {
            var merchant = _merchants[txn.Merch];
            return reply.Add("Amount", txn.Amount).Add("AddAmount", txn.AddAmount).Add("InvoiceNum", txn.Invoice).Add("RRN", txn.Rrn)
                .Add("AuthCode", txn.AuthCode).Add("DateTime", txn.DateTime).Add("PAN", Masked()).Add("ExpDate", _expDate)
                .Add("CardHolder", _holder).Add("IssuerName", Issuer()).Add("TerminalID", merchant.TerminalId).Add("MerchantID", merchant.MerchantId)
                .Add("TxnType", txn.Type).Add("EntryMode", 1).Add("emvAID", _pan[0] == '5' ? "A0000000041010" : "A0000000031010")
                .Add("TrnBatchNum", txn.Batch).Add("Currency", "UAH").Add("CurrencyCode", "980").Add("ResponseCode", 0).Add("SignVerif", 0)
                .Add("AddData", txn.AddData).Add("TrnStatus", txn.Status).Add("CompletionInvoiceNum", txn.CompletionInvoice);
        }

        private static string Hryvnias(long kopecks) => (kopecks / 100) + "." + (kopecks % 100).ToString("D2") + " грн";

        private string Receipt(Txn txn)
        {
            var merchant = _merchants[txn.Merch];
            var receipt = new StringBuilder($"{Operations[txn.Type]}\nПродавець: {merchant.MerchantId}\nТермінал: {merchant.TerminalId}\n")
                .Append($"Чек: {txn.Invoice}\nСума: {Hryvnias(txn.Amount + txn.AddAmount)}\nКартка: {Masked()}\n")
                .Append($"RRN: {txn.Rrn}\nКод авторизації: {txn.AuthCode}\nДата: {txn.DateTime}\n");
            if (txn.AddData != "")
                receipt.Append(txn.AddData + "\n");
            if (txn.Status == 2)
                receipt.Append("СКАСОВАНО\n");
            return receipt.Append(_extraPrintData).ToString();
        }

        private Reply Totals(Reply reply, Merchant merchant)
        {
            var open = OpenBatches().Where(t => _merchants[t.Merch] == merchant).ToList();
            var debit = open.Where(t => t.Status == 1 && t.Debit).ToList();
            var credit = open.Where(t => t.Status == 1 && !t.Debit).ToList();
            var cancelled = open.Where(t => t.Status == 2).ToList();
            return reply.Add("TrnBatchNum", merchant.Batch)
                .Add("TotalsDebitNum", debit.Count).Add("TotalsDebitAmt", debit.Sum(t => t.Amount + t.AddAmount))
                .Add("TotalsCreditNum", credit.Count).Add("TotalsCreditAmt", credit.Sum(t => t.Amount + t.AddAmount))
                .Add("TotalsCancelledNum", cancelled.Count).Add("TotalsCancelledAmt", cancelled.Sum(t => t.Amount + t.AddAmount));
        }

        private string Report(string title, Merchant merchant)
        {
            var totals = Totals(new Reply(), merchant).ToDictionary(f => f.Key, f => f.Value);
            return $"{title} {merchant.Batch}\nПродавець: {merchant.MerchantId}\nТермінал: {merchant.TerminalId}\n"
                + $"Оплати: {totals["TotalsDebitNum"]} / {Hryvnias(long.Parse(totals["TotalsDebitAmt"]))}\n"
                + $"Повернення: {totals["TotalsCreditNum"]} / {Hryvnias(long.Parse(totals["TotalsCreditAmt"]))}\n"
                + $"Скасовано: {totals["TotalsCancelledNum"]} / {Hryvnias(long.Parse(totals["TotalsCancelledAmt"]))}\n";
        }

        private string Journal(Merchant merchant)
        {
            var journal = new StringBuilder($"ЖУРНАЛ ПАКЕТУ {merchant.Batch}\n");
            foreach (var txn in OpenBatches().Where(t => _merchants[t.Merch] == merchant))
                journal.Append($"{txn.Invoice} {Operations[txn.Type]} {Hryvnias(txn.Amount + txn.AddAmount)}{(txn.Status == 2 ? " СКАСОВАНО" : "")}\n");
            return journal.ToString();
        }

        private static Reply Print(string report) => Done().Add("Receipt", report).Add("SlipPrinted", 1);

        private Reply Screen(string command, string[] args)
        {
            switch (command)
            {
                case "SetLine":
                    int row = int.Parse(args[0]), col = int.Parse(args[1]);
                    if (row >= _display.Length || col >= _display[row].Length)
                        return Refuse("Outside the display");
                    for (int i = 0; i < args[2].Length && col + i < _display[row].Length; i++)
                        _display[row][col + i] = args[2][i];
                    return Done();
                case "DisplayText":
                    Shown = string.Join("\n", _display.Select(r => new string(r).TrimEnd()));
                    Console.WriteLine(Shown);
                    return Done();
                case "SetScreen":
                    if (int.Parse(args[0]) >= Screens.Length)
                        return Refuse("Unknown screen");
                    Shown = Screens[int.Parse(args[0])];
                    Console.WriteLine(Shown);
                    return Done();
                default:
                    if (!_keys.TryTake(out byte key, int.Parse(args[0]) * 1000))
                        return Refuse("No key pressed in time", ECRC_RECVTIMEOUT);
                    ShowStatus(2, "Key pressed");
                    return Done().Add("Key", key);
            }
        }
    }
}
