/*
 * Exposes one ECRCommXLib.BPOS1LibClass instance, created with each object, through the
 * IIngenicoWrapper interface. Each command method except Dispose forwards straight to it, and most
 * cast int amounts, invoice numbers and ids to uint on the way. Result properties are read live
 * from the same instance on every access, so callers issue a command and then read fields such as
 * ResponseCode, Receipt or LastErrorDescription. Several text properties repair strings whose
 * Windows-1251 bytes arrive decoded as Windows-1252, and they turn blank values into null. That
 * repair relies on the code-page provider registered in the static constructor.
 */
using Mint.Hardware.PosTerminal.Ingenico.Interfaces;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Mint.Hardware.PosTerminal.Ingenico.Implementations
{
    public class IngenicoWindows : IIngenicoWrapper, IDisposable
    {
        /// <summary>
        /// The single library object behind every property and command. It is assigned once in the
        /// constructor and shared by all members, so any state a command leaves in it is what the
        /// getters later read.
        /// </summary>
        private ECRCommXLib.BPOS1LibClass _bPOS1LibClass;

        /// <summary>
        /// Runs once per process before first use. On .NET Core and later,
        /// Encoding.GetEncoding(1251) and GetEncoding(1252) throw NotSupportedException unless
        /// CodePagesEncodingProvider is registered, and every repairing getter below calls both.
        /// </summary>
        static IngenicoWindows()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public IngenicoWindows()
        {
            _bPOS1LibClass = new ECRCommXLib.BPOS1LibClass();
        }

        /// <summary>
        /// Numeric results are converted with an explicit (int) cast. In the default unchecked
        /// context, an unsigned source value above int.MaxValue would wrap to a negative int.
        /// </summary>
        public int ResponseCode => (int)_bPOS1LibClass.ResponseCode;

        public int InvoiceNum => (int)_bPOS1LibClass.InvoiceNum;

        public int TotalsDebitAmt => (int)_bPOS1LibClass.TotalsDebitAmt;

        public int TotalsDebitNum => (int)_bPOS1LibClass.TotalsDebitNum;

        public int TotalsCreditAmt => (int)_bPOS1LibClass.TotalsCreditAmt;

        public int TotalsCreditNum => (int)_bPOS1LibClass.TotalsCreditNum;

        public int TotalsCancelledAmt => (int)_bPOS1LibClass.TotalsCancelledAmt;

        public int TotalsCancelledNum => (int)_bPOS1LibClass.TotalsCancelledNum;

        public int TxnNum => (int)_bPOS1LibClass.TxnNum;

        public int Amount => (int)_bPOS1LibClass.Amount;

        public int AddAmount => (int)_bPOS1LibClass.AddAmount;

        public int TrnBatchNum => (int)_bPOS1LibClass.TrnBatchNum;

        public int DiscountAttribute => (int)_bPOS1LibClass.DiscountAttribute;

        public int CompletionInvoiceNum => (int)_bPOS1LibClass.CompletionInvoiceNum;

        public int FlagAcquirer => (int)_bPOS1LibClass.FlagAcquirer;

        /// <summary>
        /// Byte-valued results such as LastResult and the error and status codes pass through
        /// unchanged.
        /// </summary>
        public byte LastResult => _bPOS1LibClass.LastResult;

        public byte LastErrorCode => _bPOS1LibClass.LastErrorCode;

        /// <summary>
        /// Returns null for null, empty or whitespace-only text; otherwise it returns either the
        /// text as given or a Windows-1251 re-decoding of it.
        /// </summary>
        public string LastErrorDescription
        {
            get
            {
                string lastErrorDescription = _bPOS1LibClass.LastErrorDescription;
                if (string.IsNullOrWhiteSpace(lastErrorDescription))
                {
                    return null;
                }
                else
                {
                    // Any single character in the Unicode Cyrillic block means the text is already
                    // readable, so it is returned untouched. Re-encoding it as 1252 would turn
                    // those characters into '?' replacement bytes.
                    bool notFormatted = Regex.IsMatch(lastErrorDescription, @"\p{IsCyrillic}");
                    if (notFormatted)
                        return lastErrorDescription;

                    // Recovers the raw bytes by encoding back to code page 1252, one byte per
                    // character. For example, "Ï" becomes 0xCF.
                    byte[] cp1251Bytes = Encoding.GetEncoding(1252).GetBytes(lastErrorDescription);

                    // Decodes those bytes as Windows-1251 by converting them to UTF-8 and reading
                    // them back, so 0xCF becomes "П". The result is the same as calling
                    // GetEncoding(1251).GetString on the bytes.
                    return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, cp1251Bytes));
                }
            }
        }

        public byte LastStatMsgCode => _bPOS1LibClass.LastStatMsgCode;

        /// <summary>
        /// Applies the same blank-to-null rule, Cyrillic check and 1252-to-1251 repair as
        /// LastErrorDescription, here to the status message text.
        /// </summary>
        public string LastStatMsgDescription
        {
            get
            {
                string lastStatMsgDescription = _bPOS1LibClass.LastStatMsgDescription;
                if (string.IsNullOrWhiteSpace(lastStatMsgDescription))
                {
                    return null;
                }
                else
                {
                    bool notFormatted = Regex.IsMatch(lastStatMsgDescription, @"\p{IsCyrillic}");
                    if (notFormatted)
                        return lastStatMsgDescription;

                    byte[] cp1251Bytes = Encoding.GetEncoding(1252).GetBytes(lastStatMsgDescription);

                    return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, cp1251Bytes));
                }
            }
        }

        /// <summary>
        /// PAN, DateTime, the IDs, AuthCode and ExpDate are returned exactly as the library gives
        /// them, with no null mapping or re-decoding.
        /// </summary>
        public string PAN => _bPOS1LibClass.PAN;

        public string DateTime => _bPOS1LibClass.DateTime;

        public string TerminalID => _bPOS1LibClass.TerminalID;

        public string MerchantID => _bPOS1LibClass.MerchantID;

        public string AuthCode => _bPOS1LibClass.AuthCode;

        public string ExpDate => _bPOS1LibClass.ExpDate;

        /// <summary>
        /// Uses the same repair as LastErrorDescription. Whitespace-only cardholder text is
        /// reported as null, not as an empty string.
        /// </summary>
        public string CardHolder
        {
            get
            {
                string cardholder = _bPOS1LibClass.CardHolder;
                if (string.IsNullOrWhiteSpace(cardholder))
                {
                    return null;
                }
                else
                {
                    bool notFormatted = Regex.IsMatch(cardholder, @"\p{IsCyrillic}");
                    if (notFormatted)
                        return cardholder;

                    byte[] cp1251Bytes = Encoding.GetEncoding(1252).GetBytes(cardholder);

                    return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, cp1251Bytes));
                }
            }
        }

        public string IssuerName
        {
            get
            {
                string issuerName = _bPOS1LibClass.IssuerName;
                if (string.IsNullOrWhiteSpace(issuerName))
                {
                    return null;
                }
                else
                {
                    bool notFormatted = Regex.IsMatch(issuerName, @"\p{IsCyrillic}");
                    if (notFormatted)
                        return issuerName;

                    byte[] cp1251Bytes = Encoding.GetEncoding(1252).GetBytes(issuerName);

                    return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, cp1251Bytes));
                }
            }
        }

        public string RRN => _bPOS1LibClass.RRN;

        public byte SignVerif => _bPOS1LibClass.SignVerif;

        /// <summary>
        /// Follows the same rule as the other repairing getters, but reads _bPOS1LibClass.Receipt
        /// afresh at each step instead of caching it in a local.
        /// </summary>
        public string Receipt
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_bPOS1LibClass.Receipt))
                {
                    return null;
                }
                else
                {
                    bool notFormatted = Regex.IsMatch(_bPOS1LibClass.Receipt, @"\p{IsCyrillic}");
                    if (notFormatted)
                        return _bPOS1LibClass.Receipt;

                    byte[] cp1251Bytes = Encoding.GetEncoding(1252).GetBytes(_bPOS1LibClass.Receipt);

                    return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, cp1251Bytes));
                }
            }
        }

        public string emvAID => _bPOS1LibClass.emvAID;

        public byte EntryMode => _bPOS1LibClass.EntryMode;

        public byte TxnType => _bPOS1LibClass.TxnType;

        public byte TermStatus => _bPOS1LibClass.TermStatus;

        public byte Key => _bPOS1LibClass.Key;

        /// <summary>
        /// Uses the same blank-to-null, Cyrillic-passthrough and code-page repair as the other text
        /// getters.
        /// </summary>
        public string Track3
        {
            get
            {
                string track3 = _bPOS1LibClass.Track3;
                if (string.IsNullOrWhiteSpace(track3))
                {
                    return null;
                }
                else
                {
                    bool notFormatted = Regex.IsMatch(track3, @"\p{IsCyrillic}");
                    if (notFormatted)
                        return track3;

                    byte[] cp1251Bytes = Encoding.GetEncoding(1252).GetBytes(track3);

                    return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, cp1251Bytes));
                }
            }
        }

        public byte TrnStatus => _bPOS1LibClass.TrnStatus;

        /// <summary>
        /// The currency text gets the repair, but CurrencyCode below is returned raw.
        /// </summary>
        public string Currency
        {
            get
            {
                string currency = _bPOS1LibClass.Currency;
                if (string.IsNullOrWhiteSpace(currency))
                {
                    return null;
                }
                else
                {
                    bool notFormatted = Regex.IsMatch(currency, @"\p{IsCyrillic}");
                    if (notFormatted)
                        return currency;

                    byte[] cp1251Bytes = Encoding.GetEncoding(1252).GetBytes(currency);

                    return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, cp1251Bytes));
                }
            }
        }

        public string RNK => _bPOS1LibClass.RNK;

        public string CurrencyCode => _bPOS1LibClass.CurrencyCode;

        /// <summary>
        /// Additional data text goes through the same null mapping and 1252-to-1251 repair.
        /// </summary>
        public string AddData
        {
            get
            {
                string addData = _bPOS1LibClass.AddData;
                if (string.IsNullOrWhiteSpace(addData))
                {
                    return null;
                }
                else
                {
                    bool notFormatted = Regex.IsMatch(addData, @"\p{IsCyrillic}");
                    if (notFormatted)
                        return addData;

                    byte[] cp1251Bytes = Encoding.GetEncoding(1252).GetBytes(addData);

                    return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, cp1251Bytes));
                }
            }
        }

        public string TerminalInfo => _bPOS1LibClass.TerminalInfo;

        /// <summary>
        /// Unlike the other repairing getters, it has no Cyrillic check, so non-blank text is
        /// always re-encoded through 1252 and decoded as 1251.
        /// </summary>
        public string DiscountName
        {
            get
            {
                string discountName = _bPOS1LibClass.DiscountName;
                if (string.IsNullOrWhiteSpace(discountName))
                {
                    return null;
                }
                else
                {
                    byte[] cp1251Bytes = Encoding.GetEncoding(1252).GetBytes(discountName);

                    return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, cp1251Bytes));
                }
            }
        }

        /// <summary>
        /// Like DiscountName, this converts every non-blank value without first checking for
        /// Cyrillic characters.
        /// </summary>
        public string ECRDataTM
        {
            get
            {
                string ecrDataTM = _bPOS1LibClass.ECRDataTM;
                if (string.IsNullOrWhiteSpace(ecrDataTM))
                {
                    return null;
                }
                else
                {
                    byte[] cp1251Bytes = Encoding.GetEncoding(1252).GetBytes(ecrDataTM);

                    return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, cp1251Bytes));
                }
            }
        }

        /// <summary>
        /// The remaining string and object results, such as LibraryVersion, ScenarioData and
        /// DataFile, are forwarded as-is.
        /// </summary>
        public string LibraryVersion => _bPOS1LibClass.LibraryVersion;

        public string ScenarioData => _bPOS1LibClass.ScenarioData;

        public string CryptedData => _bPOS1LibClass.CryptedData;

        public string ExtraCardData => _bPOS1LibClass.ExtraCardData;

        public object DataFile => _bPOS1LibClass.DataFile;

        public string PanHash => _bPOS1LibClass.PanHash;

        public byte SlipPrinted => _bPOS1LibClass.SlipPrinted;

        /// <summary>
        /// Amount is cast to uint. In an unchecked context a negative value wraps, so -1 reaches
        /// the library as 4294967295.
        /// </summary>
        public void CashAdvance(byte merchIdx, int amount, string currCode, byte accNumber)
        {
            _bPOS1LibClass.CashAdvance(merchIdx, (uint)amount, currCode, accNumber);
        }

        /// <summary>
        /// Takes a port name such as "COM3" and passes the library a byte port number.
        /// </summary>
        public void CommOpen(string port, int baudRate)
        {
            // Removes every case-sensitive "COM" and parses the rest as a byte: "COM3" becomes 3.
            // "com3" or "COMx" throws FormatException, "COM256" throws OverflowException, and a
            // null port throws before the library is called.
            _bPOS1LibClass.CommOpen(Convert.ToByte(port.Replace("COM", "")), baudRate);
        }

        /// <summary>
        /// Both amount and invoiceNum are cast to uint with the same wrap-around for negative
        /// values. bsRRN is passed through unchanged.
        /// </summary>
        public void Completion(byte merchIdx, int amount, string bsRRN, int invoiceNum)
        {
            _bPOS1LibClass.Completion(merchIdx, (uint)amount, bsRRN, (uint)invoiceNum);
        }

        /// <summary>
        /// Both amounts are cast to uint before the call.
        /// </summary>
        public void CorrectTransaction(int amount, int addAmount)
        {
            _bPOS1LibClass.CorrectTransaction((uint)amount, (uint)addAmount);
        }

        public void Deposit(byte merchIdx, int amount, string currCode, byte accNumber)
        {
            _bPOS1LibClass.Deposit(merchIdx, (uint)amount, currCode, accNumber);
        }

        public void Dispose()
        {
        }

        public void GetTxnDataByInv(int invoiceNum, byte merchIdx)
        {
            _bPOS1LibClass.GetTxnDataByInv((uint)invoiceNum, merchIdx);
        }

        public void GetTxnDataByOrder(int orderNum)
        {
            _bPOS1LibClass.GetTxnDataByOrder((uint)orderNum);
        }

        /// <summary>
        /// The order of amount, addAmount and merchIdx here differs from CashAdvance and Deposit,
        /// where merchIdx comes first.
        /// </summary>
        public void Purchase(int amount, int addAmount, byte merchIdx)
        {
            _bPOS1LibClass.Purchase((uint)amount, (uint)addAmount, merchIdx);
        }

        public void PurchaseService(byte merchIdx, int amount, string serviceParams)
        {
            _bPOS1LibClass.PurchaseService(merchIdx, (uint)amount, serviceParams);
        }

        /// <summary>
        /// The amounts are cast to uint, and merchIdx and bsRRN are forwarded unchanged.
        /// </summary>
        public void Refund(int amount, int addAmount, byte merchIdx, string bsRRN)
        {
            _bPOS1LibClass.Refund((uint)amount, (uint)addAmount, merchIdx, bsRRN);
        }

        public void ReqReceiptByInv(int invoiceNum, byte merchIdx)
        {
            _bPOS1LibClass.ReqReceiptByInv((uint)invoiceNum, merchIdx);
        }

        public void SelectApp(string appName, int appIdx)
        {
            _bPOS1LibClass.SelectApp(appName, (uint)appIdx);
        }

        public void SetScreen(int screenNumber)
        {
            _bPOS1LibClass.SetScreen((uint)screenNumber);
        }

        public void StartScenario(int scenarioId, string scenarioData)
        {
            _bPOS1LibClass.StartScenario((uint)scenarioId, scenarioData);
        }

        /// <summary>
        /// Forwards to the library's lower-camel-case useLogging method.
        /// </summary>
        public void UseLogging(byte loggingLevel, string filePath)
        {
            _bPOS1LibClass.useLogging(loggingLevel, filePath);
        }

        public void Void(int invoiceNum, byte merchIdx)
        {
            _bPOS1LibClass.Void((uint)invoiceNum, merchIdx);
        }
        
        public void ReqCurrReceipt()
        {
            _bPOS1LibClass.ReqCurrReceipt();
        }

        /// <summary>
        /// The port is passed as a string, unlike CommOpen, which parses a number out of its
        /// argument.
        /// </summary>
        public void CommOpenTCP(string ip, string port)
        {
            _bPOS1LibClass.CommOpenTCP(ip, port);
        }

        /// <summary>
        /// Forwards the int baud rate without a cast. No port is supplied, so the choice of port is
        /// left to the library.
        /// </summary>
        public void CommOpenAuto(int baudRate)
        {
            _bPOS1LibClass.CommOpenAuto(baudRate);
        }

        /// <summary>
        /// Delegates closing to the library.
        /// </summary>
        public void CommClose()
        {
            _bPOS1LibClass.CommClose();
        }

        public void Settlement(byte merchIdx)
        {
            _bPOS1LibClass.Settlement(merchIdx);
        }

        public void PrintBatchTotals(byte merchIdx)
        {
            _bPOS1LibClass.PrintBatchTotals(merchIdx);
        }

        public void Confirm()
        {
            _bPOS1LibClass.Confirm();
        }

        public void Cancel()
        {
            _bPOS1LibClass.Cancel();
        }

        public void GetTxnNum()
        {
            _bPOS1LibClass.GetTxnNum();
        }

        public void GetBatchTotals(byte merchIdx)
        {
            _bPOS1LibClass.GetBatchTotals(merchIdx);
        }

        public void CheckConnection(byte merchIdx)
        {
            _bPOS1LibClass.CheckConnection(merchIdx);
        }

        public void PrintLastSettleCopy(byte merchIdx)
        {
            _bPOS1LibClass.PrintLastSettleCopy(merchIdx);
        }

        public void PrintBatchJournal(byte merchIdx)
        {
            _bPOS1LibClass.PrintBatchJournal(merchIdx);
        }

        public void SetErrorLang(byte errLanguage)
        {
            _bPOS1LibClass.SetErrorLang(errLanguage);
        }

        public void SetControlMode(bool isCtrlMode)
        {
            _bPOS1LibClass.SetControlMode(isCtrlMode);
        }

        public void ReadKey(byte timeOut)
        {
            _bPOS1LibClass.ReadKey(timeOut);
        }

        public void DisplayText(byte beep)
        {
            _bPOS1LibClass.DisplayText(beep);
        }

        /// <summary>
        /// Passes row, column, text and invert flag unchanged. The text is not put through the
        /// code-page conversion used by the getters.
        /// </summary>
        public void SetLine(byte row, byte col, string text, byte invert)
        {
            _bPOS1LibClass.SetLine(row, col, text, invert);
        }

        public void ExchangeStatuses(byte status)
        {
            _bPOS1LibClass.ExchangeStatuses(status);
        }

        public void ReadCard()
        {
            _bPOS1LibClass.ReadCard();
        }

        public void Balance(byte merchIdx, string currCode, byte accNumber)
        {
            _bPOS1LibClass.Balance(merchIdx, currCode, accNumber);
        }

        public void IdentifyCard(byte merchIdx, string currCode, byte accNumber)
        {
            _bPOS1LibClass.IdentifyCard(merchIdx, currCode, accNumber);
        }

        public void POSGetInfo()
        {
            _bPOS1LibClass.POSGetInfo();
        }

        public void POSExTransaction()
        {
            _bPOS1LibClass.POSExTransaction();
        }

        public void CloseApp()
        {
            _bPOS1LibClass.CloseApp();
        }

        public void SetExtraPrintData(string extraPrintData)
        {
            _bPOS1LibClass.SetExtraPrintData(extraPrintData);
        }

        /// <summary>
        /// The path and both byte codes are passed as given.
        /// </summary>
        public void SendFile(string fullPath, byte dataType, byte command)
        {
            _bPOS1LibClass.SendFile(fullPath, dataType, command);
        }

        public void SetExtraXmlData(string extraXmlData)
        {
            _bPOS1LibClass.SetExtraXmlData(extraXmlData);
        }

        public void ReadBankCard()
        {
            _bPOS1LibClass.ReadBankCard();
        }

        public void ReqDataFile()
        {
            _bPOS1LibClass.ReqDataFile();
        }

        public void Ping()
        {
            _bPOS1LibClass.Ping();
        }

        public void CheckTerminal()
        {
            _bPOS1LibClass.CheckTerminal();
        }

        /// <summary>
        /// Forwards the MAC type and key string unchanged.
        /// </summary>
        public void UseMac(byte macType, string key)
        {
            _bPOS1LibClass.UseMac(macType, key);
        }
    }
}
