// Replaces the vendor's libBPOSLib.so (class CBPOSECRClient), which can't be had here: a small working client of the
// stand-ins' ECR line protocol (README.md, "The stand-ins' ECR link") over TCP or a serial line, with exactly the
// members that IngenicoCppWrapper imports. On a real register the vendor's library takes its place.
// CommOpenAuto tries the ports that the variable BPOSLIB_PORTS names (glob patterns split by spaces),
// by default "/dev/ttyACM* /dev/ttyUSB*".
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <iterator>
#include <map>
#include <string>
#include <vector>
#include <fcntl.h>
#include <glob.h>
#include <iconv.h>
#include <netdb.h>
#include <poll.h>
#include <sys/socket.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

enum ReturnCodes
{
    ECRC_OK = 0, ECRC_FAIL, ECRC_FAILEDTOOPENPORT, ECRC_FAILEDTOENUMETAREPORTS, ECRC_FAILEDTOCONNECT, ECRC_NOTOPENED,
    ECRC_DISCONNECTED = 11, ECRC_RECVTIMEOUT, ECRC_READ_FILE = 15
};

static const int AnswerTimeout = 10000;

#define BPOS_TEXT(X) X(LastErrorDescription) X(LastStatMsgDescription) X(PAN) X(DateTime) X(TerminalID) X(MerchantID) \
    X(AuthCode) X(ExpDate) X(CardHolder) X(IssuerName) X(RRN) X(Receipt) X(emvAID) X(Track3) X(RNK) X(CurrencyCode) \
    X(AddData) X(TerminalInfo) X(DiscountName) X(ECRDataTM) X(LibraryVersion) X(ScenarioData) X(CryptedData) \
    X(ExtraCardData) X(DataFile) X(PanHash)
#define BPOS_BYTE(X) X(LastResult) X(LastErrorCode) X(LastStatMsgCode) X(SignVerif) X(EntryMode) X(TxnType) \
    X(TermStatus) X(Key) X(TrnStatus) X(SlipPrinted)
#define BPOS_UINT(X) X(ResponseCode) X(InvoiceNum) X(CompletionInvoiceNum) X(TotalsDebitAmt) X(TotalsDebitNum) \
    X(TotalsCreditAmt) X(TotalsCreditNum) X(TotalsCancelledAmt) X(TotalsCancelledNum) X(TxnNum) X(Amount) \
    X(AddAmount) X(TrnBatchNum) X(DiscountAttribute) X(FlagAcquirer)

#define DECLARE_TEXT(name) int get_##name(char* val, int maxSize);
#define DECLARE_BYTE(name) int get_##name(unsigned char& val);
#define DECLARE_UINT(name) int get_##name(unsigned int& val);

class CBPOSECRClient
{
public:
    CBPOSECRClient();
    ~CBPOSECRClient();
    int CommOpen(const char* port, unsigned int baudRate);
    int CommOpenTCP(const char* ip, const char* port);
    int CommOpenAuto(unsigned int baudRate);
    int CommClose();
    int Purchase(unsigned int amount, unsigned int addAmount, unsigned char merchIdx);
    int Refund(unsigned int amount, unsigned int addAmount, unsigned char merchIdx, char* rrn);
    int Void(unsigned int invoiceNum, unsigned char merchIdx);
    int Settlement(unsigned char merchIdx);
    int PrintBatchTotals(unsigned char merchIdx);
    int Confirm();
    int Cancel();
    int GetTxnNum();
    int GetTxnDataByOrder(unsigned int orderNum);
    int GetTxnDataByInv(unsigned int invoiceNum, unsigned char merchIdx);
    int GetBatchTotals(unsigned char merchIdx);
    int CheckConnection(unsigned char merchIdx);
    int PrintLastSettleCopy(unsigned char merchIdx);
    int PrintBatchJournal(unsigned char merchIdx);
    int ReqCurrReceipt();
    int ReqReceiptByInv(unsigned int invoiceNum, unsigned char merchIdx);
    int SetErrorLang(unsigned char errorLanguage);
    int SetControlMode(bool isCtrlMode);
    int ReadKey(unsigned char timeOut);
    int DisplayText(unsigned char beep);
    int SetLine(unsigned char row, unsigned char col, const char* text, unsigned char invert);
    int ExchangeStatuses(unsigned char status);
    int Completion(unsigned char merchIdx, unsigned int amount, const char* rrn, unsigned int invoiceNum);
    int ReadCard();
    int Balance(unsigned char merchIdx, const char* currCode, unsigned char accNumber);
    int Deposit(unsigned char merchIdx, unsigned int amount, const char* currCode, unsigned char accNumber);
    int PurchaseService(unsigned char merchIdx, unsigned int amount, char* serviceParams);
    int IdentifyCard(unsigned char merchIdx, char* currCode, unsigned char accNumber);
    int POSGetInfo();
    int POSExTransaction();
    int SelectApp(const char* appName, unsigned int appIdx);
    int CloseApp();
    int StartScenario(unsigned int scenarioId, const char* scenarioData);
    int SetExtraPrintData(const char* extraPrintData);
    int useLogging(unsigned char loggingLevel, const char* filePath);
    int SendFile(const char* fullPath, unsigned char dataType, unsigned char command);
    int SetScreen(unsigned int screenNumber);
    int CorrectTransaction(unsigned int amount, unsigned int addAmount);
    int SetExtraXmlData(const char* extraXmlData);
    int CashAdvance(unsigned char merchIdx, unsigned int amount, const char* currCode, unsigned char accNumber);
    int ReadBankCard();
    int ReqDataFile();
    int ping();
    int CheckTerminal();
    int UseMac(unsigned char type, const char* key);
    BPOS_TEXT(DECLARE_TEXT)
    BPOS_BYTE(DECLARE_BYTE)
    BPOS_UINT(DECLARE_UINT)

private:
    int fd = -1;
    std::string input;
    std::string logPath;
    std::map<std::string, std::string> fields;

    int result(int code, const std::string& description);
    int request(const std::vector<std::string>& words, int extraMs = 0);
    bool readLine(std::string& line, long long deadline);
    unsigned int number(const char* name);
};

// Text crosses the link in CP1251 and this library's callers in UTF-8; Receipt alone is handed on as its raw CP1251 bytes.
static std::string convert(const std::string& text, const char* to, const char* from)
{
    std::string converted(text.size() * 4, '\0');
    char* in = const_cast<char*>(text.data());
    char* out = &converted[0];
    size_t inLeft = text.size(), outLeft = converted.size();
    iconv_t cd = iconv_open(to, from);
    if (cd == (iconv_t)-1)
        return text;
    iconv(cd, &in, &inLeft, &out, &outLeft);
    iconv_close(cd);
    converted.resize(converted.size() - outLeft);
    return converted;
}

static std::string N(unsigned int value) { return std::to_string(value); }
static std::string S(const char* text) { return convert(text ? text : "", "CP1251//TRANSLIT", "UTF-8"); }

static long long nowMs()
{
    timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return now.tv_sec * 1000LL + now.tv_nsec / 1000000;
}

static std::string escape(const std::string& raw)
{
    std::string escaped;
    for (char c : raw)
    {
        const char* special = c ? strchr("\\\t\n\r", c) : nullptr;
        if (special)
            escaped += std::string("\\") + "\\tnr"[special - "\\\t\n\r"];
        else
            escaped += c;
    }
    return escaped;
}

static std::string unescape(const std::string& escaped)
{
    std::string raw;
    for (size_t i = 0; i < escaped.size(); i++)
    {
        const char* special = escaped[i] == '\\' && i + 1 < escaped.size() ? strchr("\\tnr", escaped[++i]) : nullptr;
        raw += special ? "\\\t\n\r"[special - "\\tnr"] : escaped[i];
    }
    return raw;
}

static speed_t speed(unsigned int baudRate)
{
    switch (baudRate)
    {
        case 9600: return B9600;
        case 19200: return B19200;
        case 38400: return B38400;
        case 57600: return B57600;
        default: return B115200;
    }
}

CBPOSECRClient::CBPOSECRClient() { fields["LibraryVersion"] = "BPOSLib stand-in 1.0"; }

CBPOSECRClient::~CBPOSECRClient() { CommClose(); }

int CBPOSECRClient::result(int code, const std::string& description)
{
    fields["LastResult"] = code == ECRC_OK ? "0" : "1";
    fields["LastErrorCode"] = N(code);
    fields["LastErrorDescription"] = description;
    return code;
}

unsigned int CBPOSECRClient::number(const char* name)
{
    return strtoul(fields[name].c_str(), nullptr, 10);
}

int CBPOSECRClient::CommOpen(const char* port, unsigned int baudRate)
{
    CommClose();
    fd = open(port, O_RDWR | O_NOCTTY);
    termios settings;
    if (fd < 0 || tcgetattr(fd, &settings) != 0)
    {
        CommClose();
        return result(ECRC_FAILEDTOOPENPORT, "Failed to open port");
    }
    cfmakeraw(&settings);
    cfsetspeed(&settings, speed(baudRate));
    tcsetattr(fd, TCSANOW, &settings);
    return result(ECRC_OK, "");
}

int CBPOSECRClient::CommOpenTCP(const char* ip, const char* port)
{
    CommClose();
    addrinfo hints = {}, *found = nullptr;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(ip, port, &hints, &found) == 0)
    {
        fd = socket(found->ai_family, SOCK_STREAM, 0);
        if (fd >= 0 && connect(fd, found->ai_addr, found->ai_addrlen) != 0)
            CommClose();
        freeaddrinfo(found);
    }
    return fd < 0 ? result(ECRC_FAILEDTOCONNECT, "Failed to connect") : result(ECRC_OK, "");
}

int CBPOSECRClient::CommOpenAuto(unsigned int baudRate)
{
    const char* patterns = getenv("BPOSLIB_PORTS");
    std::string list = patterns ? patterns : "/dev/ttyACM* /dev/ttyUSB*";
    size_t start = 0;
    while (start < list.size())
    {
        size_t end = list.find(' ', start);
        std::string pattern = list.substr(start, end == std::string::npos ? std::string::npos : end - start);
        start = end == std::string::npos ? list.size() : end + 1;
        glob_t ports;
        if (pattern.empty() || glob(pattern.c_str(), 0, nullptr, &ports) != 0)
            continue;
        for (size_t i = 0; i < ports.gl_pathc; i++)
        {
            if (CommOpen(ports.gl_pathv[i], baudRate) == ECRC_OK && ping() == ECRC_OK)
            {
                globfree(&ports);
                return ECRC_OK;
            }
            CommClose();
        }
        globfree(&ports);
    }
    return result(ECRC_FAILEDTOENUMETAREPORTS, "No port answers");
}

int CBPOSECRClient::CommClose()
{
    if (fd >= 0)
        close(fd);
    fd = -1;
    input.clear();
    return result(ECRC_OK, "");
}

bool CBPOSECRClient::readLine(std::string& line, long long deadline)
{
    size_t end;
    while ((end = input.find('\n')) == std::string::npos)
    {
        pollfd ready = { fd, POLLIN, 0 };
        long long wait = deadline - nowMs();
        if (poll(&ready, 1, wait > 0 ? (int)wait : 0) <= 0)
            throw ECRC_RECVTIMEOUT;
        char chunk[4096];
        ssize_t got = read(fd, chunk, sizeof chunk);
        if (got <= 0)
            throw ECRC_DISCONNECTED;
        input.append(chunk, got);
    }
    line = input.substr(0, end);
    input.erase(0, end + 1);
    return !line.empty();
}

int CBPOSECRClient::request(const std::vector<std::string>& words, int extraMs)
{
    if (fd < 0)
        return result(ECRC_NOTOPENED, "Port is not opened");
    std::string line, answer;
    for (const std::string& word : words)
        line += (line.empty() ? "" : "\t") + escape(word);
    line += "\n";
    try
    {
        if (write(fd, line.data(), line.size()) != (ssize_t)line.size())
            throw ECRC_DISCONNECTED;
        long long deadline = nowMs() + AnswerTimeout + extraMs;
        std::string field;
        while (readLine(field, deadline))
        {
            size_t eq = field.find('=');
            fields[field.substr(0, eq)] = unescape(field.substr(eq + 1));
            answer += field + "\n";
        }
    }
    catch (ReturnCodes code)
    {
        if (code == ECRC_DISCONNECTED)
            CommClose();
        result(code, code == ECRC_DISCONNECTED ? "The link dropped" : "No answer in time");
    }
    if (!logPath.empty())
        std::ofstream(logPath, std::ios::app) << line << answer << "\n";
    return number("LastResult") == 0 ? ECRC_OK : (int)number("LastErrorCode");
}

int CBPOSECRClient::useLogging(unsigned char loggingLevel, const char* filePath)
{
    logPath = loggingLevel > 0 ? filePath : "";
    return result(ECRC_OK, "");
}

int CBPOSECRClient::SendFile(const char* fullPath, unsigned char dataType, unsigned char command)
{
    std::ifstream file(fullPath, std::ios::binary);
    if (!file)
        return result(ECRC_READ_FILE, "Failed to read the file");
    std::string data((std::istreambuf_iterator<char>(file)), std::istreambuf_iterator<char>());
    return request({ "SendFile", N(dataType), N(command), data });
}

int CBPOSECRClient::Purchase(unsigned int amount, unsigned int addAmount, unsigned char merchIdx) { return request({ "Purchase", N(amount), N(addAmount), N(merchIdx) }); }
int CBPOSECRClient::Refund(unsigned int amount, unsigned int addAmount, unsigned char merchIdx, char* rrn) { return request({ "Refund", N(amount), N(addAmount), N(merchIdx), S(rrn) }); }
int CBPOSECRClient::Void(unsigned int invoiceNum, unsigned char merchIdx) { return request({ "Void", N(invoiceNum), N(merchIdx) }); }
int CBPOSECRClient::Settlement(unsigned char merchIdx) { return request({ "Settlement", N(merchIdx) }); }
int CBPOSECRClient::PrintBatchTotals(unsigned char merchIdx) { return request({ "PrintBatchTotals", N(merchIdx) }); }
int CBPOSECRClient::Confirm() { return request({ "Confirm" }); }
int CBPOSECRClient::Cancel() { return request({ "Cancel" }); }
int CBPOSECRClient::GetTxnNum() { return request({ "GetTxnNum" }); }
int CBPOSECRClient::GetTxnDataByOrder(unsigned int orderNum) { return request({ "GetTxnDataByOrder", N(orderNum) }); }
int CBPOSECRClient::GetTxnDataByInv(unsigned int invoiceNum, unsigned char merchIdx) { return request({ "GetTxnDataByInv", N(invoiceNum), N(merchIdx) }); }
int CBPOSECRClient::GetBatchTotals(unsigned char merchIdx) { return request({ "GetBatchTotals", N(merchIdx) }); }
int CBPOSECRClient::CheckConnection(unsigned char merchIdx) { return request({ "CheckConnection", N(merchIdx) }); }
int CBPOSECRClient::PrintLastSettleCopy(unsigned char merchIdx) { return request({ "PrintLastSettleCopy", N(merchIdx) }); }
int CBPOSECRClient::PrintBatchJournal(unsigned char merchIdx) { return request({ "PrintBatchJournal", N(merchIdx) }); }
int CBPOSECRClient::ReqCurrReceipt() { return request({ "ReqCurrReceipt" }); }
int CBPOSECRClient::ReqReceiptByInv(unsigned int invoiceNum, unsigned char merchIdx) { return request({ "ReqReceiptByInv", N(invoiceNum), N(merchIdx) }); }
int CBPOSECRClient::SetErrorLang(unsigned char errorLanguage) { return request({ "SetErrorLang", N(errorLanguage) }); }
int CBPOSECRClient::SetControlMode(bool isCtrlMode) { return request({ "SetControlMode", N(isCtrlMode) }); }
int CBPOSECRClient::ReadKey(unsigned char timeOut) { return request({ "ReadKey", N(timeOut) }, timeOut * 1000); }
int CBPOSECRClient::DisplayText(unsigned char beep) { return request({ "DisplayText", N(beep) }); }
int CBPOSECRClient::SetLine(unsigned char row, unsigned char col, const char* text, unsigned char invert) { return request({ "SetLine", N(row), N(col), S(text), N(invert) }); }
int CBPOSECRClient::ExchangeStatuses(unsigned char status) { return request({ "ExchangeStatuses", N(status) }); }
int CBPOSECRClient::Completion(unsigned char merchIdx, unsigned int amount, const char* rrn, unsigned int invoiceNum) { return request({ "Completion", N(merchIdx), N(amount), S(rrn), N(invoiceNum) }); }
int CBPOSECRClient::ReadCard() { return request({ "ReadCard" }); }
int CBPOSECRClient::Balance(unsigned char merchIdx, const char* currCode, unsigned char accNumber) { return request({ "Balance", N(merchIdx), S(currCode), N(accNumber) }); }
int CBPOSECRClient::Deposit(unsigned char merchIdx, unsigned int amount, const char* currCode, unsigned char accNumber) { return request({ "Deposit", N(merchIdx), N(amount), S(currCode), N(accNumber) }); }
int CBPOSECRClient::PurchaseService(unsigned char merchIdx, unsigned int amount, char* serviceParams) { return request({ "PurchaseService", N(merchIdx), N(amount), S(serviceParams) }); }
int CBPOSECRClient::IdentifyCard(unsigned char merchIdx, char* currCode, unsigned char accNumber) { return request({ "IdentifyCard", N(merchIdx), S(currCode), N(accNumber) }); }
int CBPOSECRClient::POSGetInfo() { return request({ "POSGetInfo" }); }
int CBPOSECRClient::POSExTransaction() { return request({ "POSExTransaction" }); }
int CBPOSECRClient::SelectApp(const char* appName, unsigned int appIdx) { return request({ "SelectApp", S(appName), N(appIdx) }); }
int CBPOSECRClient::CloseApp() { return request({ "CloseApp" }); }
int CBPOSECRClient::StartScenario(unsigned int scenarioId, const char* scenarioData) { return request({ "StartScenario", N(scenarioId), S(scenarioData) }); }
int CBPOSECRClient::SetExtraPrintData(const char* extraPrintData) { return request({ "SetExtraPrintData", S(extraPrintData) }); }
int CBPOSECRClient::SetScreen(unsigned int screenNumber) { return request({ "SetScreen", N(screenNumber) }); }
int CBPOSECRClient::CorrectTransaction(unsigned int amount, unsigned int addAmount) { return request({ "CorrectTransaction", N(amount), N(addAmount) }); }
int CBPOSECRClient::SetExtraXmlData(const char* extraXmlData) { return request({ "SetExtraXmlData", S(extraXmlData) }); }
int CBPOSECRClient::CashAdvance(unsigned char merchIdx, unsigned int amount, const char* currCode, unsigned char accNumber) { return request({ "CashAdvance", N(merchIdx), N(amount), S(currCode), N(accNumber) }); }
int CBPOSECRClient::ReadBankCard() { return request({ "ReadBankCard" }); }
int CBPOSECRClient::ReqDataFile() { return request({ "ReqDataFile" }); }
int CBPOSECRClient::ping() { return request({ "ping" }); }
int CBPOSECRClient::CheckTerminal() { return request({ "CheckTerminal" }); }
int CBPOSECRClient::UseMac(unsigned char type, const char* key) { return request({ "UseMac", N(type), S(key) }); }

// The getters copy the kept field: text into the caller's buffer, at most maxSize bytes with the terminating zero.
#define DEFINE_TEXT(name) int CBPOSECRClient::get_##name(char* val, int maxSize) \
    { \
        std::string text = strcmp(#name, "Receipt") ? convert(fields[#name], "UTF-8", "CP1251") : fields[#name]; \
        if (maxSize > 0) \
            snprintf(val, maxSize, "%s", text.c_str()); \
        return ECRC_OK; \
    }
#define DEFINE_BYTE(name) int CBPOSECRClient::get_##name(unsigned char& val) { val = (unsigned char)number(#name); return ECRC_OK; }
#define DEFINE_UINT(name) int CBPOSECRClient::get_##name(unsigned int& val) { val = number(#name); return ECRC_OK; }
BPOS_TEXT(DEFINE_TEXT)
BPOS_BYTE(DEFINE_BYTE)
BPOS_UINT(DEFINE_UINT)

extern "C" CBPOSECRClient* create() { return new CBPOSECRClient(); }
extern "C" void destroy(CBPOSECRClient* client) { delete client; }
