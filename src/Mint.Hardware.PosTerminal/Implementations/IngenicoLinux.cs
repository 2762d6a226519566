/*
 * Connects the IIngenicoWrapper interface to a native Ingenico terminal library on Linux. Every
 * method and property forwards to the entry points inherited from IngenicoCppWrapper, passing the
 * inherited handle _o. Operation methods such as Purchase, Refund or Settlement return nothing, so
 * their outcome can only be read afterwards through the properties, and each property queries the
 * same handle on every get. Numbers arrive as uint or byte and are cast to int where the interface
 * asks for int. Text arrives in a StringBuilder, or for the receipt in a raw byte buffer, of
 * MAX_STRING_SIZE. A static constructor registers the code-page encodings that the receipt
 * conversion needs.
 */
using System;
using System.Text;
using Mint.Hardware.PosTerminal.Ingenico.Interfaces;

namespace Mint.Hardware.PosTerminal.Ingenico.Implementations
{
    /// <summary>
    /// Besides the constant, this class declares no state of its own: the handle _o and every
    /// native entry point come from IngenicoCppWrapper, so instances differ only in the handle they
    /// inherit.
    /// </summary>
    public class IngenicoLinux : IngenicoCppWrapper, IIngenicoWrapper, System.IDisposable
    {
        /// <summary>
        /// Used both as the capacity of each text buffer and as the length handed to the native
        /// getter, so the size the native side is told matches what was allocated. Receipt treats
        /// it as a byte count, while the StringBuilder getters treat it as a character capacity.
        /// </summary>
        private const int MAX_STRING_SIZE = 1000;

        /// <summary>
        /// Runs once per process, before the first instance or static member is used. On .NET Core
        /// and later, Encoding.GetEncoding(1251) in Receipt throws NotSupportedException unless
        /// this provider has been registered, because only a few encodings are built in.
        /// </summary>
        static IngenicoLinux()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public Byte LastResult
        {
            get
            {
                Byte rtn;
                // The native getter fills rtn through an out parameter. Because nothing is cached,
                // the value reflects whatever the handle holds at the moment of the read, so reads
                // taken before and after another operation can differ.
                get_LastResult(_o, out rtn);
                return rtn;
            }
        }

        public Byte LastErrorCode
        {
            get
            {
                Byte rtn;
                get_LastErrorCode(_o, out rtn);
                return rtn;
            }
        }

        public string LastErrorDescription
        {
            get
            {
                // Capacity is reserved up front because the getter is told MAX_STRING_SIZE as the
                // buffer length. The same pattern repeats in every text property below except
                // Receipt.
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_LastErrorDescription(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public Byte LastStatMsgCode
        {
            get
            {
                Byte rtn;
                get_LastStatMsgCode(_o, out rtn);
                return rtn;
            }
        }

        public string LastStatMsgDescription
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_LastStatMsgDescription(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        /// <summary>
        /// The native value is unsigned, and the cast in the default unchecked context keeps the
        /// bit pattern. Values above int.MaxValue therefore come back negative: 3000000000 reads as
        /// -1294967296.
        /// </summary>
        public int ResponseCode
        {
            get
            {
                uint rtn;
                get_ResponseCode(_o, out rtn);
                return (int)rtn;
            }
        }

        public string PAN
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_PAN(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        /// <summary>
        /// Inside this class the unqualified name DateTime resolves to this property, so any code
        /// here that needs the type must write System.DateTime. The value is returned as text,
        /// exactly as the native getter wrote it.
        /// </summary>
        public string DateTime
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_DateTime(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string TerminalID
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_TerminalID(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string MerchantID
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_MerchantID(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string AuthCode
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_AuthCode(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string ExpDate
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_ExpDate(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string CardHolder
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_CardHolder(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string IssuerName
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_IssuerName(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public int InvoiceNum
        {
            get
            {
                uint rtn;
                get_InvoiceNum(_o, out rtn);
                return (int)rtn;
            }
        }

        public string RRN
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_RRN(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        /// <summary>
        /// Each totals amount and count below goes through the same unsigned-to-int cast as
        /// ResponseCode, with the same wraparound above int.MaxValue.
        /// </summary>
        public int TotalsDebitAmt
        {
            get
            {
                uint rtn;
                get_TotalsDebitAmt(_o, out rtn);
                return (int)rtn;
            }
        }

        public int TotalsDebitNum
        {
            get
            {
                uint rtn;
                get_TotalsDebitNum(_o, out rtn);
                return (int)rtn;
            }
        }

        public int TotalsCreditAmt
        {
            get
            {
                uint rtn;
                get_TotalsCreditAmt(_o, out rtn);
                return (int)rtn;
            }
        }

        public int TotalsCreditNum
        {
            get
            {
                uint rtn;
                get_TotalsCreditNum(_o, out rtn);
                return (int)rtn;
            }
        }

        public int TotalsCancelledAmt
        {
            get
            {
                uint rtn;
                get_TotalsCancelledAmt(_o, out rtn);
                return (int)rtn;
            }
        }

        public int TotalsCancelledNum
        {
            get
            {
                uint rtn;
                get_TotalsCancelledNum(_o, out rtn);
                return (int)rtn;
            }
        }

        public Byte SignVerif
        {
            get
            {
                Byte rtn;
                get_SignVerif(_o, out rtn);
                return rtn;
            }
        }

        public int TxnNum
        {
            get
            {
                uint rtn;
                get_TxnNum(_o, out rtn);
                return (int)rtn;
            }
        }

        public int Amount
        {
            get
            {
                uint rtn;
                get_Amount(_o, out rtn);
                return (int)rtn;
            }
        }

        public int AddAmount
        {
            get
            {
                uint rtn;
                get_AddAmount(_o, out rtn);
                return (int)rtn;
            }
        }

        public string Receipt
        {
            get
            {
                // The runtime zero-fills a new array, so any bytes the native call leaves
                // untouched stay 0 and become trailing NUL characters after conversion.
                byte[] receiptBytes = new byte[MAX_STRING_SIZE];
                get_Receipt(_o, receiptBytes, MAX_STRING_SIZE);
                // Encoding.Convert recodes all MAX_STRING_SIZE bytes from code page 1251 to UTF-8,
                // and GetString then decodes the result. TrimEnd removes only the trailing NUL
                // padding. For example, a 40-byte receipt gives 40 characters plus 960 NULs, and
                // the NULs are trimmed. A zero byte inside the text is kept.
                return Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding(1251), Encoding.UTF8, receiptBytes)).TrimEnd('\0');
            }
        }

        public string emvAID
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_emvAID(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public Byte EntryMode
        {
            get
            {
                Byte rtn;
                get_EntryMode(_o, out rtn);
                return rtn;
            }
        }

        public Byte TxnType
        {
            get
            {
                Byte rtn;
                get_TxnType(_o, out rtn);
                return rtn;
            }
        }

        public Byte TermStatus
        {
            get
            {
                Byte rtn;
                get_TermStatus(_o, out rtn);
                return rtn;
            }
        }

        public Byte Key
        {
            get
            {
                Byte rtn;
                get_Key(_o, out rtn);
                return rtn;
            }
        }

        public string Track3
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_Track3(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public Byte TrnStatus
        {
            get
            {
                Byte rtn;
                get_TrnStatus(_o, out rtn);
                return rtn;
            }
        }

        public string Currency
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_Currency(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public int TrnBatchNum
        {
            get
            {
                uint rtn;
                get_TrnBatchNum(_o, out rtn);
                return (int)rtn;
            }
        }

        public string RNK
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_RNK(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string CurrencyCode
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_CurrencyCode(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string AddData
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_AddData(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string TerminalInfo
        {
            get
            {
                // Both attempts share this one builder, so the fallback getter writes into
                // whatever the first getter left behind.
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                try
                {
                     // An exception from this getter does not end the property. Its message goes
                     // to the console and control falls through to the emptiness check.
                     get_TerminalInfo(_o, rtn, MAX_STRING_SIZE);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                
                // Non-empty text from get_TerminalInfo is returned at once. Only an empty result,
                // whether from an exception or from an empty native answer, moves on to
                // get_TeminalInfo.
                if (rtn.ToString() != "")
                    return rtn.ToString();
                try
                {
                    // This is the fallback getter, get_TeminalInfo. If it throws too, its message
                    // is logged and the builder's current content is returned, which may be an
                    // empty string.
                    get_TeminalInfo(_o, rtn, MAX_STRING_SIZE);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                
                return rtn.ToString();
            }
        }

        public string DiscountName
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_DiscountName(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public int DiscountAttribute
        {
            get
            {
                uint rtn;
                get_DiscountAttribute(_o, out rtn);
                // Like the other uint getters, this reaches callers as a signed int.
                return (int)rtn;
            }
        }

        public string ECRDataTM
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_ECRDataTM(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string LibraryVersion
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_LibraryVersion(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string ScenarioData
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_ScenarioData(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public int CompletionInvoiceNum
        {
            get
            {
                uint rtn;
                get_CompletionInvoiceNum(_o, out rtn);
                return (int)rtn;
            }
        }

        public int FlagAcquirer
        {
            get
            {
                uint rtn;
                get_FlagAcquirer(_o, out rtn);
                return (int)rtn;
            }
        }

        public string CryptedData
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_CryptedData(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string ExtraCardData
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_ExtraCardData(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        /// <summary>
        /// Declared as object to match the interface, but the value is always a string, built the
        /// same way as in the other text properties.
        /// </summary>
        public object DataFile
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_DataFile(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        public string PanHash
        {
            get
            {
                StringBuilder rtn = new StringBuilder(MAX_STRING_SIZE);
                get_PanHash(_o, rtn, MAX_STRING_SIZE);
                return rtn.ToString();
            }
        }

        /// <summary>
        /// Same byte pattern as the other status-style properties: one native call per read, with
        /// no conversion.
        /// </summary>
        public byte SlipPrinted
        {
            get
            {
                Byte rtn;
                get_SlipPrinted(_o, out rtn);
                return rtn;
            }
        }

        public void CommOpen(string port, int baudRate)
        {
            // Opens the connection from a port name and a baud rate. The baud rate is passed as
            // int here, whereas CommOpenAuto converts it to uint.
            IngenicoCppWrapper.CommOpen(_o, port, baudRate);
        }

        public void CommOpenTCP(string ip, string port)
        {
            // Both the address and the port are passed as strings, with no parsing or validation
            // on this side.
            IngenicoCppWrapper.CommOpenTCP(_o, ip, port);
        }

        public void CommOpenAuto(int baudRate)
        {
            // The cast is unchecked, so a negative baud rate wraps: -1 reaches the native side as
            // 4294967295.
            IngenicoCppWrapper.CommOpenAuto(_o, (uint)baudRate);
        }

        public void CommClose()
        {
            IngenicoCppWrapper.CommClose(_o);
        }

        public void Purchase(int amount, int addAmount, byte merchIdx)
        {
            // Amounts are cast to uint without a range check. A negative amount therefore reaches
            // the native side as a large positive number: -100 becomes 4294967196. The same
            // applies to every int-to-uint argument below.
            IngenicoCppWrapper.Purchase(_o, (uint)amount, (uint)addAmount, merchIdx);
        }

        public void Refund(int amount, int addAmount, byte merchIdx, string bsRRN)
        {
            // bsRRN is wrapped in a new StringBuilder to fit the base signature. The builder holds
            // the string's text, or is empty when bsRRN is null. Completion, by contrast, passes
            // its bsRRN as a plain string.
            IngenicoCppWrapper.Refund(_o, (uint)amount, (uint)addAmount, merchIdx, new StringBuilder(bsRRN));
        }

        public void Void(int invoiceNum, byte merchIdx)
        {
            // The invoice number is converted with the same unchecked uint cast as the amounts in
            // Purchase.
            IngenicoCppWrapper.Void(_o, (uint)invoiceNum, merchIdx);
        }

        public void Settlement(byte merchIdx)
        {
            IngenicoCppWrapper.Settlement(_o, merchIdx);
        }

        public void PrintBatchTotals(byte merchIdx)
        {
            IngenicoCppWrapper.PrintBatchTotals(_o, merchIdx);
        }

        public void Confirm()
        {
            IngenicoCppWrapper.Confirm(_o);
        }

        public void Cancel()
        {
            IngenicoCppWrapper.Cancel(_o);
        }

        public void GetTxnNum()
        {
            IngenicoCppWrapper.GetTxnNum(_o);
        }

        public void GetTxnDataByOrder(int orderNum)
        {
            // orderNum is cast to uint, so -1 reaches the native side as 4294967295.
            IngenicoCppWrapper.GetTxnDataByOrder(_o, (uint)orderNum);
        }

        public void GetTxnDataByInv(int invoiceNum, byte merchIdx)
        {
            IngenicoCppWrapper.GetTxnDataByInv(_o, (uint)invoiceNum, merchIdx);
        }

        public void GetBatchTotals(byte merchIdx)
        {
            IngenicoCppWrapper.GetBatchTotals(_o, merchIdx);
        }

        public void CheckConnection(byte merchIdx)
        {
            IngenicoCppWrapper.CheckConnection(_o, merchIdx);
        }

        public void PrintLastSettleCopy(byte merchIdx)
        {
            IngenicoCppWrapper.PrintLastSettleCopy(_o, merchIdx);
        }

        public void PrintBatchJournal(byte merchIdx)
        {
            IngenicoCppWrapper.PrintBatchJournal(_o, merchIdx);
        }

        public void ReqCurrReceipt()
        {
            IngenicoCppWrapper.ReqCurrReceipt(_o);
        }

        public void ReqReceiptByInv(int invoiceNum, byte merchIdx)
        {
            IngenicoCppWrapper.ReqReceiptByInv(_o, (uint)invoiceNum, merchIdx);
        }

        public void SetErrorLang(byte errLanguage)
        {
            IngenicoCppWrapper.SetErrorLang(_o, errLanguage);
        }

        public void SetControlMode(bool isCtrlMode)
        {
            IngenicoCppWrapper.SetControlMode(_o, isCtrlMode);
        }

        public void ReadKey(byte timeOut)
        {
            IngenicoCppWrapper.ReadKey(_o, timeOut);
        }

        public void DisplayText(byte beep)
        {
            IngenicoCppWrapper.DisplayText(_o, beep);
        }

        /// <summary>
        /// row, col and invert are passed as bytes unchanged, and text is passed as a plain string,
        /// not wrapped in a StringBuilder.
        /// </summary>
        public void SetLine(byte row, byte col, string text, byte invert)
        {
            IngenicoCppWrapper.SetLine(_o, row, col, text, invert);
        }

        public void ExchangeStatuses(byte status)
        {
            IngenicoCppWrapper.ExchangeStatuses(_o, status);
        }

        public void Completion(byte merchIdx, int amount, string bsRRN, int invoiceNum)
        {
            // The argument order differs from Refund: merchIdx comes first, then the amount, then
            // bsRRN as a plain string, then the invoice number. Both numbers go through unchecked
            // uint casts.
            IngenicoCppWrapper.Completion(_o, merchIdx, (uint)amount, bsRRN, (uint)invoiceNum);
        }

        public void ReadCard()
        {
            IngenicoCppWrapper.ReadCard(_o);
        }

        public void Balance(byte merchIdx, string currCode, byte accNumber)
        {
            // currCode is wrapped in a StringBuilder here and in IdentifyCard, so a null currCode
            // becomes empty text. Deposit and CashAdvance hand currCode over as a plain string
            // instead.
            IngenicoCppWrapper.Balance(_o, merchIdx, new StringBuilder(currCode), accNumber);
        }

        public void Deposit(byte merchIdx, int amount, string currCode, byte accNumber)
        {
            // The amount goes through the unchecked uint cast, and currCode is passed as given,
            // including null.
            IngenicoCppWrapper.Deposit(_o, merchIdx, (uint)amount, currCode, accNumber);
        }

        public void PurchaseService(byte merchIdx, int amount, string serviceParams)
        {
            // serviceParams goes through the same StringBuilder wrapping as in Refund.
            IngenicoCppWrapper.PurchaseService(_o, merchIdx, (uint)amount, new StringBuilder(serviceParams));
        }

        public void IdentifyCard(byte merchIdx, string currCode, byte accNumber)
        {
            IngenicoCppWrapper.IdentifyCard(_o, merchIdx, new StringBuilder(currCode), accNumber);
        }

        public void POSGetInfo()
        {
            IngenicoCppWrapper.POSGetInfo(_o);
        }

        public void POSExTransaction()
        {
            IngenicoCppWrapper.POSExTransaction(_o);
        }

        public void SelectApp(string appName, int appIdx)
        {
            // appIdx is cast to uint, while appName is passed unchanged.
            IngenicoCppWrapper.SelectApp(_o, appName, (uint)appIdx);
        }

        public void CloseApp()
        {
            IngenicoCppWrapper.CloseApp(_o);
        }

        public void StartScenario(int scenarioId, string scenarioData)
        {
            // scenarioId is cast to uint, and the scenario text is passed unchanged. Any result
            // can be read back through the ScenarioData property.
            IngenicoCppWrapper.StartScenario(_o, (uint)scenarioId, scenarioData);
        }

        public void SetExtraPrintData(string extraPrintData)
        {
            IngenicoCppWrapper.SetExtraPrintData(_o, extraPrintData);
        }

        public void UseLogging(byte loggingLevel, string filePath)
        {
            // The logging level and file path are passed through unchanged; this class does no
            // path handling.
            IngenicoCppWrapper.UseLogging(_o, loggingLevel, filePath);
        }

        public void SendFile(string fullPath, byte dataType, byte command)
        {
            IngenicoCppWrapper.SendFile(_o, fullPath, dataType, command);
        }

        public void SetScreen(int screenNumber)
        {
            // screenNumber goes through the same unchecked uint cast as the other numeric
            // arguments.
            IngenicoCppWrapper.SetScreen(_o, (uint)screenNumber);
        }

        public void CorrectTransaction(int amount, int addAmount)
        {
            // Both amounts are cast to uint the same way as in Purchase.
            IngenicoCppWrapper.CorrectTransaction(_o, (uint)amount, (uint)addAmount);
        }

        public void SetExtraXmlData(string extraXmlData)
        {
            IngenicoCppWrapper.SetExtraXmlData(_o, extraXmlData);
        }

        public void CashAdvance(byte merchIdx, int amount, string currCode, byte accNumber)
        {
            // Same argument layout as Deposit: merchIdx, the amount cast to uint, currCode as a
            // plain string, then accNumber.
            IngenicoCppWrapper.CashAdvance(_o, merchIdx, (uint)amount, currCode, accNumber);
        }

        public void ReadBankCard()
        {
            IngenicoCppWrapper.ReadBankCard(_o);
        }

        public void ReqDataFile()
        {
            IngenicoCppWrapper.ReqDataFile(_o);
        }

        public void Ping()
        {
            IngenicoCppWrapper.Ping(_o);
        }

        public void CheckTerminal()
        {
            IngenicoCppWrapper.CheckTerminal(_o);
        }

        public void UseMac(byte macType, string key)
        {
            // macType and key are forwarded unchanged. The key string is not copied into a
            // StringBuilder and is not altered on this side.
            IngenicoCppWrapper.UseMac(_o, macType, key);
        }
    }
}
