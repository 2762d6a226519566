using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Mint.Hardware.PosTerminal.Ingenico.Enums;
using Mint.Hardware.PosTerminal.Ingenico.Interfaces;
using Mint.Hardware.PosTerminal.Stubs;
using Xunit;

namespace Mint.Hardware.PosTerminal.Tests
{
    /// <summary>Each job the library serves, written once and run through both implementations against the terminal stand-in</summary>
    public abstract class IngenicoWrapperTests : IDisposable
    {
        protected const long Balance = 1000000;
        protected readonly Terminal Terminal = new Terminal(0, Balance);
        protected readonly IIngenicoWrapper Pos;
        protected readonly string Dir = Directory.CreateTempSubdirectory("pos").FullName;
        private Process _socat;

        protected IngenicoWrapperTests()
        {
            Pos = Create();
            Pos.CommOpenTCP("127.0.0.1", Terminal.Port.ToString());
            Done();
        }

        protected abstract IIngenicoWrapper Create();

        /// <summary>Opens the serial line at that path (Linux) or through the COMn variable set to it (Windows)</summary>
        protected abstract void OpenSerial(string path);

        /// <summary>Makes those paths the candidates of CommOpenAuto</summary>
        protected abstract void SetCandidates(params string[] paths);

        public void Dispose()
        {
            Pos.CommClose();
            Pos.Dispose();
            Terminal.Dispose();
            _socat?.Kill();
            SetCandidates();
        }

        /// <summary>
        /// LastErrorDescription serves as the assertion message, so a failure shows the wrapper's
        /// own reason.
        /// </summary>
        protected void Done() => Assert.True(Pos.LastResult == 0, Pos.LastErrorDescription);

        protected void Refused(ReturnCodes code = ReturnCodes.ECRC_FAIL)
        {
            Assert.Equal(1, Pos.LastResult);
            Assert.Equal((byte)code, Pos.LastErrorCode);
            Assert.False(string.IsNullOrEmpty(Pos.LastErrorDescription));
        }

        /// <summary>A pseudo-terminal that socat bridges to the terminal stand-in</summary>
        protected string Bridge()
        {
            Pos.CommClose();
            string path = Path.Combine(Dir, "ttyB");
            _socat = Process.Start("socat", $"pty,link={path} tcp:127.0.0.1:{Terminal.Port}");
            // Waits up to 100 × 50 ms = 5 s for socat to create the link. The path is returned
            // either way; opening a missing path then fails with ECRC_FAILEDTOOPENPORT.
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(50);
            return path;
        }

        protected (int Invoice, string Rrn) Buy(int amount, byte merchIdx = 0)
        {
            Pos.Purchase(amount, 0, merchIdx);
            Done();
            // Invoice and RRN are read from the purchase's reply, before Confirm runs another
            // exchange.
            var bought = (Pos.InvoiceNum, Pos.RRN);
            Pos.Confirm();
            Done();
            return bought;
        }

        [Fact]
        public void LinkOverTcp()
        {
            Pos.Ping();
            Done();
            Pos.CommClose();
            Pos.Ping();
            Refused(ReturnCodes.ECRC_NOTOPENED);
            Pos.CommOpenTCP("127.0.0.1", Terminal.Port.ToString());
            Pos.Ping();
            Done();
            // Binding port 0 and stopping again yields a loopback port with nothing listening, so
            // the connect is refused.
            using var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            string port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port.ToString();
            free.Stop();
            Pos.CommOpenTCP("127.0.0.1", port);
            Refused(ReturnCodes.ECRC_FAILEDTOCONNECT);
            Pos.CommOpenTCP("127.0.0.1", Terminal.Port.ToString());
            Terminal.Dispose();
            Pos.Ping();
            Refused(ReturnCodes.ECRC_DISCONNECTED);
            Pos.Ping();
            Refused(ReturnCodes.ECRC_NOTOPENED);
            // A second Dispose must not throw.
            var disposedTwice = Create();
            disposedTwice.Dispose();
            disposedTwice.Dispose();
        }

        [Fact]
        public void LinkOverSerialLine()
        {
            OpenSerial(Bridge());
            Done();
            Buy(1550);
            Assert.Equal(Balance - 1550, Terminal.CardBalance);
            OpenSerial(Path.Combine(Dir, "missing"));
            Refused(ReturnCodes.ECRC_FAILEDTOOPENPORT);
            File.WriteAllText(Path.Combine(Dir, "file"), "");
            OpenSerial(Path.Combine(Dir, "file"));
            Refused(ReturnCodes.ECRC_FAILEDTOOPENPORT);
        }

        [Fact]
        public void FindTheSerialPort()
        {
            // The regular file is listed first, so CommOpenAuto has to pass over a candidate that
            // is not a port.
            string path = Bridge(), notAPort = Path.Combine(Dir, "ttyA");
            File.WriteAllText(notAPort, "");
            SetCandidates(notAPort, path);
            Pos.CommOpenAuto(115200);
            Done();
            Pos.CheckTerminal();
            Done();
            Pos.CommClose();
            // With no working port among the candidates, the search fails as a whole.
            SetCandidates(notAPort, Path.Combine(Dir, "missing"));
            Pos.CommOpenAuto(115200);
            Refused(ReturnCodes.ECRC_FAILEDTOENUMETAREPORTS);
        }

        [Fact]
        public void CheckTheLinks()
        {
            Pos.Ping();
            Done();
            Pos.CheckTerminal();
            Done();
            Assert.Equal(0, Pos.TermStatus);
            Pos.CheckConnection(1);
            Done();
            Pos.CheckConnection(5);
            Refused();
        }

        [Fact]
        public void CardPayment()
        {
            Pos.Purchase(1550, 50, 0);
            Done();
            Assert.Equal(1, Pos.InvoiceNum);
            Assert.Matches("^[0-9]{12}$", Pos.RRN);
            Assert.Matches("^[0-9]{6}$", Pos.AuthCode);
            Assert.True(DateTime.Now - DateTime.ParseExact(Pos.DateTime, "yyMMddHHmmss", null) < TimeSpan.FromMinutes(1));
            Assert.Equal("411111******1111", Pos.PAN);
            Assert.Equal(("2812", "TEST CARDHOLDER", "VISA"), (Pos.ExpDate, Pos.CardHolder, Pos.IssuerName));
            Assert.Equal(("IN000001", "M00000000001"), (Pos.TerminalID, Pos.MerchantID));
            Assert.Equal((1550, 50, 1, 1, 1, 0), (Pos.Amount, Pos.AddAmount, Pos.TxnType, Pos.EntryMode, Pos.TrnBatchNum, Pos.ResponseCode));
            Assert.Equal(("A0000000031010", "980"), (Pos.emvAID, Pos.CurrencyCode));
            Assert.False(string.IsNullOrEmpty(Pos.Currency));
            // Purchase alone has not charged the card. Confirm later charges the corrected 1200.
            Assert.Equal(Balance, Terminal.CardBalance);
            Pos.CorrectTransaction(1200, 0);
            Done();
            Assert.Equal((1200, 0), (Pos.Amount, Pos.AddAmount));
            Pos.Confirm();
            Done();
            Assert.Equal(Balance - 1200, Terminal.CardBalance);
            Pos.Purchase(700, 0, 0);
            Assert.Equal(2, Pos.InvoiceNum);
            Pos.Cancel();
            Done();
            Assert.Equal(Balance - 1200, Terminal.CardBalance);
            Pos.Purchase(0, 0, 0);
            Refused();
            // An amount equal to the whole balance is refused, and ResponseCode then carries 51.
            Pos.Purchase((int)Balance, 0, 0);
            Refused();
            Assert.Equal(51, Pos.ResponseCode);
        }

        [Fact]
        public void Refund()
        {
            var (_, rrn) = Buy(1000);
            Pos.Refund(400, 0, 0, rrn);
            Done();
            Assert.Equal((400, 2), (Pos.Amount, Pos.TxnType));
            // 1000 bought and 400 refunded leaves 600 charged. A further 700 would exceed the 600
            // still refundable and is refused.
            Assert.Equal(Balance - 600, Terminal.CardBalance);
            Pos.Refund(700, 0, 0, rrn);
            Refused();
            Pos.Refund(100, 0, 0, "999999999999");
            Refused();
        }

        [Fact]
        public void Void()
        {
            var (invoice, _) = Buy(1000);
            Buy(300);
            Pos.Void(invoice, 0);
            Done();
            Assert.Equal(Balance - 300, Terminal.CardBalance);
            Pos.GetBatchTotals(0);
            // The voided 1000 counts as cancelled, not as debit. Only the 300 remains a debit.
            Assert.Equal((1, 1000, 1, 300), (Pos.TotalsCancelledNum, Pos.TotalsCancelledAmt, Pos.TotalsDebitNum, Pos.TotalsDebitAmt));
            Pos.Void(invoice, 0);
            Refused();
            Pos.Void(42, 0);
            Refused();
        }

        [Fact]
        public void Completion()
        {
            var (invoice, rrn) = Buy(1000);
            Pos.Completion(0, 800, rrn, invoice);
            Done();
            Assert.Equal((800, invoice, 3), (Pos.Amount, Pos.InvoiceNum, Pos.TxnType));
            Assert.Equal(invoice + 1, Pos.CompletionInvoiceNum);
            // The card ends 800 down, not 1000, because completion sets the charge to the
            // completed amount. The completion gets its own invoice, one past the original.
            Assert.Equal(Balance - 800, Terminal.CardBalance);
            Pos.Completion(0, 900, rrn, invoice);
            Refused();
        }

        [Fact]
        public void CashAndAccount()
        {
            Pos.CashAdvance(0, 300, "980", 0);
            Done();
            Pos.Deposit(1, 500, "980", 0);
            Done();
            Pos.Balance(0, "980", 0);
            Done();
            // -300 cash advance + 500 deposit = +200. The deposit went through merchant 1, yet it
            // shows in the balance read through merchant 0: both act on the same card.
            Assert.Equal(Balance + 200, Pos.Amount);
            // A two-digit currency code is refused.
            Pos.CashAdvance(0, 300, "98", 0);
            Refused();
        }

        [Fact]
        public void ServicePayment()
        {
            Pos.PurchaseService(0, 700, "account=12345;service=gas");
            Done();
            Assert.Equal("account=12345;service=gas", Pos.AddData);
            Assert.Contains("account=12345;service=gas", Pos.Receipt);
            Pos.Confirm();
            Assert.Equal(Balance - 700, Terminal.CardBalance);
            Pos.PurchaseService(0, 0, "account=12345");
            Refused();
        }

        [Fact]
        public void ReadAndIdentifyACard()
        {
            Pos.IdentifyCard(0, "980", 0);
            Done();
            Assert.Equal(("411111******1111", "2812", "TEST CARDHOLDER"), (Pos.PAN, Pos.ExpDate, Pos.CardHolder));
            Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes("4111111111111111"))), Pos.PanHash);
            Pos.ReadCard();
            Assert.Contains("4111111111111111=2812", Pos.Track3);
            Pos.ReadBankCard();
            Assert.Matches("^([0-9A-F]{32})+$", Pos.CryptedData);
            Assert.Contains("VISA", Pos.ExtraCardData);
            Assert.Equal(Balance, Terminal.CardBalance);
            Pos.IdentifyCard(7, "980", 0);
            Refused();
        }

        [Fact]
        public void BatchTotalsAndSettlement()
        {
            Buy(1000);
            Buy(500);
            Pos.Deposit(0, 300, "980", 0);
            Pos.GetBatchTotals(0);
            Done();
            // The purchases 1000 + 500 are the two debits, and the deposit is the one credit.
            Assert.Equal((2, 1500, 1, 300, 0, 0), (Pos.TotalsDebitNum, Pos.TotalsDebitAmt, Pos.TotalsCreditNum, Pos.TotalsCreditAmt, Pos.TotalsCancelledNum, Pos.TotalsCancelledAmt));
            Pos.PrintLastSettleCopy(0);
            // No settlement has happened yet, so there is no copy to print.
            Refused();
            Pos.PrintBatchJournal(0);
            Assert.Equal(1, Pos.SlipPrinted);
            // Receipts print amounts in hundredths: 500 as 5.00 грн, 1500 as 15.00 грн.
            Assert.Contains("2 ОПЛАТА 5.00 грн", Pos.Receipt);
            Pos.Settlement(0);
            Done();
            // Settlement moves the batch to number 2. The settle copy still shows the closed
            // batch, while the totals printed afterwards start from zero.
            Assert.Equal(2, Pos.TrnBatchNum);
            Pos.PrintLastSettleCopy(0);
            Done();
            Assert.Contains("Оплати: 2 / 15.00 грн", Pos.Receipt);
            Pos.PrintBatchTotals(0);
            Assert.Contains("Оплати: 0 / 0.00 грн", Pos.Receipt);
        }

        [Fact]
        public void JournalLookUp()
        {
            Buy(1000);
            var (invoice, _) = Buy(2500, 1);
            Pos.GetTxnNum();
            Done();
            Assert.Equal(2, Pos.TxnNum);
            Pos.GetTxnDataByOrder(2);
            Done();
            // The second purchase went through merchant 1, which shows as terminal IN000002.
            Assert.Equal((2500, invoice, "IN000002", 1), (Pos.Amount, Pos.InvoiceNum, Pos.TerminalID, Pos.TrnStatus));
            Pos.GetTxnDataByInv(1, 0);
            Assert.Equal((1000, "IN000001"), (Pos.Amount, Pos.TerminalID));
            Pos.GetTxnDataByOrder(3);
            Refused();
        }

        [Fact]
        public void Receipts()
        {
            Pos.SetExtraPrintData("Дякуємо за покупку");
            Done();
            var (invoice, rrn) = Buy(1550);
            string authCode = Pos.AuthCode;
            Pos.ReqCurrReceipt();
            Done();
            foreach (string part in new[] { "ОПЛАТА", "Сума: 15.50 грн", "411111******1111", rrn, authCode })
                Assert.Contains(part, Pos.Receipt);
            // Extra print data set before the purchase appears at the very end of its receipt.
            Assert.EndsWith("Дякуємо за покупку", Pos.Receipt);
            Pos.ReqReceiptByInv(invoice, 0);
            Done();
            Assert.Contains("Сума: 15.50 грн", Pos.Receipt);
            Pos.ReqReceiptByInv(42, 0);
            Refused();
        }

        [Fact]
        public void TerminalScreenAndKeys()
        {
            Pos.SetLine(0, 0, "TOTAL", 0);
            Refused();
            Pos.SetControlMode(true);
            Pos.SetLine(0, 0, "TOTAL", 0);
            Pos.SetLine(1, 4, "15.50", 0);
            Pos.DisplayText(0);
            Done();
            // Column 4 shows as four leading spaces.
            Assert.Equal("TOTAL\n    15.50\n\n", Terminal.Shown);
            Pos.ReadKey(1);
            // No key has been pressed yet, so ReadKey times out.
            Refused(ReturnCodes.ECRC_RECVTIMEOUT);
            // The key is pressed before ReadKey, so it is read at once.
            Terminal.PressKey(7);
            Pos.ReadKey(5);
            Done();
            Assert.Equal(7, Pos.Key);
            Pos.SetScreen(1);
            Assert.Equal("INSERT CARD", Terminal.Shown);
            Pos.ExchangeStatuses(0);
            Done();
            Assert.Equal(1, Pos.TermStatus);
        }

        [Fact]
        public void TerminalInformation()
        {
            Pos.POSGetInfo();
            Done();
            Assert.Equal("7.4.2;PROFILE-0042", Pos.TerminalInfo);
            Assert.Contains("stand-in", Pos.LibraryVersion);
        }

        [Fact]
        public void AppsScenariosAndExtendedTransaction()
        {
            Pos.SelectApp("LOYALTY", 1);
            Done();
            Pos.StartScenario(1, "phone=380501234567");
            Done();
            Assert.Equal("BONUS;phone=380501234567;411111******1111", Pos.ScenarioData);
            Pos.CloseApp();
            Done();
            Pos.SelectApp("GAMES", 2);
            Refused();
            Pos.StartScenario(9, "");
            Refused();
            Pos.POSExTransaction();
            // POSExTransaction is refused until SetExtraXmlData has supplied the transaction.
            Refused();
            Pos.SetExtraXmlData("<Transaction Operation=\"Purchase\" Amount=\"2500\" MerchIdx=\"1\" Discount=\"SUMMER\" DiscountAttribute=\"10\" EcrData=\"order 42\" />");
            Pos.POSExTransaction();
            Done();
            Assert.Equal((2500, "SUMMER", 10, "order 42"), (Pos.Amount, Pos.DiscountName, Pos.DiscountAttribute, Pos.ECRDataTM));
            Assert.Equal((1, "IN000002-1", 0), (Pos.FlagAcquirer, Pos.RNK, Pos.TrnStatus));
            Pos.Confirm();
            Assert.Equal(Balance - 2500, Terminal.CardBalance);
        }

        [Fact]
        public void Files()
        {
            string file = Path.Combine(Dir, "data.txt");
            File.WriteAllText(file, "tariff=1\nlimit=5000");
            Pos.SendFile(file, 1, 0);
            Done();
            Pos.ReqDataFile();
            Done();
            Assert.Equal("tariff=1\nlimit=5000", Pos.DataFile);
            Pos.SendFile(Path.Combine(Dir, "missing.txt"), 1, 0);
            Refused(ReturnCodes.ECRC_READ_FILE);
        }

        [Fact]
        public void SessionSettings()
        {
            Pos.SetErrorLang(2);
            Done();
            Pos.UseMac(1, "0123456789ABCDEF");
            Done();
            string log = Path.Combine(Dir, "exchange.log");
            Pos.UseLogging(1, log);
            Pos.CheckConnection(1);
            // The log records the command and its argument separated by a TAB.
            Assert.Contains("CheckConnection\t1", File.ReadAllText(log));
            Pos.SetErrorLang(9);
            Refused();
            Pos.UseMac(7, "");
            Refused();
        }

        [Fact]
        public void StatusAndErrors()
        {
            Pos.Purchase(0, 0, 0);
            Refused();
            Assert.Equal("Amount is zero", Pos.LastErrorDescription);
            Pos.Purchase(100, 0, 0);
            Done();
            // A success clears the error code left by the refusal above.
            Assert.Equal(0, Pos.LastErrorCode);
            Assert.Equal((1, "Card read"), (Pos.LastStatMsgCode, Pos.LastStatMsgDescription));
        }
    }
}
