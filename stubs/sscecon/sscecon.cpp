// Stand-in for the native device connector sscecon.dll and the handheld device behind it.
// The connector, the link (RAPI, TCP/IP, serial) and the device's SQL Server CE engine are
// replaced in-process: requests written to the pipe are answered at once by a "device" whose
// database engine is SQLite. Only the calls that the C# code makes are written. Built as
// libsscecon.so; Mono loads it for DllImport("sscecon.dll"). Contract: shared/device-standin.md.
// Setting: SQLCE_DEVICE_ROOT, the folder that stands for the device's "\" (default ~/sqlce-device).
#include <sqlite3.h>
#include <cstdint>
#include <cstring>
#include <cstdio>
#include <cstdlib>
#include <cmath>
#include <ctime>
#include <string>
#include <vector>
#include <deque>
#include <map>
#include <set>
#include <mutex>
#include <random>
#include <algorithm>
#include <functional>
#include <dirent.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <netdb.h>
#include <ifaddrs.h>
#include <arpa/inet.h>
#include <netinet/in.h>

typedef std::string str;
typedef std::vector<uint8_t> bytes;
typedef int32_t BOOL;

// ---------------------------------------------------------------- constants
enum { K_LICENSE = 0x4c494331, K_PIPE, K_DB, K_CMD, K_ROWSET, K_CLOSED };
enum { T_BOOL = 11, T_UI1 = 17, T_I2 = 2, T_I4 = 3, T_I8 = 20, T_R4 = 4, T_R8 = 5, T_CY = 6,
       T_NUMERIC = 131, T_TIMESTAMP = 135, T_GUID = 72, T_WSTR = 130, T_BYTES = 128,
       T_UI2 = 18, T_UI4 = 19 };
enum { F_WRITE = 0x4, F_FIXED = 0x10, F_NULLABLE = 0x20, F_LONG = 0x80, F_KEY = 0x8000 };
enum { C_ERROR = 1, C_OK = 10, C_FAIL = 11, C_PROGRESS = 12, C_GETOLEDBERROR = 30, C_OLEDBERROR = 31,
       C_GETTABLES = 520, C_TABLELIST = 521, C_TABLEINFO = 523 };
static const int32_t E_STATEMENT = (int32_t)0x80040E14, E_FAIL = (int32_t)0x80004005;
static const char *SOURCE = "SQL Server CE device stand-in";

static std::recursive_mutex g_lock;
#define LOCK std::lock_guard<std::recursive_mutex> guard(g_lock)

// ---------------------------------------------------------------- text
static str u8(const char16_t *s, int n = -1)
{
    str out;
    if (!s) return out;
    for (int i = 0; n < 0 ? s[i] != 0 : i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && (n < 0 || i + 1 < n) && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out += (char)c;
        else if (c < 0x800) { out += (char)(0xC0 | c >> 6); out += (char)(0x80 | (c & 63)); }
        else if (c < 0x10000) { out += (char)(0xE0 | c >> 12); out += (char)(0x80 | (c >> 6 & 63)); out += (char)(0x80 | (c & 63)); }
        else { out += (char)(0xF0 | c >> 18); out += (char)(0x80 | (c >> 12 & 63)); out += (char)(0x80 | (c >> 6 & 63)); out += (char)(0x80 | (c & 63)); }
    }
    return out;
}
static std::u16string u16(const str &s)
{
    std::u16string out;
    for (size_t i = 0; i < s.size();) {
        uint32_t c = (uint8_t)s[i];
        int extra = c < 0x80 ? 0 : c < 0xE0 ? 1 : c < 0xF0 ? 2 : 3;
        c = extra == 0 ? c : extra == 1 ? c & 31 : extra == 2 ? c & 15 : c & 7;
        for (int k = 0; k < extra && i + 1 + k < s.size(); k++) c = c << 6 | ((uint8_t)s[i + 1 + k] & 63);
        i += 1 + extra;
        if (c >= 0x10000) { c -= 0x10000; out += (char16_t)(0xD800 + (c >> 10)); out += (char16_t)(0xDC00 + (c & 1023)); }
        else out += (char16_t)c;
    }
    return out;
}
static str lower(str s) { for (auto &c : s) c = (char)tolower((unsigned char)c); return s; }
static bool ieq(const str &a, const str &b) { return lower(a) == lower(b); }
static str quote(const str &name) { str q = "\""; for (char c : name) { if (c == '"') q += '"'; q += c; } return q + "\""; }
static void put16(char16_t *dst, int cap, const str &s)
{
    std::u16string w = u16(s);
    int n = std::min((int)w.size(), cap - 1);
    memset(dst, 0, cap * 2);
    memcpy(dst, w.data(), n * 2);
}

// ---------------------------------------------------------------- messages
struct Msg { int code; bytes data; };
struct Err { int32_t hr, native; str msg; };
struct Writer {
    bytes b;
    void i32(int32_t v) { size_t o = b.size(); b.resize(o + 4); memcpy(&b[o], &v, 4); }
    void s(const str &v)
    {
        std::u16string w = u16(v);
        i32((int32_t)(w.size() * 2));
        size_t o = b.size(); b.resize(o + ((w.size() * 2 + 3) & ~(size_t)3));
        if (!w.empty()) memcpy(&b[o], w.data(), w.size() * 2);
    }
    void errors(const std::vector<Err> &errs)
    {
        i32((int32_t)errs.size());
        for (auto &e : errs) { i32(e.hr); i32(e.native); s(e.msg); s(SOURCE); i32(0); i32(0); i32(0); s(""); s(""); s(""); }
    }
};
static void putText(bytes &b, size_t off, const str &s) { std::u16string w = u16(s); size_t n = std::min(w.size(), (size_t)128); memcpy(&b[off], w.data(), n * 2); }
template <class T> static void putAt(bytes &b, size_t off, T v) { memcpy(&b[off], &v, sizeof v); }

// ---------------------------------------------------------------- objects
struct Obj { int kind; };
struct Db;
struct Pipe : Obj {
    bool open = false, local = false, install = false;
    int timeout = 0;
    std::deque<Msg> cmds, errs;
    std::vector<Err> last;
    std::vector<Db *> dbs;
    std::map<int, str> prepared;
    int nextPrepared = 1;
};
struct Db : Obj {
    sqlite3 *h = nullptr;
    Pipe *pipe = nullptr;
    bool encrypted = false;
    int version = 0;
};
struct Param { bytes data; bool null; };
struct SQLCOMMAND { BOOL bImmediate, bRowset, bPrepare, bHasText; int32_t iIndex; };
struct Cmd : Obj { SQLCOMMAND def; str text; std::vector<Param> params; };
struct RowsetInfo { int32_t hr, iIndex, nType, nColumns, nIndexColumns, nRows; };
struct COLUMNINFO { char16_t strName[129]; uint32_t nOffset, iOrdinal, dwFlags, ulColumnSize; uint16_t wType, wBlobType; uint8_t bPrecision, bScale; };
struct COLUMNDATA { uint32_t dbStatus; int32_t nLength; uint32_t nOffset; };
struct FILE_REC { int64_t ftLastWrite; uint32_t dwFileSizeHi, dwFileSizeLo, dwAttr; char16_t strFileName[260]; };
struct SCHColumnMap { char16_t strColumnSrc[129], strColumnTgt[129]; int32_t iColumnSrc, iColumnTgt; };
struct SCHTableTransfer { char16_t strTableSrc[129], strTableTgt[129]; int32_t nColumns; };

// One SQLite value as stored.
struct Cell {
    int t = SQLITE_NULL; int64_t i = 0; double d = 0; str s;
    static Cell of(sqlite3_stmt *st, int c)
    {
        Cell v; v.t = sqlite3_column_type(st, c);
        if (v.t == SQLITE_INTEGER) v.i = sqlite3_column_int64(st, c);
        else if (v.t == SQLITE_FLOAT) v.d = sqlite3_column_double(st, c);
        else if (v.t != SQLITE_NULL) v.s.assign((const char *)sqlite3_column_blob(st, c), sqlite3_column_bytes(st, c));
        return v;
    }
    void bind(sqlite3_stmt *st, int k) const
    {
        if (t == SQLITE_INTEGER) sqlite3_bind_int64(st, k, i);
        else if (t == SQLITE_FLOAT) sqlite3_bind_double(st, k, d);
        else if (t == SQLITE_TEXT) sqlite3_bind_text(st, k, s.data(), (int)s.size(), SQLITE_TRANSIENT);
        else if (t == SQLITE_BLOB) sqlite3_bind_blob(st, k, s.data(), (int)s.size(), SQLITE_TRANSIENT);
        else sqlite3_bind_null(st, k);
    }
    double num() const { return t == SQLITE_INTEGER ? (double)i : t == SQLITE_FLOAT ? d : atof(s.c_str()); }
    int64_t inum() const { return t == SQLITE_INTEGER ? i : t == SQLITE_FLOAT ? (int64_t)d : atoll(s.c_str()); }
    str text() const
    {
        char buf[64];
        if (t == SQLITE_INTEGER) { snprintf(buf, sizeof buf, "%lld", (long long)i); return buf; }
        if (t == SQLITE_FLOAT) { snprintf(buf, sizeof buf, "%.15g", d); return buf; }
        return s;
    }
};
static int cmpCell(const Cell &a, const Cell &b)
{
    auto rank = [](int t) { return t == SQLITE_NULL ? 0 : t == SQLITE_TEXT ? 2 : t == SQLITE_BLOB ? 3 : 1; };
    int ra = rank(a.t), rb = rank(b.t);
    if (ra != rb) return ra < rb ? -1 : 1;
    if (ra == 0) return 0;
    if (ra == 1) {
        if (a.t == SQLITE_INTEGER && b.t == SQLITE_INTEGER) return a.i < b.i ? -1 : a.i > b.i;
        double x = a.num(), y = b.num(); return x < y ? -1 : x > y;
    }
    int c = memcmp(a.s.data(), b.s.data(), std::min(a.s.size(), b.s.size()));
    return c ? (c < 0 ? -1 : 1) : a.s.size() < b.s.size() ? -1 : a.s.size() > b.s.size();
}

// Column description in a rowset or schema.
struct Col {
    str name, table, base, dflt;
    int type = T_WSTR; uint32_t flags = F_NULLABLE | F_WRITE; uint32_t size = 4000; int prec = 0, scale = 0;
    int ordinal = 0; bool desc = false;
};
static void typeOf(const str &declIn, Col &c)
{
    str decl = lower(declIn), base = decl;
    size_t p = decl.find('(');
    int a1 = -1, a2 = -1;
    if (p != str::npos) { base = decl.substr(0, p); sscanf(decl.c_str() + p + 1, "%d , %d", &a1, &a2); }
    while (!base.empty() && base.back() == ' ') base.pop_back();
    c.flags &= ~(F_FIXED | F_LONG);
    struct { const char *n; int t; uint32_t size; } fixed[] = {
        {"bit", T_BOOL, 2}, {"tinyint", T_UI1, 1}, {"smallint", T_I2, 2}, {"int", T_I4, 4}, {"integer", T_I4, 4},
        {"bigint", T_I8, 8}, {"real", T_R4, 4}, {"float", T_R8, 8}, {"double", T_R8, 8}, {"money", T_CY, 8},
        {"datetime", T_TIMESTAMP, 8}, {"uniqueidentifier", T_GUID, 16}, {"numeric", T_NUMERIC, 19}, {"decimal", T_NUMERIC, 19}};
    for (auto &f : fixed)
        if (base == f.n) {
            c.type = f.t; c.size = f.size; c.flags |= F_FIXED;
            if (f.t == T_NUMERIC) { c.prec = a1 > 0 ? a1 : 18; c.scale = a2 >= 0 ? a2 : 0; }
            return;
        }
    if (base == "nchar") { c.type = T_WSTR; c.size = a1 > 0 ? a1 : 1; c.flags |= F_FIXED; }
    else if (base == "ntext" || base == "text") { c.type = T_WSTR; c.size = 536870911; c.flags |= F_LONG; }
    else if (base == "binary") { c.type = T_BYTES; c.size = a1 > 0 ? a1 : 1; c.flags |= F_FIXED; }
    else if (base == "varbinary") { c.type = T_BYTES; c.size = a1 > 0 ? a1 : 8000; }
    else if (base == "image" || base == "blob") { c.type = T_BYTES; c.size = 1073741823; c.flags |= F_LONG; }
    else { c.type = T_WSTR; c.size = a1 > 0 ? a1 : 4000; }
}

// ---------------------------------------------------------------- value conversion
static str fmtTime(int y, int mo, int d, int h, int mi, int s, int ms)
{
    char buf[64]; snprintf(buf, sizeof buf, "%04d-%02d-%02d %02d:%02d:%02d.%03d", y, mo, d, h, mi, s, ms); return buf;
}
static str guidText(const uint8_t *g)
{
    char buf[40];
    snprintf(buf, sizeof buf, "%02x%02x%02x%02x-%02x%02x-%02x%02x-%02x%02x-%02x%02x%02x%02x%02x%02x",
             g[3], g[2], g[1], g[0], g[5], g[4], g[7], g[6], g[8], g[9], g[10], g[11], g[12], g[13], g[14], g[15]);
    return buf;
}
static bool guidBytes(const str &t, uint8_t *g)
{
    str hex;
    for (char c : t) if (isxdigit((unsigned char)c)) hex += c;
    if (hex.size() != 32) return false;
    uint8_t b[16];
    for (int k = 0; k < 16; k++) b[k] = (uint8_t)strtol(hex.substr(k * 2, 2).c_str(), nullptr, 16);
    int order[16] = {3, 2, 1, 0, 5, 4, 7, 6, 8, 9, 10, 11, 12, 13, 14, 15};
    for (int k = 0; k < 16; k++) g[k] = b[order[k]];
    return true;
}
// Decimal text to (magnitude, negative) scaled by 10^scale.
static unsigned __int128 decScaled(const str &text, int scale, bool &neg)
{
    const char *p = text.c_str();
    neg = false;
    while (*p == ' ') p++;
    if (*p == '-' || *p == '+') neg = *p++ == '-';
    str digits; int point = -1;
    for (; *p && (isdigit((unsigned char)*p) || *p == '.'); p++)
        if (*p == '.') point = (int)digits.size(); else digits += *p;
    if (point < 0) point = (int)digits.size();
    if (*p == 'e' || *p == 'E') point += atoi(p + 1);
    int keep = point + scale;   // digits before the cut
    unsigned __int128 m = 0;
    for (int k = 0; k < keep; k++) m = m * 10 + (k < (int)digits.size() ? digits[k] - '0' : 0);
    if (keep >= 0 && keep < (int)digits.size() && digits[keep] >= '5') m++;
    return m;
}

// OLE DB bytes to a stored value (for a column of type t).
static Cell decode(int t, const uint8_t *p, int n)
{
    Cell v;
    auto I = [&](int64_t x) { v.t = SQLITE_INTEGER; v.i = x; };
    auto R = [&](double x) { v.t = SQLITE_FLOAT; v.d = x; };
    auto S = [&](const str &x) { v.t = SQLITE_TEXT; v.s = x; };
    int16_t i16; int32_t i32; int64_t i64; float f; double d;
    switch (t) {
    case T_BOOL: if (n >= 2) { memcpy(&i16, p, 2); I(i16 != 0); } else if (n == 1) I(p[0] != 0); break;
    case T_UI1: if (n >= 1) I(p[0]); break;
    case T_I2: if (n >= 2) { memcpy(&i16, p, 2); I(i16); } break;
    case T_UI2: if (n >= 2) { uint16_t u; memcpy(&u, p, 2); I(u); } break;
    case T_I4: if (n >= 4) { memcpy(&i32, p, 4); I(i32); } break;
    case T_UI4: if (n >= 4) { uint32_t u; memcpy(&u, p, 4); I(u); } break;
    case T_I8: if (n >= 8) { memcpy(&i64, p, 8); I(i64); } break;
    case T_R4: if (n >= 4) { memcpy(&f, p, 4); R(f); } break;
    case T_R8: if (n >= 8) { memcpy(&d, p, 8); R(d); } break;
    case T_CY: if (n >= 8) { memcpy(&i64, p, 8); if (i64 % 10000 == 0) I(i64 / 10000); else R(i64 / 10000.0); } break;
    case T_NUMERIC:
        if (n >= 19) {
            int scale = p[1]; bool pos = p[2] == 1;
            unsigned __int128 m = 0;
            for (int k = 15; k >= 0; k--) m = m << 8 | p[3 + k];
            str digits;
            do { digits.insert(digits.begin(), (char)('0' + (int)(m % 10))); m /= 10; } while (m);
            while ((int)digits.size() <= scale) digits.insert(digits.begin(), '0');
            if (scale == 0 && digits.size() < 19) I((pos ? 1 : -1) * atoll(digits.c_str()));
            else R((pos ? 1 : -1) * atof((digits.substr(0, digits.size() - scale) + "." + digits.substr(digits.size() - scale)).c_str()));
        }
        break;
    case T_TIMESTAMP:
        if (n >= 16) {
            int16_t f6[6]; uint32_t frac; memcpy(f6, p, 12); memcpy(&frac, p + 12, 4);
            S(fmtTime(f6[0], f6[1], f6[2], f6[3], f6[4], f6[5], (int)(frac / 1000000)));
        }
        break;
    case T_GUID: if (n >= 16) S(guidText(p)); break;
    case T_BYTES: v.t = SQLITE_BLOB; v.s.assign((const char *)p, n); break;
    default: S(u8((const char16_t *)p, n / 2)); break;
    }
    return v;
}

// A stored value to OLE DB bytes for a column description.
static bytes encode(const Col &c, const Cell &v)
{
    bytes b;
    auto put = [&](const void *p, size_t n) { b.assign((const uint8_t *)p, (const uint8_t *)p + n); };
    switch (c.type) {
    case T_BOOL: { int16_t x = v.inum() || (v.t == SQLITE_FLOAT && v.d != 0) ? -1 : 0; put(&x, 2); break; }
    case T_UI1: { uint8_t x = (uint8_t)v.inum(); put(&x, 1); break; }
    case T_I2: case T_UI2: { int16_t x = (int16_t)v.inum(); put(&x, 2); break; }
    case T_I4: case T_UI4: { int32_t x = (int32_t)v.inum(); put(&x, 4); break; }
    case T_I8: { int64_t x = v.inum(); put(&x, 8); break; }
    case T_R4: { float x = (float)v.num(); put(&x, 4); break; }
    case T_R8: { double x = v.num(); put(&x, 8); break; }
    case T_CY: { int64_t x = v.t == SQLITE_INTEGER ? v.i * 10000 : llround(v.num() * 10000); put(&x, 8); break; }
    case T_NUMERIC: {
        bool neg; unsigned __int128 m = decScaled(v.text(), c.scale, neg);
        int digits = 0; for (unsigned __int128 k = m; k; k /= 10) digits++;
        b.assign(19, 0);
        b[0] = (uint8_t)std::max(c.prec, std::max(digits, c.scale + 1)); b[1] = (uint8_t)c.scale; b[2] = neg ? 0 : 1;
        for (int k = 0; k < 16; k++) { b[3 + k] = (uint8_t)(m & 0xFF); m >>= 8; }
        break;
    }
    case T_TIMESTAMP: {
        int y = 0, mo = 0, d = 0, h = 0, mi = 0, s = 0; char frac[16] = "";
        sscanf(v.text().c_str(), "%d-%d-%d%*[ T]%d:%d:%d.%9[0-9]", &y, &mo, &d, &h, &mi, &s, frac);
        str fs = str(frac) + "000000000"; uint32_t ns = (uint32_t)atol(fs.substr(0, 9).c_str());
        int16_t f6[6] = {(int16_t)y, (int16_t)mo, (int16_t)d, (int16_t)h, (int16_t)mi, (int16_t)s};
        b.resize(16); memcpy(&b[0], f6, 12); memcpy(&b[12], &ns, 4);
        break;
    }
    case T_GUID: {
        b.assign(16, 0);
        if (v.t == SQLITE_BLOB && v.s.size() == 16) memcpy(&b[0], v.s.data(), 16); else guidBytes(v.text(), &b[0]);
        break;
    }
    case T_BYTES: b.assign(v.s.begin(), v.s.end()); if (v.t != SQLITE_BLOB) b.assign(v.text().begin(), v.text().end()); break;
    default: { std::u16string w = u16(v.text()); put(w.data(), w.size() * 2); break; }
    }
    return b;
}

// ---------------------------------------------------------------- SQL tokens
struct Tok { int k; str t; size_t at; };  // k: 0 word, 1 quoted name, 2 string, 3 number, 4 punct, 5 parameter
static std::vector<Tok> lex(const str &s)
{
    std::vector<Tok> out;
    size_t i = 0, n = s.size();
    while (i < n) {
        char c = s[i];
        if (isspace((unsigned char)c)) { i++; continue; }
        if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
        if (c == '/' && i + 1 < n && s[i + 1] == '*') { size_t e = s.find("*/", i + 2); i = e == str::npos ? n : e + 2; continue; }
        size_t st = i;
        if (c == '"' || c == '[' || c == '`' || c == '\'') {
            char close = c == '[' ? ']' : c;
            i++;
            while (i < n) { if (s[i] == close) { if (close != ']' && i + 1 < n && s[i + 1] == close) { i += 2; continue; } i++; break; } i++; }
            out.push_back({c == '\'' ? 2 : 1, s.substr(st, i - st), st});
        } else if (isalpha((unsigned char)c) || c == '_' || (unsigned char)c >= 0x80 || c == '@') {
            while (i < n && (isalnum((unsigned char)s[i]) || s[i] == '_' || (unsigned char)s[i] >= 0x80 || s[i] == '@' || s[i] == '$')) i++;
            out.push_back({0, s.substr(st, i - st), st});
        } else if (isdigit((unsigned char)c) || (c == '.' && i + 1 < n && isdigit((unsigned char)s[i + 1]))) {
            while (i < n && (isalnum((unsigned char)s[i]) || s[i] == '.')) i++;
            out.push_back({3, s.substr(st, i - st), st});
        } else {
            i++;
            if (i < n && strchr("<>!=|", c) && strchr("=>|", s[i])) i++;
            out.push_back({c == '?' ? 5 : 4, s.substr(st, i - st), st});
        }
    }
    return out;
}
static str nameOf(const Tok &t)
{
    if (t.k != 1) return t.t;
    str v; char close = t.t[0] == '[' ? ']' : t.t[0];
    for (size_t i = 1; i + 1 < t.t.size(); i++) { v += t.t[i]; if (t.t[i] == close && close != ']') i++; }
    return v;
}
static bool kw(const std::vector<Tok> &v, size_t i, const char *w) { return i < v.size() && v[i].k == 0 && ieq(v[i].t, w); }
static bool isName(const Tok &t) { return t.k == 0 || t.k == 1; }
static str join(const std::vector<Tok> &v, size_t a, size_t b)
{
    str s;
    for (size_t i = a; i < b && i < v.size(); i++) {
        if (!s.empty() && !(v[i].t == ")" || v[i].t == "," || s.back() == '(' || (v[i].t == "(" && v[i - 1].k == 0 && !kw(v, i - 1, "KEY") && !kw(v, i - 1, "CHECK")))) s += ' ';
        s += v[i].t;
    }
    return s;
}
static size_t closeParen(const std::vector<Tok> &v, size_t open)
{
    int depth = 0;
    for (size_t i = open; i < v.size(); i++) {
        if (v[i].t == "(") depth++;
        else if (v[i].t == ")" && --depth == 0) return i;
    }
    return v.size();
}
// Names inside "( a [ASC|DESC], b ... )" starting at the open parenthesis.
static std::vector<str> nameList(const std::vector<Tok> &v, size_t &i, std::vector<int> *desc = nullptr)
{
    std::vector<str> names;
    if (i >= v.size() || v[i].t != "(") return names;
    size_t e = closeParen(v, i);
    for (size_t k = i + 1; k < e; k++) {
        if (v[k].t == ",") continue;
        if (isName(v[k]) && !kw(v, k, "ASC") && !kw(v, k, "DESC") && !kw(v, k, "COLLATE")) {
            names.push_back(nameOf(v[k]));
            if (desc) desc->push_back(kw(v, k + 1, "DESC"));
        }
        while (k + 1 < e && v[k + 1].t != ",") k++;
    }
    i = e + 1;
    return names;
}

// ---------------------------------------------------------------- table definitions
struct Con { str name; int kind = 2; std::vector<Tok> body; std::vector<str> cols, refcols; std::vector<int> desc; str reftable, onupd = "NO ACTION", ondel = "NO ACTION"; };
struct ColDef { str name; std::vector<Tok> def; bool identity = false, rowguid = false; int64_t seed = 1, inc = 1; };
struct TableDef { str name; std::vector<ColDef> cols; std::vector<Con> cons; bool ok = false; };

// REFERENCES t [(cols)] [ON UPDATE|DELETE action] ... from i; fills the key.
static void parseRefs(const std::vector<Tok> &v, size_t &i, size_t end, Con &c)
{
    c.kind = 1; i++;
    if (i < end) c.reftable = nameOf(v[i++]);
    if (i < end && v[i].t == "(") c.refcols = nameList(v, i);
    while (i < end && kw(v, i, "ON")) {
        bool upd = kw(v, i + 1, "UPDATE");
        str act; size_t k = i + 2;
        for (; k < end && v[k].k == 0 && (kw(v, k, "NO") || kw(v, k, "ACTION") || kw(v, k, "CASCADE") || kw(v, k, "SET") || kw(v, k, "NULL") || kw(v, k, "DEFAULT") || kw(v, k, "RESTRICT")); k++)
            act += (act.empty() ? "" : " ") + v[k].t;
        for (auto &ch : act) ch = (char)toupper((unsigned char)ch);
        (upd ? c.onupd : c.ondel) = act;
        i = k;
    }
    while (i < end && (kw(v, i, "MATCH") || kw(v, i, "DEFERRABLE") || kw(v, i, "NOT") || kw(v, i, "INITIALLY") || kw(v, i, "DEFERRED") || kw(v, i, "IMMEDIATE") || (i > 0 && kw(v, i - 1, "MATCH")))) i++;
}
static TableDef parseCreate(const str &sql)
{
    TableDef t;
    std::vector<Tok> v = lex(sql);
    size_t i = 0;
    if (!kw(v, i, "CREATE")) return t;
    i++;
    if (kw(v, i, "TEMP") || kw(v, i, "TEMPORARY")) i++;
    if (!kw(v, i, "TABLE")) return t;
    i++;
    if (kw(v, i, "IF")) i += 3;
    if (i >= v.size()) return t;
    t.name = nameOf(v[i++]);
    if (i + 1 < v.size() && v[i].t == ".") t.name = nameOf(v[++i]), i++;
    if (i >= v.size() || v[i].t != "(") return t;
    size_t end = closeParen(v, i);
    size_t a = i + 1;
    while (a < end) {
        size_t b = a; int depth = 0;
        while (b < end && !(depth == 0 && v[b].t == ",")) { if (v[b].t == "(") depth++; if (v[b].t == ")") depth--; b++; }
        str pending;
        size_t k = a;
        if (kw(v, k, "CONSTRAINT")) { pending = nameOf(v[k + 1]); k += 2; }
        if (kw(v, k, "PRIMARY") || kw(v, k, "FOREIGN") || kw(v, k, "UNIQUE") || kw(v, k, "CHECK")) {
            Con c; c.name = pending;
            if (kw(v, k, "PRIMARY")) { c.kind = 0; k += 2; c.cols = nameList(v, k, &c.desc); }
            else if (kw(v, k, "FOREIGN")) { k += 2; c.cols = nameList(v, k); if (kw(v, k, "REFERENCES")) parseRefs(v, k, b, c); }
            else c.body.assign(v.begin() + k, v.begin() + b);
            t.cons.push_back(c);
        } else if (a < b) {
            ColDef cd; cd.name = nameOf(v[a]);
            for (k = a + 1; k < b;) {
                str cname;
                if (kw(v, k, "CONSTRAINT") && k + 2 < b) { cname = nameOf(v[k + 1]); k += 2; }
                if (kw(v, k, "PRIMARY")) {
                    Con c; c.kind = 0; c.name = cname; c.cols.push_back(cd.name); k += 2;
                    c.desc.push_back(kw(v, k, "DESC"));
                    while (k < b && (kw(v, k, "ASC") || kw(v, k, "DESC") || kw(v, k, "AUTOINCREMENT"))) k++;
                    t.cons.push_back(c);
                } else if (kw(v, k, "REFERENCES")) {
                    Con c; c.name = cname; c.cols.push_back(cd.name); parseRefs(v, k, b, c); t.cons.push_back(c);
                } else if (kw(v, k, "IDENTITY")) {
                    cd.identity = true; k++;
                    if (k < b && v[k].t == "(") {
                        size_t e = closeParen(v, k); std::vector<int64_t> nums; bool neg = false;
                        for (size_t q = k + 1; q < e; q++) { if (v[q].t == "-") neg = true; if (v[q].k == 3) { nums.push_back((neg ? -1 : 1) * atoll(v[q].t.c_str())); neg = false; } }
                        if (nums.size() > 0) cd.seed = nums[0];
                        if (nums.size() > 1) cd.inc = nums[1];
                        k = e + 1;
                    }
                } else if (kw(v, k, "ROWGUIDCOL")) { cd.rowguid = true; k++; }
                else if (kw(v, k, "DEFAULT") && k + 2 < b && v[k + 1].k == 0 && v[k + 2].t == "(") {
                    size_t e = closeParen(v, k + 2);
                    cd.def.push_back(v[k]); cd.def.push_back({4, "(", 0});
                    cd.def.insert(cd.def.end(), v.begin() + k + 1, v.begin() + e + 1);
                    cd.def.push_back({4, ")", 0});
                    k = e + 1;
                } else {
                    if (!cname.empty()) { cd.def.push_back({0, "CONSTRAINT", 0}); cd.def.push_back({1, quote(cname), 0}); }
                    if (v[k].t == "(") { size_t e = closeParen(v, k); cd.def.insert(cd.def.end(), v.begin() + k, v.begin() + std::min(e + 1, b)); k = e + 1; }
                    else cd.def.push_back(v[k++]);
                }
            }
            if (cd.identity)   // the identity trigger fills the value after the row is in
                for (size_t q = 0; q + 1 < cd.def.size(); q++)
                    if (kw(cd.def, q, "NOT") && kw(cd.def, q + 1, "NULL")) { cd.def.erase(cd.def.begin() + q, cd.def.begin() + q + 2); break; }
            t.cols.push_back(cd);
        }
        a = b + 1;
    }
    for (auto &c : t.cons)
        if (c.name.empty() && c.kind == 0) c.name = "PK_" + t.name;
        else if (c.name.empty() && c.kind == 1) c.name = "FK_" + t.name + "_" + (c.cols.empty() ? str() : c.cols[0]);
    t.ok = true;
    return t;
}
static str cols(const std::vector<str> &names, const std::vector<int> *desc = nullptr)
{
    str s;
    for (size_t k = 0; k < names.size(); k++) s += (k ? ", " : "") + quote(names[k]) + (desc && k < desc->size() && (*desc)[k] ? " DESC" : "");
    return s;
}
static str createSql(const TableDef &t, const str &name)
{
    str s = "CREATE TABLE " + quote(name) + " (";
    bool first = true;
    for (auto &c : t.cols) { s += (first ? "" : ", ") + quote(c.name) + (c.def.empty() ? "" : " " + join(c.def, 0, c.def.size())); first = false; }
    for (auto &c : t.cons) {
        s += (first ? "" : ", ") + str("CONSTRAINT ") + quote(c.name) + " ";
        if (c.kind == 0) s += "PRIMARY KEY (" + cols(c.cols, &c.desc) + ")";
        else if (c.kind == 1) s += "FOREIGN KEY (" + cols(c.cols) + ") REFERENCES " + quote(c.reftable) + (c.refcols.empty() ? "" : " (" + cols(c.refcols) + ")") + " ON UPDATE " + c.onupd + " ON DELETE " + c.ondel;
        else s += join(c.body, 0, c.body.size());
        first = false;
    }
    return s + ")";
}

// ---------------------------------------------------------------- database helpers
struct Failure { int32_t hr; int native; str msg; };
static void fail(sqlite3 *h, int32_t hr = E_STATEMENT) { throw Failure{hr, sqlite3_extended_errcode(h), sqlite3_errmsg(h)}; }
static void failMsg(const str &m, int32_t hr = E_STATEMENT) { throw Failure{hr, SQLITE_ERROR, m}; }

struct Stmt {
    sqlite3_stmt *st = nullptr; sqlite3 *h;
    Stmt(sqlite3 *db, const str &sql) : h(db) { if (sqlite3_prepare_v2(db, sql.c_str(), -1, &st, nullptr) != SQLITE_OK) fail(db); }
    ~Stmt() { sqlite3_finalize(st); }
    Stmt &bind(int k, const str &s) { sqlite3_bind_text(st, k, s.c_str(), -1, SQLITE_TRANSIENT); return *this; }
    Stmt &bind(int k, int64_t v) { sqlite3_bind_int64(st, k, v); return *this; }
    bool step() { int rc = sqlite3_step(st); if (rc == SQLITE_ROW) return true; if (rc != SQLITE_DONE) fail(h); return false; }
    str text(int c) { const unsigned char *p = sqlite3_column_text(st, c); return p ? (const char *)p : ""; }
    int64_t i(int c) { return sqlite3_column_int64(st, c); }
};
static void exec(sqlite3 *h, const str &sql) { char *e = nullptr; if (sqlite3_exec(h, sql.c_str(), nullptr, nullptr, &e) != SQLITE_OK) { str m = e ? e : ""; sqlite3_free(e); failMsg(m); } }

static const char *META = "CREATE TABLE IF NOT EXISTS __ce_columns (tbl TEXT, col TEXT, seed INTEGER, inc INTEGER, next INTEGER, rowguid INTEGER)";
static str tableSql(sqlite3 *h, const str &table, str *realName = nullptr)
{
    Stmt s(h, "SELECT sql, name FROM sqlite_master WHERE type = 'table' AND name = ? COLLATE NOCASE");
    s.bind(1, table);
    if (!s.step()) failMsg("The specified table does not exist. [ " + table + " ]");
    if (realName) *realName = s.text(1);
    return s.text(0);
}
static TableDef tableDef(sqlite3 *h, const str &table) { str real; TableDef t = parseCreate(tableSql(h, table, &real)); t.name = real; return t; }
static std::vector<Col> tableCols(sqlite3 *h, const str &table)
{
    std::vector<Col> out;
    str real; tableSql(h, table, &real);
    std::set<str> identity;
    {
        Stmt m(h, "SELECT col FROM __ce_columns WHERE tbl = ? COLLATE NOCASE AND seed IS NOT NULL");
        m.bind(1, real);
        while (m.step()) identity.insert(lower(m.text(0)));
    }
    Stmt s(h, "SELECT name, type, \"notnull\", pk, dflt_value FROM pragma_table_info(?)");
    s.bind(1, real);
    int ord = 1;
    while (s.step()) {
        Col c; c.name = s.text(0); c.table = real; c.base = c.name; c.dflt = s.text(4); c.ordinal = ord++;
        typeOf(s.text(1), c);
        if (s.i(2)) c.flags &= ~F_NULLABLE;
        if (s.i(3)) c.flags |= F_KEY;
        if (identity.count(lower(c.name))) c.flags &= ~(F_NULLABLE | F_WRITE);
        out.push_back(c);
    }
    return out;
}
// The identity triggers are made anew from __ce_columns after every change of a table.
static void syncTriggers(sqlite3 *h)
{
    std::vector<str> drop;
    { Stmt s(h, "SELECT name FROM sqlite_master WHERE type = 'trigger' AND name GLOB '__ce_id*'"); while (s.step()) drop.push_back(s.text(0)); }
    for (auto &n : drop) exec(h, "DROP TRIGGER " + quote(n));
    exec(h, "DELETE FROM __ce_columns WHERE tbl NOT IN (SELECT name FROM sqlite_master WHERE type = 'table')");
    std::vector<std::pair<str, str>> ids;
    { Stmt s(h, "SELECT tbl, col FROM __ce_columns WHERE seed IS NOT NULL"); while (s.step()) ids.push_back({s.text(0), s.text(1)}); }
    int n = 0;
    for (auto &p : ids) {
        char *lit = sqlite3_mprintf("tbl = %Q AND col = %Q", p.first.c_str(), p.second.c_str());
        str where = lit; sqlite3_free(lit);
        str t = quote(p.first), c = quote(p.second), num = std::to_string(n++);
        exec(h, "CREATE TRIGGER \"__ce_id" + num + "\" AFTER INSERT ON " + t + " FOR EACH ROW WHEN NEW." + c + " IS NULL BEGIN "
                "UPDATE " + t + " SET " + c + " = (SELECT next FROM __ce_columns WHERE " + where + ") WHERE rowid = NEW.rowid; "
                "UPDATE __ce_columns SET next = next + inc WHERE " + where + "; END");
        exec(h, "CREATE TRIGGER \"__ce_idx" + num + "\" AFTER INSERT ON " + t + " FOR EACH ROW WHEN NEW." + c + " IS NOT NULL BEGIN "
                "UPDATE __ce_columns SET next = NEW." + c + " + inc WHERE " + where + " AND ((inc > 0 AND next <= NEW." + c + ") OR (inc < 0 AND next >= NEW." + c + ")); END");
    }
}
static void saveMeta(sqlite3 *h, const TableDef &t)
{
    for (auto &c : t.cols)
        if (c.identity || c.rowguid) {
            Stmt s(h, "INSERT INTO __ce_columns (tbl, col, seed, inc, next, rowguid) VALUES (?, ?, ?, ?, ?, ?)");
            s.bind(1, t.name).bind(2, c.name).bind(6, (int64_t)c.rowguid);
            if (c.identity) s.bind(3, c.seed).bind(4, c.inc).bind(5, c.seed);
            s.step();
        }
}
struct Tx {
    sqlite3 *h; bool done = false;
    Tx(sqlite3 *db) : h(db) { exec(h, "SAVEPOINT ce"); }
    void commit() { exec(h, "RELEASE ce"); done = true; }
    ~Tx() { if (!done) { sqlite3_exec(h, "ROLLBACK TO ce", 0, 0, 0); sqlite3_exec(h, "RELEASE ce", 0, 0, 0); } }
};
// Rebuilds a table with a changed definition, keeping its data, indexes and other triggers.
static void rebuild(sqlite3 *h, const TableDef &t, const str &dropColumn = "")
{
    sqlite3_exec(h, "PRAGMA foreign_keys = OFF", 0, 0, 0);
    try {
        Tx tx(h);
        std::vector<str> keep, extra;
        for (auto &c : t.cols) keep.push_back(c.name);
        {
            Stmt s(h, "SELECT sql FROM sqlite_master WHERE tbl_name = ? AND sql IS NOT NULL AND type IN ('index', 'trigger') AND name NOT GLOB '__ce_id*'");
            s.bind(1, t.name);
            while (s.step()) extra.push_back(s.text(0));
        }
        exec(h, createSql(t, "__ce_rebuild"));
        exec(h, "INSERT INTO \"__ce_rebuild\" (" + cols(keep) + ") SELECT " + cols(keep) + " FROM " + quote(t.name));
        exec(h, "DROP TABLE " + quote(t.name));
        exec(h, "PRAGMA legacy_alter_table = ON");
        exec(h, "ALTER TABLE \"__ce_rebuild\" RENAME TO " + quote(t.name));
        exec(h, "PRAGMA legacy_alter_table = OFF");
        for (auto &sql : extra) {
            bool uses = false;
            if (!dropColumn.empty()) for (auto &tk : lex(sql)) if (isName(tk) && ieq(nameOf(tk), dropColumn)) uses = true;
            if (uses) failMsg("The column is used by an index or constraint. [ " + dropColumn + " ]");
            exec(h, sql);
        }
        if (!dropColumn.empty()) { Stmt d(h, "DELETE FROM __ce_columns WHERE tbl = ? AND col = ? COLLATE NOCASE"); d.bind(1, t.name).bind(2, dropColumn).step(); }
        { Stmt fk(h, "SELECT 1 FROM pragma_foreign_key_check(?)"); fk.bind(1, t.name); if (fk.step()) failMsg("The constraint cannot be created: existing data violates it."); }
        syncTriggers(h);
        tx.commit();
    } catch (...) {
        sqlite3_exec(h, "PRAGMA legacy_alter_table = OFF", 0, 0, 0);
        sqlite3_exec(h, "PRAGMA foreign_keys = ON", 0, 0, 0);
        throw;
    }
    sqlite3_exec(h, "PRAGMA foreign_keys = ON", 0, 0, 0);
}

// SQL Server CE statement forms that SQLite lacks; true when handled here.
static bool ceStatement(sqlite3 *h, const std::vector<Tok> &v)
{
    if (kw(v, 0, "CREATE") && (kw(v, 1, "TABLE") || (kw(v, 2, "TABLE") && (kw(v, 1, "TEMP") || kw(v, 1, "TEMPORARY"))))) {
        str sql; for (auto &t : v) sql += t.t + " ";
        TableDef t = parseCreate(sql);
        if (!t.ok) return false;
        Tx tx(h);
        exec(h, createSql(t, t.name));
        saveMeta(h, t);
        syncTriggers(h);
        tx.commit();
        return true;
    }
    if (kw(v, 0, "DROP") && kw(v, 1, "INDEX") && v.size() >= 5 && v[3].t == ".") {
        exec(h, "DROP INDEX " + quote(nameOf(v[4])));
        return true;
    }
    if (kw(v, 0, "DROP") && kw(v, 1, "TABLE") && v.size() >= 3) {
        Tx tx(h);
        exec(h, "DROP TABLE " + quote(nameOf(v[v.size() - 1])));
        syncTriggers(h);
        tx.commit();
        return true;
    }
    if (!(kw(v, 0, "ALTER") && kw(v, 1, "TABLE") && v.size() > 4)) return false;
    TableDef t = tableDef(h, nameOf(v[2]));
    if (kw(v, 3, "ADD") && kw(v, 4, "CONSTRAINT")) {
        str sql = "CREATE TABLE x (a, CONSTRAINT " + join(v, 5, v.size()) + ")";
        TableDef add = parseCreate(sql);
        if (add.cons.empty()) return false;
        Con &c = add.cons[0];
        for (auto &o : t.cons) {
            if (ieq(o.name, c.name)) failMsg("A constraint with this name already exists. [ " + c.name + " ]");
            if (o.kind == 0 && c.kind == 0) failMsg("The table already has a primary key. [ " + t.name + " ]");
        }
        for (auto &n : c.cols) { bool found = false; for (auto &cd : t.cols) if (ieq(cd.name, n)) found = true; if (!found) failMsg("The column name is not valid. [ " + n + " ]"); }
        t.cons.push_back(c);
        rebuild(h, t);
        return true;
    }
    if (kw(v, 3, "DROP") && kw(v, 4, "CONSTRAINT") && v.size() > 5) {
        str n = nameOf(v[5]);
        auto it = std::find_if(t.cons.begin(), t.cons.end(), [&](const Con &c) { return ieq(c.name, n); });
        if (it == t.cons.end()) failMsg("The constraint does not exist. [ " + n + " ]");
        t.cons.erase(it);
        rebuild(h, t);
        return true;
    }
    if (kw(v, 3, "DROP") && (kw(v, 4, "COLUMN") || v.size() == 5)) {
        str n = nameOf(v[v.size() - 1]);
        auto it = std::find_if(t.cols.begin(), t.cols.end(), [&](const ColDef &c) { return ieq(c.name, n); });
        if (it == t.cols.end()) failMsg("The column name is not valid. [ " + n + " ]");
        for (auto &c : t.cons) for (auto &k : c.cols) if (ieq(k, n)) failMsg("The column is used by a constraint. [ " + c.name + " ]");
        t.cols.erase(it);
        rebuild(h, t, n);
        return true;
    }
    return false;
}

// ---------------------------------------------------------------- rowsets
struct Row { int64_t book; std::vector<Cell> v; };
struct Rowset : Obj {
    Pipe *pipe; Db *db;
    RowsetInfo info{};
    std::vector<Col> cols;      // bookmark at 0, then the data columns
    std::vector<Col> keys;      // index key columns of a table opened on an index
    std::vector<Row> rows;
    long cur = -1;
    str table, order;
    std::map<int, Cell> buffer;
    std::map<int, Cell> seek; int nextSeek = 0;
    void fetch();
    Row *row() { return cur >= 0 && cur < (long)rows.size() ? &rows[cur] : nullptr; }
    int colNo(const str &name) { for (size_t k = 1; k < cols.size(); k++) if (ieq(cols[k].name, name)) return (int)k; return 0; }
    Cell *cell(int i) { Row *r = row(); if (!r || i < 0 || i >= (int)cols.size()) return nullptr; static thread_local Cell b; if (i == 0) { b = Cell(); b.t = SQLITE_INTEGER; b.i = r->book; return &b; } return &r->v[i - 1]; }
};
static Col bookmark() { Col c; c.name = "Bookmark"; c.type = T_I4; c.size = 4; c.flags = F_FIXED; c.ordinal = 0; return c; }
void Rowset::fetch()
{
    if (table.empty()) { cur = -1; return; }
    str sel = "SELECT rowid";
    for (size_t k = 1; k < cols.size(); k++) sel += ", " + quote(cols[k].name);
    Stmt s(db->h, sel + " FROM " + quote(table) + order);
    rows.clear();
    while (s.step()) { Row r; r.book = s.i(0); for (size_t k = 1; k < cols.size(); k++) r.v.push_back(Cell::of(s.st, (int)k)); rows.push_back(r); }
    info.nRows = (int)rows.size();
    cur = -1;
}
static bool reread(Rowset *rs, int64_t book)
{
    str sel = "SELECT rowid";
    for (size_t k = 1; k < rs->cols.size(); k++) sel += ", " + quote(rs->cols[k].name);
    Stmt s(rs->db->h, sel + " FROM " + quote(rs->table) + " WHERE rowid = ?");
    s.bind(1, book);
    if (!s.step()) return false;
    Row r; r.book = book; for (size_t k = 1; k < rs->cols.size(); k++) r.v.push_back(Cell::of(s.st, (int)k));
    for (size_t k = 0; k < rs->rows.size(); k++) if (rs->rows[k].book == book) { rs->rows[k] = r; rs->cur = (long)k; return true; }
    rs->rows.push_back(r); rs->cur = (long)rs->rows.size() - 1; rs->info.nRows = (int)rs->rows.size();
    return true;
}

// ---------------------------------------------------------------- globals and guards
static std::set<Obj *> g_objs;
template <class T> static T *as(void *p, int kind) { Obj *o = (Obj *)p; return p && g_objs.count(o) && o->kind == kind ? (T *)o : nullptr; }
static std::vector<FILE_REC> g_browse;
static std::vector<std::u16string> g_ports;

static void keep(Pipe *p, const Failure &f) { p->last.assign(1, Err{f.hr, f.native, f.msg}); }
static void reply(Pipe *p, int code, const bytes &data = bytes()) { p->cmds.push_back(Msg{code, data}); }
static void replyFail(Pipe *p, const Failure &f)
{
    keep(p, f);
    reply(p, C_FAIL);
    Writer w; w.i32(f.hr); w.s(f.msg); w.errors(p->last);
    p->errs.push_back(Msg{C_ERROR, w.b});
}
static Db *current(Pipe *p) { return p && !p->dbs.empty() ? p->dbs.back() : nullptr; }
static sqlite3 *needDb(Pipe *p) { Db *d = current(p); if (!d) failMsg("No database is open on the device.", E_FAIL); return d->h; }

// ---------------------------------------------------------------- device files
static str deviceRoot()
{
    const char *r = getenv("SQLCE_DEVICE_ROOT");
    str root = r && *r ? r : str(getenv("HOME") ? getenv("HOME") : "/tmp") + "/sqlce-device";
    mkdir(root.c_str(), 0755);
    return root;
}
// A device path resolved under the root, each part matched without regard to case.
static str resolve(Pipe *p, const str &devicePath)
{
    if (p && p->local) return devicePath;
    str path = deviceRoot(), part;
    str dp = devicePath + "\\";
    for (char c : dp) {
        if (c != '\\' && c != '/') { part += c; continue; }
        if (part.empty() || part == ".") { part.clear(); continue; }
        str found = part;
        if (DIR *d = opendir(path.c_str())) {
            while (dirent *e = readdir(d)) if (ieq(e->d_name, part)) { found = e->d_name; break; }
            closedir(d);
        }
        path += "/" + found; part.clear();
    }
    return path;
}
static bool wild(const char *pat, const char *s)
{
    if (!*pat) return !*s;
    if (*pat == '*') return wild(pat + 1, s) || (*s && wild(pat, s + 1));
    return *s && (*pat == '?' || tolower((unsigned char)*pat) == tolower((unsigned char)*s)) && wild(pat + 1, s + 1);
}

// ---------------------------------------------------------------- database open
static void sqlNewid(sqlite3_context *ctx, int, sqlite3_value **)
{
    static std::mt19937_64 rng(std::random_device{}());
    uint8_t g[16]; uint64_t a = rng(), b = rng(); memcpy(g, &a, 8); memcpy(g + 8, &b, 8);
    g[7] = (g[7] & 0x0F) | 0x40; g[8] = (g[8] & 0x3F) | 0x80;
    str t = guidText(g);
    sqlite3_result_text(ctx, t.c_str(), -1, SQLITE_TRANSIENT);
}
static void sqlGetdate(sqlite3_context *ctx, int, sqlite3_value **)
{
    timeval tv; gettimeofday(&tv, nullptr); tm lt; localtime_r(&tv.tv_sec, &lt);
    str t = fmtTime(lt.tm_year + 1900, lt.tm_mon + 1, lt.tm_mday, lt.tm_hour, lt.tm_min, lt.tm_sec, (int)(tv.tv_usec / 1000));
    sqlite3_result_text(ctx, t.c_str(), -1, SQLITE_TRANSIENT);
}
static int dbOpen(Pipe *p, Db *d, const char16_t *file, const char16_t *password, BOOL encrypted, bool create, bool overwrite)
{
    if (!p || !d || !p->open) return 0;
    try {
        if (d->h) failMsg("The database is already open.", E_FAIL);
        str path = resolve(p, u8(file)), pw = u8(password);
        struct stat sb;
        bool exists = stat(path.c_str(), &sb) == 0;
        if (create && exists && !overwrite) failMsg("The database file already exists. [ " + u8(file) + " ]", E_FAIL);
        if (!create && !exists) failMsg("The database file cannot be found. [ " + u8(file) + " ]", E_FAIL);
        if (create && exists && remove(path.c_str()) != 0) failMsg("The database file cannot be replaced. [ " + u8(file) + " ]", E_FAIL);
        sqlite3 *h = nullptr;
        if (sqlite3_open_v2(path.c_str(), &h, SQLITE_OPEN_READWRITE | (create ? SQLITE_OPEN_CREATE : 0) | SQLITE_OPEN_FULLMUTEX, nullptr) != SQLITE_OK) {
            Failure f{E_FAIL, sqlite3_extended_errcode(h), str(sqlite3_errmsg(h)) + " [ " + u8(file) + " ]"};
            sqlite3_close(h); throw f;
        }
        sqlite3_busy_timeout(h, 5000);
        sqlite3_create_function(h, "newid", 0, SQLITE_UTF8, nullptr, sqlNewid, nullptr, nullptr);
        sqlite3_create_function(h, "getdate", 0, SQLITE_UTF8, nullptr, sqlGetdate, nullptr, nullptr);
        try {
            exec(h, "PRAGMA foreign_keys = ON");
            exec(h, META);
            if (create) {
                exec(h, "CREATE TABLE __ce_info (key TEXT PRIMARY KEY, value)");
                Stmt s(h, "INSERT INTO __ce_info VALUES ('version', 3), ('password', ?), ('encrypted', ?)");
                s.bind(1, pw).bind(2, (int64_t)(encrypted != 0)).step();
            }
            d->version = 1;
            Stmt t(h, "SELECT count(*) FROM sqlite_master WHERE name = '__ce_info'");
            t.step();
            if (t.i(0)) {
                Stmt v(h, "SELECT (SELECT value FROM __ce_info WHERE key = 'version'), (SELECT value FROM __ce_info WHERE key = 'password')");
                v.step();
                d->version = (int)v.i(0);
                if (v.text(1) != pw) failMsg("The password specified for the database is not valid.", E_FAIL);
            }
        } catch (Failure &) { sqlite3_close(h); throw; }
        d->h = h; d->pipe = p; d->encrypted = encrypted != 0;
        p->dbs.push_back(d);
        p->last.clear();
        return 1;
    } catch (Failure &f) { keep(p, f); return 0; }
}
static void dbClose(Db *d)
{
    if (!d || !d->h) return;
    sqlite3_close_v2(d->h); d->h = nullptr;
    if (d->pipe) d->pipe->dbs.erase(std::remove(d->pipe->dbs.begin(), d->pipe->dbs.end(), d), d->pipe->dbs.end());
    d->pipe = nullptr; d->version = 0;
}

// ---------------------------------------------------------------- schema messages
static bytes tableList(sqlite3 *h)
{
    std::vector<str> names;
    Stmt s(h, "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT GLOB '__ce*' ORDER BY name");
    while (s.step()) names.push_back(s.text(0));
    bytes b(8 + names.size() * 264, 0);
    putAt<int32_t>(b, 0, (int32_t)names.size());
    for (size_t k = 0; k < names.size(); k++) putText(b, 8 + k * 264, names[k]);
    return b;
}
static std::vector<str> primaryCols(sqlite3 *h, const str &table)
{
    std::vector<std::pair<int64_t, str>> pk;
    Stmt s(h, "SELECT pk, name FROM pragma_table_info(?) WHERE pk > 0");
    s.bind(1, table);
    while (s.step()) pk.push_back({s.i(0), s.text(1)});
    std::sort(pk.begin(), pk.end());
    std::vector<str> out; for (auto &k : pk) out.push_back(k.second);
    return out;
}
static bytes tableInfo(sqlite3 *h, const str &table)
{
    TableDef def = tableDef(h, table);
    std::vector<Col> cs = tableCols(h, def.name);
    struct IdxCol { str index, col; int unique, primary, pos, coll; };
    std::vector<IdxCol> idx;
    for (auto &c : def.cons)
        if (c.kind == 0) for (size_t k = 0; k < c.cols.size(); k++) idx.push_back({c.name, c.cols[k], 1, 1, (int)k + 1, k < c.desc.size() && c.desc[k] ? 2 : 1});
    {
        Stmt l(h, "SELECT name, \"unique\" FROM pragma_index_list(?) WHERE origin <> 'pk' ORDER BY name");
        l.bind(1, def.name);
        while (l.step()) {
            str n = l.text(0); int u = (int)l.i(1);
            Stmt x(h, "SELECT name, \"desc\" FROM pragma_index_xinfo(?) WHERE key = 1 ORDER BY seqno");
            x.bind(1, n);
            int pos = 1;
            while (x.step()) idx.push_back({n, x.text(0), u, 0, pos++, x.i(1) ? 2 : 1});
        }
    }
    struct FkCol { const Con *c; str col, ref; };
    std::vector<FkCol> fks;
    for (auto &c : def.cons)
        if (c.kind == 1) {
            std::vector<str> refs = c.refcols.empty() ? primaryCols(h, c.reftable) : c.refcols;
            for (size_t k = 0; k < c.cols.size(); k++) fks.push_back({&c, c.cols[k], k < refs.size() ? refs[k] : str()});
        }
    std::map<str, std::vector<int64_t>> meta;
    {
        Stmt m(h, "SELECT col, seed IS NOT NULL, seed, inc, rowguid FROM __ce_columns WHERE tbl = ? COLLATE NOCASE");
        m.bind(1, def.name);
        while (m.step()) meta[lower(m.text(0))] = {m.i(1), m.i(2), m.i(3), m.i(4)};
    }
    size_t colOff = 24, idxOff = colOff + cs.size() * 552, fkOff = idxOff + idx.size() * 534;
    bytes b(fkOff + fks.size() * 1812, 0);
    int32_t hdr[6] = {(int32_t)cs.size(), (int32_t)colOff, (int32_t)idx.size(), (int32_t)idxOff, (int32_t)fks.size(), (int32_t)fkOff};
    memcpy(&b[0], hdr, 24);
    for (size_t k = 0; k < cs.size(); k++) {
        size_t o = colOff + k * 552; const Col &c = cs[k];
        std::vector<int64_t> m = meta.count(lower(c.name)) ? meta[lower(c.name)] : std::vector<int64_t>{0, 0, 0, 0};
        putText(b, o, c.name); putText(b, o + 258, c.dflt);
        putAt<int16_t>(b, o + 516, (int16_t)c.type); putAt<uint32_t>(b, o + 520, c.flags); putAt<int32_t>(b, o + 524, (int32_t)c.size);
        putAt<int32_t>(b, o + 528, c.ordinal); putAt<int16_t>(b, o + 532, (int16_t)c.prec); putAt<int16_t>(b, o + 534, (int16_t)c.scale);
        putAt<int16_t>(b, o + 536, (int16_t)m[0]); putAt<int32_t>(b, o + 540, (int32_t)m[1]); putAt<int32_t>(b, o + 544, (int32_t)m[2]);
        putAt<int32_t>(b, o + 548, (int32_t)m[3]);
    }
    for (size_t k = 0; k < idx.size(); k++) {
        size_t o = idxOff + k * 534;
        putText(b, o, idx[k].index); putText(b, o + 258, idx[k].col);
        putAt<int32_t>(b, o + 516, idx[k].unique); putAt<int32_t>(b, o + 520, idx[k].primary);
        putAt<int32_t>(b, o + 524, idx[k].pos); putAt<int16_t>(b, o + 528, (int16_t)idx[k].coll);
    }
    for (size_t k = 0; k < fks.size(); k++) {
        size_t o = fkOff + k * 1812;
        putText(b, o, fks[k].c->name); putText(b, o + 258, fks[k].c->reftable);
        putText(b, o + 774, fks[k].c->onupd); putText(b, o + 1032, fks[k].c->ondel);
        putText(b, o + 1290, fks[k].ref); putText(b, o + 1548, fks[k].col);
    }
    return b;
}

// ---------------------------------------------------------------- parameters
// The type of each "?" marker: that of the column it is compared with, assigned to or inserted into.
static std::vector<int> paramTypes(sqlite3 *h, const std::vector<Tok> &v)
{
    std::vector<str> tables;
    for (size_t k = 0; k + 1 < v.size(); k++)
        if ((kw(v, k, "FROM") || kw(v, k, "JOIN") || kw(v, k, "UPDATE") || kw(v, k, "INTO")) && isName(v[k + 1])) tables.push_back(nameOf(v[k + 1]));
    std::vector<Col> known;
    for (auto &t : tables) try { for (auto &c : tableCols(h, t)) known.push_back(c); } catch (Failure &) {}
    auto typeOfCol = [&](const str &name) {
        for (auto &c : known) if (ieq(c.name, name)) return c.type;
        return 0;
    };
    std::vector<int> types;
    std::vector<str> insertCols; size_t valuesAt = v.size();
    if (kw(v, 0, "INSERT")) {
        size_t k = 0; while (k < v.size() && !kw(v, k, "INTO")) k++;
        k += 2;
        if (k < v.size() && v[k].t == "(") insertCols = nameList(v, k);
        else if (!tables.empty()) try { for (auto &c : tableCols(h, tables[0])) insertCols.push_back(c.name); } catch (Failure &) {}
        if (kw(v, k, "VALUES")) valuesAt = k;
    }
    int insertPos = 0;
    for (size_t k = 0; k < v.size(); k++) {
        if (v[k].k != 5) continue;
        int t = 0;
        size_t o = k;  // in "a IN (?, ?)", back to the list's parenthesis
        while (o > 0 && (v[o - 1].k == 5 || v[o - 1].t == ",")) o--;
        if (k > valuesAt) {
            if (insertPos < (int)insertCols.size()) t = typeOfCol(insertCols[insertPos]);
            insertPos++;
        } else if (o >= 3 && v[o - 1].t == "(" && kw(v, o - 2, "IN") && isName(v[o - 3])) t = typeOfCol(nameOf(v[o - 3]));
        else if (k >= 2 && (v[k - 1].k == 4 || kw(v, k - 1, "LIKE")) && isName(v[k - 2])) t = typeOfCol(nameOf(v[k - 2]));
        else if (k + 2 < v.size() && v[k + 1].k == 4 && isName(v[k + 2])) t = typeOfCol(nameOf(v[k + 2]));
        types.push_back(t);
    }
    return types;
}
static Cell paramCell(const Param &p, int type)
{
    if (p.null) return Cell();
    int n = (int)p.data.size();
    if (!type) type = n == 1 ? T_UI1 : n == 2 ? T_I2 : n == 4 ? T_I4 : n == 8 ? T_I8 : T_WSTR;
    return decode(type, p.data.data(), n);
}

// ---------------------------------------------------------------- SQL execution
static Rowset *newRowset(Pipe *p, Db *d, int type)
{
    Rowset *rs = new Rowset(); rs->kind = K_ROWSET; rs->pipe = p; rs->db = d;
    rs->info.nType = type; rs->info.iIndex = -1;
    g_objs.insert(rs);
    return rs;
}
static void runSql(Rowset *rs, const str &sql, const std::vector<Param> &params)
{
    sqlite3 *h = needDb(rs->pipe);
    std::vector<Tok> all = lex(sql);
    size_t pnext = 0;
    size_t a = 0;
    while (a < all.size()) {
        size_t b = a; while (b < all.size() && all[b].t != ";") b++;
        std::vector<Tok> v(all.begin() + a, all.begin() + b);
        size_t from = all[a].at, to = b < all.size() ? all[b].at : sql.size();
        a = b + 1;
        if (v.empty()) continue;
        if (ceStatement(h, v)) { rs->info.nRows = 0; rs->info.nColumns = 0; continue; }
        std::vector<int> types = paramTypes(h, v);
        Stmt s(h, sql.substr(from, to - from));
        for (size_t k = 0; k < types.size(); k++, pnext++)
            if (pnext < params.size()) paramCell(params[pnext], types[k]).bind(s.st, (int)k + 1);
        int n = sqlite3_column_count(s.st), before = sqlite3_total_changes(h);
        std::vector<Row> rows;
        while (s.step()) { Row r; r.book = (int64_t)rows.size() + 1; for (int c = 0; c < n; c++) r.v.push_back(Cell::of(s.st, c)); rows.push_back(r); }
        if (n == 0) { rs->info.nColumns = 0; rs->info.nRows = sqlite3_total_changes(h) != before ? sqlite3_changes(h) : 0; rs->cols.clear(); continue; }
        rs->cols.assign(1, bookmark());
        for (int c = 0; c < n; c++) {
            Col col; col.name = sqlite3_column_name(s.st, c); col.ordinal = c + 1;
            const char *decl = sqlite3_column_decltype(s.st, c), *tb = sqlite3_column_table_name(s.st, c), *bc = sqlite3_column_origin_name(s.st, c);
            if (decl) typeOf(decl, col);
            else {
                int t = SQLITE_NULL; bool big = false;
                for (auto &r : rows) { if (t == SQLITE_NULL) t = r.v[c].t; if (r.v[c].t == SQLITE_INTEGER && (r.v[c].i > INT32_MAX || r.v[c].i < INT32_MIN)) big = true; }
                typeOf(t == SQLITE_INTEGER ? (big ? "bigint" : "int") : t == SQLITE_FLOAT ? "float" : t == SQLITE_BLOB ? "varbinary" : "nvarchar", col);
            }
            if (tb) { col.table = tb; col.base = bc ? bc : ""; }
            rs->cols.push_back(col);
        }
        {
            for (size_t c = 1; c < rs->cols.size(); c++) {
                Col &col = rs->cols[c];
                if (col.table.empty()) continue;
                try { for (auto &tc : tableCols(h, col.table)) if (ieq(tc.name, col.base)) { col.flags = tc.flags; col.prec = tc.prec; col.scale = tc.scale; } } catch (Failure &) {}
            }
        }
        rs->rows.swap(rows);
        rs->info.nColumns = (int)rs->cols.size();
        rs->info.nRows = (int)rs->rows.size();
    }
    rs->cur = -1;
}

// ---------------------------------------------------------------- exports
#define API extern "C" __attribute__((visibility("default")))

API void *LicenseNew(const char16_t *, const char16_t *) { LOCK; Obj *o = new Obj{K_LICENSE}; g_objs.insert(o); return o; }
API void LicenseDelete(void *p) { LOCK; if (as<Obj>(p, K_LICENSE)) { g_objs.erase((Obj *)p); delete (Obj *)p; } }
API BOOL LicenseIsValid(void *) { return 0; }   // no licence server here: always refused
API int32_t ExpireLeft() { return 0; }

API void *PipeNew() { LOCK; Pipe *p = new Pipe(); p->kind = K_PIPE; g_objs.insert(p); return p; }
API BOOL PipeClose(void *pp)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE);
    if (!p) return 0;
    bool was = p->open;
    while (!p->dbs.empty()) dbClose(p->dbs.back());
    p->open = false; p->cmds.clear();
    return was;
}
API void PipeDelete(void *pp) { LOCK; if (Pipe *p = as<Pipe>(pp, K_PIPE)) { PipeClose(p); g_objs.erase(p); delete p; } }
static int openLink(void *pp, bool local)
{
    Pipe *p = as<Pipe>(pp, K_PIPE);
    if (!p) return -9;
    if (p->open) return -2;
    p->open = true; p->local = local;
    return 0;
}
API int32_t PipeOpenRAPI(void *pp, void *) { LOCK; return openLink(pp, false); }
API int32_t PipeOpenLocal(void *pp, void *) { LOCK; return openLink(pp, true); }
static bool localAddress(const sockaddr *sa)
{
    if (sa->sa_family == AF_INET && (ntohl(((const sockaddr_in *)sa)->sin_addr.s_addr) >> 24) == 127) return true;
    if (sa->sa_family == AF_INET6 && IN6_IS_ADDR_LOOPBACK(&((const sockaddr_in6 *)sa)->sin6_addr)) return true;
    bool found = false;
    ifaddrs *list = nullptr;
    if (getifaddrs(&list) != 0) return false;
    for (ifaddrs *i = list; i && !found; i = i->ifa_next) {
        if (!i->ifa_addr || i->ifa_addr->sa_family != sa->sa_family) continue;
        if (sa->sa_family == AF_INET) found = ((sockaddr_in *)i->ifa_addr)->sin_addr.s_addr == ((const sockaddr_in *)sa)->sin_addr.s_addr;
        else found = !memcmp(&((sockaddr_in6 *)i->ifa_addr)->sin6_addr, &((const sockaddr_in6 *)sa)->sin6_addr, 16);
    }
    freeifaddrs(list);
    return found;
}
static int openSocket(void *pp, const char16_t *server, int flags)
{
    Pipe *p = as<Pipe>(pp, K_PIPE);
    if (!p) return -9;
    if (p->open) return -2;
    addrinfo hints{}, *res = nullptr;
    hints.ai_flags = flags; hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(u8(server).c_str(), nullptr, &hints, &res) != 0 || !res) return -102;
    bool ok = localAddress(res->ai_addr);
    freeaddrinfo(res);
    return ok ? openLink(pp, false) : -101;
}
API int32_t PipeOpenSocketByName(void *pp, void *, const char16_t *server, int32_t) { LOCK; return openSocket(pp, server, 0); }
API int32_t PipeOpenSocketByAddr(void *pp, void *, const char16_t *server, int32_t) { LOCK; return openSocket(pp, server, AI_NUMERICHOST); }
API int32_t EnumeratePorts(char16_t **ports, int32_t max)
{
    LOCK;
    g_ports.clear();
    for (int n = 0; n < 256; n++) {
        struct stat sb;
        if (stat(("/dev/ttyS" + std::to_string(n)).c_str(), &sb) == 0) g_ports.push_back(u16("COM" + std::to_string(n + 1)));
    }
    int k = 0;
    for (; k < (int)g_ports.size() && k < max; k++) ports[k] = (char16_t *)g_ports[k].c_str();
    return k;
}
API int32_t PipeOpenSerial(void *pp, void *, const char16_t *port, int32_t)
{
    LOCK;
    str name = u8(port);
    size_t at = lower(name).rfind("com");
    struct stat sb;
    int n = at == str::npos ? 0 : atoi(name.c_str() + at + 3);
    if (n < 1 || stat(("/dev/ttyS" + std::to_string(n - 1)).c_str(), &sb) != 0) return as<Pipe>(pp, K_PIPE) ? -7 : -9;
    return openLink(pp, false);
}
API BOOL PipeIsOpen(void *pp) { LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); return p && p->open; }
API void PipeSetTimeout(void *pp, int32_t t) { LOCK; if (Pipe *p = as<Pipe>(pp, K_PIPE)) p->timeout = t; }
API void PipeEnableInstall(void *pp, int32_t b) { LOCK; if (Pipe *p = as<Pipe>(pp, K_PIPE)) p->install = b != 0; }
API int32_t PipeCountCommands(void *pp) { LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); return p ? (int)p->cmds.size() : 0; }
API int32_t PipeCountErrors(void *pp) { LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); return p ? (int)p->errs.size() : 0; }
static BOOL peek(std::deque<Msg> *q, int32_t *code, int32_t *size)
{
    if (!q || q->empty()) return 0;
    *code = q->front().code; *size = (int32_t)q->front().data.size(); return 1;
}
static BOOL take(std::deque<Msg> *q, uint8_t *data, int32_t size)
{
    if (!q || q->empty()) return 0;
    bytes &b = q->front().data;
    if (size > 0) memcpy(data, b.data(), std::min((size_t)size, b.size()));
    q->pop_front(); return 1;
}
API BOOL PipePeekCommand(void *pp, int32_t *code, int32_t *size) { LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); return peek(p ? &p->cmds : nullptr, code, size); }
API BOOL PipePeekError(void *pp, int32_t *code, int32_t *size) { LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); return peek(p ? &p->errs : nullptr, code, size); }
API BOOL PipeGetCommand(void *pp, uint8_t *data, int32_t size) { LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); return take(p ? &p->cmds : nullptr, data, size); }
API BOOL PipeGetError(void *pp, uint8_t *data, int32_t size) { LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); return take(p ? &p->errs : nullptr, data, size); }
API BOOL PipeWrite(void *pp, int32_t code)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE);
    if (!p || !p->open) return 0;
    try {
        if (code == C_GETOLEDBERROR) { Writer w; w.errors(p->last); reply(p, C_OLEDBERROR, w.b); }
        else if (code == C_GETTABLES) reply(p, C_TABLELIST, tableList(needDb(p)));
        else failMsg("The device cannot serve request " + std::to_string(code) + ".", E_FAIL);
    } catch (Failure &f) { replyFail(p, f); }
    return 1;
}
API BOOL PipeWaitFor(void *pp, int32_t code)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE);
    if (!p) return 0;
    while (!p->cmds.empty()) {
        if (p->cmds.front().code == code) return 1;
        int dropped = p->cmds.front().code;
        p->cmds.pop_front();
        if (dropped == C_FAIL) return 0;
    }
    return 0;
}

API void *SqlCeDbNew() { LOCK; Db *d = new Db(); d->kind = K_DB; g_objs.insert(d); return d; }
API void SqlCeDbDelete(void *pd) { LOCK; if (Db *d = as<Db>(pd, K_DB)) { dbClose(d); g_objs.erase(d); delete d; } }
API int32_t SqlCeDbOpen(void *pp, void *pd, const char16_t *file, const char16_t *pw, BOOL enc, const char16_t *)
{ LOCK; return dbOpen(as<Pipe>(pp, K_PIPE), as<Db>(pd, K_DB), file, pw, enc, false, false); }
API int32_t SqlCeDbCreate(void *pp, void *pd, const char16_t *file, const char16_t *pw, BOOL enc, BOOL overwrite, const char16_t *)
{ LOCK; return dbOpen(as<Pipe>(pp, K_PIPE), as<Db>(pd, K_DB), file, pw, enc, true, overwrite != 0); }
API int32_t SqlCeDbClose(void *, void *pd) { LOCK; Db *d = as<Db>(pd, K_DB); if (!d || !d->h) return 0; dbClose(d); return 1; }
API int32_t SqlCeDbIsOpen(void *pd) { LOCK; Db *d = as<Db>(pd, K_DB); return d && d->h ? 1 : 0; }
API int32_t SqlCeDbGetVersion(void *pd) { LOCK; Db *d = as<Db>(pd, K_DB); return d && d->h ? d->version : 0; }

API void *SqlCmdNew(SQLCOMMAND *def) { LOCK; Cmd *c = new Cmd(); c->kind = K_CMD; c->def = *def; g_objs.insert(c); return c; }
API void *SqlCmdNewText(SQLCOMMAND *def, const char16_t *text) { LOCK; Cmd *c = (Cmd *)SqlCmdNew(def); c->text = u8(text); c->def.bHasText = 1; return c; }
API void SqlCmdDelete(void *pc) { LOCK; if (Cmd *c = as<Cmd>(pc, K_CMD)) { g_objs.erase(c); delete c; } }
API int32_t SqlCmdAddParam(void *pc, const uint8_t *data, int32_t len, uint32_t status, int32_t)
{
    LOCK; Cmd *c = as<Cmd>(pc, K_CMD);
    if (!c) return 0;
    c->params.push_back(Param{bytes(data, data + (status == 3 ? 0 : len)), status == 3});
    return (int32_t)c->params.size();
}
API void SqlCmdDestroy(void *pp, int32_t index) { LOCK; if (Pipe *p = as<Pipe>(pp, K_PIPE)) p->prepared.erase(index); }
API void *SqlCmdExecute(void *pp, void *pc, int32_t *nError)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); Cmd *c = as<Cmd>(pc, K_CMD);
    if (!p || !p->open || !c) { *nError = 110; return nullptr; }
    Rowset *rs = newRowset(p, current(p), 1);
    try {
        str text = c->text;
        if (text.empty() && p->prepared.count(c->def.iIndex)) text = p->prepared[c->def.iIndex];
        if (c->def.bPrepare) {
            int idx = c->def.iIndex > 0 && p->prepared.count(c->def.iIndex) ? c->def.iIndex : p->nextPrepared++;
            p->prepared[idx] = text; rs->info.iIndex = idx;
        }
        runSql(rs, text, c->params);
        p->last.clear();
    } catch (Failure &f) { keep(p, f); rs->info.hr = f.hr; rs->cols.clear(); rs->rows.clear(); rs->info.nColumns = 0; }
    return rs;
}
API int32_t RowsetGetResult(void *pr) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); return r ? r->info.hr : E_FAIL; }
API int32_t GetRowCount(void *pr) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); return r ? r->info.nRows : 0; }
API BOOL RowsetGetInfo(void *pr, RowsetInfo *info) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); if (!r) { memset(info, 0, sizeof *info); info->hr = E_FAIL; return 0; } *info = r->info; info->nIndexColumns = (int)r->keys.size(); return 1; }
// Both imported forms: RowsetClose(rowset) and RowsetClose(pipe, rowset).
API BOOL RowsetClose(void *a, void *b)
{
    LOCK;
    Rowset *r = as<Rowset>(a, K_ROWSET);
    if (!r && as<Pipe>(a, K_PIPE)) r = as<Rowset>(b, K_ROWSET);
    if (!r) return 0;
    r->kind = K_CLOSED; r->rows.clear(); r->rows.shrink_to_fit();
    return 1;
}
API uint32_t GetColumnInfo(void *pr, COLUMNINFO *out, int32_t n)
{
    LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET);
    if (!r) return 0;
    std::vector<Col> all = r->cols; all.insert(all.end(), r->keys.begin(), r->keys.end());
    int k = 0;
    for (; k < n && k < (int)all.size(); k++) {
        const Col &c = all[k]; COLUMNINFO &ci = out[k];
        memset(&ci, 0, sizeof ci);
        put16(ci.strName, 129, c.name);
        ci.iOrdinal = c.ordinal; ci.dwFlags = c.flags; ci.ulColumnSize = c.size;
        ci.wType = ci.wBlobType = (uint16_t)c.type; ci.bPrecision = (uint8_t)c.prec; ci.bScale = (uint8_t)c.scale;
    }
    return k;
}
static BOOL moveTo(Rowset *r, long k) { if (!r || k < 0 || k >= (long)r->rows.size()) return 0; r->cur = k; return 1; }
API BOOL MoveFirst(void *, void *pr) { LOCK; return moveTo(as<Rowset>(pr, K_ROWSET), 0); }
API BOOL MoveLast(void *, void *pr) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); return moveTo(r, r ? (long)r->rows.size() - 1 : -1); }
API BOOL MoveNext(void *, void *pr) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); return moveTo(r, r ? r->cur + 1 : -1); }
API BOOL MovePrev(void *, void *pr) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); return moveTo(r, r ? r->cur - 1 : -1); }
API BOOL MoveBook(void *, void *pr, uint32_t book)
{
    LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET);
    if (!r) return 0;
    for (size_t k = 0; k < r->rows.size(); k++) if (r->rows[k].book == (int64_t)book) return moveTo(r, (long)k);
    try { if (!r->table.empty() && reread(r, book)) return 1; } catch (Failure &f) { keep(r->pipe, f); }
    return 0;
}
API BOOL GetAllRows(void *, void *pr)
{
    LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET);
    if (!r) return 0;
    try { r->fetch(); } catch (Failure &f) { keep(r->pipe, f); return 0; }
    return 1;
}
API int32_t GetNextRow(void *, void *pr) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); if (!r) return -1; return moveTo(r, r->cur + 1) ? 0 : 1; }
API BOOL GetColumnNo(void *pr, const char16_t *name, int32_t *col) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); *col = r ? r->colNo(u8(name)) : 0; return *col != 0; }
static BOOL columnData(Rowset *r, int i, COLUMNDATA *d)
{
    memset(d, 0, sizeof *d);
    Cell *c = r ? r->cell(i) : nullptr;
    if (!c) return 0;
    if (c->t == SQLITE_NULL) { d->dbStatus = 3; return 1; }
    d->nLength = (int32_t)encode(r->cols[i], *c).size();
    return 1;
}
static BOOL columnValue(Rowset *r, int i, uint8_t *out, int32_t n)
{
    Cell *c = r ? r->cell(i) : nullptr;
    if (!c || c->t == SQLITE_NULL) return 0;
    bytes b = encode(r->cols[i], *c);
    if (n > 0 && !b.empty()) memcpy(out, b.data(), std::min((size_t)n, b.size()));
    return 1;
}
API BOOL GetColumnDataI(void *pr, int32_t i, COLUMNDATA *d) { LOCK; return columnData(as<Rowset>(pr, K_ROWSET), i, d); }
API BOOL GetColumnDataN(void *pr, const char16_t *name, COLUMNDATA *d) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); return columnData(r, r ? r->colNo(u8(name)) : -1, d); }
API BOOL GetColumnValueI(void *pr, int32_t i, uint8_t *out, int32_t n) { LOCK; return columnValue(as<Rowset>(pr, K_ROWSET), i, out, n); }
API BOOL GetColumnValueN(void *pr, const char16_t *name, uint8_t *out, int32_t n) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); return columnValue(r, r ? r->colNo(u8(name)) : -1, out, n); }
API int32_t GetColumnLenI(void *pr, int32_t i) { LOCK; COLUMNDATA d; return columnData(as<Rowset>(pr, K_ROWSET), i, &d) ? d.nLength : -1; }

// ---- tables
API void *TableOpen(void *pp, const char16_t *table, const char16_t *index)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE);
    if (!p || !p->open) return nullptr;
    Rowset *rs = newRowset(p, current(p), 0);
    try {
        sqlite3 *h = needDb(p);
        str real; tableSql(h, u8(table), &real);
        rs->table = real;
        rs->cols.assign(1, bookmark());
        for (auto &c : tableCols(h, real)) rs->cols.push_back(c);
        str ix = u8(index);
        if (!ix.empty()) {
            bool found = false;
            TableDef def = tableDef(h, real);
            for (auto &c : def.cons)
                if (c.kind == 0 && ieq(c.name, ix)) {
                    found = true;
                    for (size_t k = 0; k < c.cols.size(); k++) { int n = rs->colNo(c.cols[k]); if (n) { Col kc = rs->cols[n]; kc.desc = k < c.desc.size() && c.desc[k]; rs->keys.push_back(kc); } }
                }
            if (!found) {
                Stmt x(h, "SELECT x.name, x.\"desc\" FROM pragma_index_list(?) l, pragma_index_xinfo(l.name) x WHERE l.name = ? COLLATE NOCASE AND x.key = 1 ORDER BY x.seqno");
                x.bind(1, real).bind(2, ix);
                while (x.step()) { found = true; int n = rs->colNo(x.text(0)); if (n) { Col kc = rs->cols[n]; kc.desc = x.i(1) != 0; rs->keys.push_back(kc); } }
            }
            if (!found) failMsg("The specified index does not exist. [ " + ix + " ]");
            rs->order = " ORDER BY ";
            for (size_t k = 0; k < rs->keys.size(); k++) rs->order += (k ? ", " : "") + quote(rs->keys[k].name) + (rs->keys[k].desc ? " DESC" : " ASC");
            rs->order += ", rowid";
        }
        rs->info.nColumns = (int)rs->cols.size();
        rs->fetch();
        p->last.clear();
    } catch (Failure &f) { keep(p, f); rs->info.hr = f.hr; }
    return rs;
}
API BOOL TableIgnore(void *pr) { LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET); if (!r) return 0; r->buffer.clear(); return 1; }
API BOOL SetColumnValueI(void *pr, int32_t i, const uint8_t *data, int32_t n)
{
    LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET);
    if (!r || i < 1 || i >= (int)r->cols.size()) return 0;
    r->buffer[i] = decode(r->cols[i].type, data, n);
    return 1;
}
static BOOL writeRow(Pipe *p, Rowset *r, bool insert)
{
    if (!r || r->table.empty() || !p) return 0;
    try {
        sqlite3 *h = needDb(p);
        str sql;
        std::vector<const Cell *> vals;
        if (insert) {
            str names, marks;
            for (auto &b : r->buffer) { names += (vals.empty() ? "" : ", ") + quote(r->cols[b.first].name); marks += vals.empty() ? "?" : ", ?"; vals.push_back(&b.second); }
            sql = "INSERT INTO " + quote(r->table) + (vals.empty() ? str(" DEFAULT VALUES") : " (" + names + ") VALUES (" + marks + ")");
        } else {
            Row *row = r->row();
            if (!row) failMsg("There is no current row.", E_FAIL);
            if (r->buffer.empty()) return 1;
            for (auto &b : r->buffer) { sql += (vals.empty() ? "" : ", ") + quote(r->cols[b.first].name) + " = ?"; vals.push_back(&b.second); }
            sql = "UPDATE " + quote(r->table) + " SET " + sql + " WHERE rowid = ?";
        }
        Stmt s(h, sql);
        for (size_t k = 0; k < vals.size(); k++) vals[k]->bind(s.st, (int)k + 1);
        if (!insert) s.bind((int)vals.size() + 1, r->row()->book);
        s.step();
        int64_t book = insert ? sqlite3_last_insert_rowid(h) : r->row()->book;
        r->buffer.clear();
        reread(r, book);
        p->last.clear();
        return 1;
    } catch (Failure &f) { keep(p, f); return 0; }
}
API BOOL TableInsert(void *pp, void *pr) { LOCK; return writeRow(as<Pipe>(pp, K_PIPE), as<Rowset>(pr, K_ROWSET), true); }
API BOOL TableUpdate(void *pp, void *pr) { LOCK; return writeRow(as<Pipe>(pp, K_PIPE), as<Rowset>(pr, K_ROWSET), false); }
API BOOL SetRowData(void *pp, void *pr, int32_t, BOOL) { LOCK; return writeRow(as<Pipe>(pp, K_PIPE), as<Rowset>(pr, K_ROWSET), false); }
API BOOL TableDelete(void *pp, void *pr)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); Rowset *r = as<Rowset>(pr, K_ROWSET);
    if (!p || !r || !r->row() || r->table.empty()) return 0;
    try {
        Stmt s(needDb(p), "DELETE FROM " + quote(r->table) + " WHERE rowid = ?");
        s.bind(1, r->row()->book).step();
        r->rows.erase(r->rows.begin() + r->cur);
        r->info.nRows = (int)r->rows.size();
        p->last.clear();
        return 1;
    } catch (Failure &f) { keep(p, f); return 0; }
}
API BOOL GetRowData(void *pp, void *pr, int32_t)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); Rowset *r = as<Rowset>(pr, K_ROWSET);
    if (!p || !r || !r->row()) return 0;
    if (r->table.empty()) return 1;
    try { return reread(r, r->row()->book); } catch (Failure &f) { keep(p, f); return 0; }
}

// ---- seek
API int32_t SetSeekValueI(void *pr, int32_t i, const uint8_t *data, int32_t n)
{
    LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET);
    if (!r || i < 0 || i >= (int)r->keys.size()) return 0;
    r->seek[i] = decode(r->keys[i].type, data, n); r->nextSeek = i + 1;
    return 1;
}
API int32_t SetSeekStatusI(void *pr, uint32_t status)
{
    LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET);
    if (!r || r->nextSeek >= (int)r->keys.size() || status != 3) return 0;
    r->seek[r->nextSeek++] = Cell();
    return 1;
}
API int32_t Seek(void *pp, void *pr, uint32_t options)
{
    LOCK; Rowset *r = as<Rowset>(pr, K_ROWSET);
    if (!r || r->keys.empty()) return 0;
    std::map<int, Cell> key; key.swap(r->seek); r->nextSeek = 0;
    try { long keepCur = r->cur; int64_t book = r->row() ? r->row()->book : -1; r->fetch(); r->cur = keepCur; for (size_t k = 0; k < r->rows.size(); k++) if (r->rows[k].book == book) r->cur = (long)k; }
    catch (Failure &f) { if (Pipe *p = as<Pipe>(pp, K_PIPE)) keep(p, f); return 0; }
    // Compares a row with the key in the index's order: <0 row before key, 0 equal, >0 after.
    auto cmp = [&](const Row &row) {
        for (auto &kv : key) {
            int n = r->colNo(r->keys[kv.first].name);
            int c = cmpCell(row.v[n - 1], kv.second);
            if (r->keys[kv.first].desc) c = -c;
            if (c) return c;
        }
        return 0;
    };
    long n = (long)r->rows.size(), hit = -1;
    for (long k = 0; k < n && hit < 0; k++) {
        int c = cmp(r->rows[k]);
        if ((options & 1 && c == 0) || (options & 4 && c >= 0) || (options & 8 && c > 0)) hit = k;
    }
    for (long k = n - 1; k >= 0 && hit < 0; k--) {
        int c = cmp(r->rows[k]);
        if ((options & 2 && c == 0) || (options & 16 && c <= 0) || (options & 32 && c < 0)) hit = k;
    }
    if (hit < 0) return 0;
    r->cur = hit;
    return 1;
}

// ---- column schema of a rowset
API void *GetSchemaRowset(void *pp, void *pr)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE); Rowset *src = as<Rowset>(pr, K_ROWSET);
    if (!p || !p->open) return nullptr;
    Rowset *rs = newRowset(p, current(p), 1);
    if (!src) { rs->info.hr = E_FAIL; keep(p, Failure{E_FAIL, 0, "The rowset is not open."}); return rs; }
    const char *names[] = {"DBCOLUMN_IDNAME", "DBCOLUMN_GUID", "DBCOLUMN_PROPID", "DBCOLUMN_NAME", "DBCOLUMN_NUMBER", "DBCOLUMN_TYPE",
                           "DBCOLUMN_TYPEINFO", "DBCOLUMN_COLUMNSIZE", "DBCOLUMN_PRECISION", "DBCOLUMN_SCALE", "DBCOLUMN_FLAGS",
                           "DBCOLUMN_BASECOLUMNNAME", "DBCOLUMN_BASETABLENAME"};
    int types[] = {T_WSTR, T_GUID, T_UI4, T_WSTR, T_UI4, T_UI2, T_WSTR, T_I4, T_I4, T_I4, T_UI4, T_WSTR, T_WSTR};
    rs->cols.assign(1, bookmark());
    for (int k = 0; k < 13; k++) { Col c; c.name = names[k]; c.ordinal = k + 1; c.type = types[k]; c.flags = F_NULLABLE; c.size = types[k] == T_WSTR ? 128 : 4; rs->cols.push_back(c); }
    auto I = [](int64_t v) { Cell c; c.t = SQLITE_INTEGER; c.i = v; return c; };
    auto S = [](const str &v) { Cell c; c.t = SQLITE_TEXT; c.s = v; return c; };
    for (size_t k = 0; k < src->cols.size(); k++) {
        const Col &c = src->cols[k];
        Row row; row.book = (int64_t)k + 1;
        bool bm = k == 0;
        row.v = {bm ? Cell() : S(c.name), Cell(), Cell(), bm ? Cell() : S(c.name), I(c.ordinal), I(c.type), Cell(), I(c.size),
                 I(c.prec), I(c.scale), I(c.flags), bm || c.table.empty() ? Cell() : S(c.base), bm || c.table.empty() ? Cell() : S(c.table)};
        rs->rows.push_back(row);
    }
    rs->info.nColumns = (int)rs->cols.size(); rs->info.nRows = (int)rs->rows.size();
    return rs;
}

// ---- schema requests and renames
API BOOL GetTableSchemaInfo(void *pp, const char16_t *table)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE);
    if (!p || !p->open) return 0;
    try { reply(p, C_TABLEINFO, tableInfo(needDb(p), u8(table))); } catch (Failure &f) { replyFail(p, f); }
    return 1;
}
static BOOL change(void *pp, const std::function<void(sqlite3 *)> &work)
{
    Pipe *p = as<Pipe>(pp, K_PIPE);
    if (!p || !p->open) return 0;
    try { work(needDb(p)); p->last.clear(); return 1; } catch (Failure &f) { keep(p, f); return 0; }
}
API BOOL TableRename(void *pp, const char16_t *from, const char16_t *to)
{
    LOCK;
    return change(pp, [&](sqlite3 *h) {
        str a = u8(from), b = u8(to), real; tableSql(h, a, &real);
        Tx tx(h);
        exec(h, "ALTER TABLE " + quote(real) + " RENAME TO " + quote(b));
            Stmt m(h, "UPDATE __ce_columns SET tbl = ? WHERE tbl = ?"); m.bind(1, b).bind(2, real).step();
        syncTriggers(h);
        tx.commit();
    });
}
API BOOL ColumnRename(void *pp, const char16_t *table, const char16_t *from, const char16_t *to)
{
    LOCK;
    return change(pp, [&](sqlite3 *h) {
        str real, a = u8(from), b = u8(to); tableSql(h, u8(table), &real);
        Tx tx(h);
        exec(h, "ALTER TABLE " + quote(real) + " RENAME COLUMN " + quote(a) + " TO " + quote(b));
            Stmt m(h, "UPDATE __ce_columns SET col = ? WHERE tbl = ? AND col = ? COLLATE NOCASE"); m.bind(1, b).bind(2, real).bind(3, a).step();
        syncTriggers(h);
        tx.commit();
    });
}
API BOOL IndexRename(void *pp, const char16_t *table, const char16_t *from, const char16_t *to)
{
    LOCK;
    return change(pp, [&](sqlite3 *h) {
        str a = u8(from), b = u8(to);
        TableDef t = tableDef(h, u8(table));
        { Stmt s(h, "SELECT 1 FROM sqlite_master WHERE type = 'index' AND name = ? COLLATE NOCASE"); s.bind(1, b); if (s.step()) failMsg("An index with this name already exists. [ " + b + " ]"); }
        for (auto &c : t.cons) if (ieq(c.name, b)) failMsg("A constraint with this name already exists. [ " + b + " ]");
        for (auto &c : t.cons)
            if (c.kind == 0 && ieq(c.name, a)) { c.name = b; rebuild(h, t); return; }
        str sql;
        {
            Stmt s(h, "SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = ? AND name = ? COLLATE NOCASE AND sql IS NOT NULL");
            s.bind(1, t.name).bind(2, a);
            if (!s.step()) failMsg("The specified index does not exist. [ " + a + " ]");
            sql = s.text(0);
        }
        std::vector<Tok> v = lex(sql);
        size_t k = 0; while (k < v.size() && !kw(v, k, "INDEX")) k++;
        if (kw(v, k + 1, "IF")) k += 3;
        Tx tx(h);
        exec(h, "DROP INDEX " + quote(a));
        exec(h, join(v, 0, k + 1) + " " + quote(b) + " " + sql.substr(v[k + 2].at));
        tx.commit();
    });
}

// ---- table copy
API BOOL TableTransfer(void *pp, SCHTableTransfer *x, SCHColumnMap *map)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE);
    if (!p || !p->open) return 0;
    try {
        sqlite3 *h = needDb(p);
        str src, tgt; tableSql(h, u8(x->strTableSrc), &src); tableSql(h, u8(x->strTableTgt), &tgt);
        std::vector<Col> sc = tableCols(h, src), tc = tableCols(h, tgt);
        std::vector<str> from, to;
        for (int k = 0; k < x->nColumns; k++) {
            str a = u8(map[k].strColumnSrc), b = u8(map[k].strColumnTgt);
            if (a.empty()) continue;
            for (auto &c : sc) if (ieq(c.name, a)) map[k].iColumnSrc = c.ordinal;
            for (auto &c : tc) if (ieq(c.name, b)) map[k].iColumnTgt = c.ordinal;
            if (map[k].iColumnSrc < 0) failMsg("The column name is not valid. [ " + a + " ]");
            if (map[k].iColumnTgt < 0) failMsg("The column name is not valid. [ " + b + " ]");
            from.push_back(a); to.push_back(b);
        }
        Tx tx(h);
        Stmt read(h, "SELECT " + cols(from) + " FROM " + quote(src));
        str marks; for (size_t k = 0; k < to.size(); k++) marks += k ? ", ?" : "?";
        Stmt write(h, "INSERT INTO " + quote(tgt) + " (" + cols(to) + ") VALUES (" + marks + ")");
        int copied = 0;
        while (read.step()) {
            sqlite3_reset(write.st);
            for (size_t k = 0; k < from.size(); k++) Cell::of(read.st, (int)k).bind(write.st, (int)k + 1);
            write.step();
            copied++;
        }
        tx.commit();
        for (int k = 0; k < copied; k++) reply(p, C_PROGRESS);
        reply(p, C_OK);
        p->last.clear();
    } catch (Failure &f) { replyFail(p, f); }
    return 1;
}

// ---- files on the device
API int32_t BrowseFiles(void *pp, const char16_t *spec, uint32_t attr)
{
    LOCK; Pipe *p = as<Pipe>(pp, K_PIPE);
    g_browse.clear();
    if (!p || !p->open) return 0;
    str s = u8(spec);
    size_t cut = s.find_last_of("\\/");
    str dir = cut == str::npos ? "" : s.substr(0, cut), pat = cut == str::npos ? s : s.substr(cut + 1);
    str path = dir.empty() && !p->local ? deviceRoot() : resolve(p, dir.empty() ? "/" : dir);
    DIR *d = opendir(path.c_str());
    if (!d) return 0;
    while (dirent *e = readdir(d)) {
        str n = e->d_name;
        if (n == "." || n == ".." || !wild(pat.c_str(), n.c_str())) continue;
        struct stat sb;
        if (stat((path + "/" + n).c_str(), &sb) != 0) continue;
        bool isDir = S_ISDIR(sb.st_mode);
        if ((attr & 16) && !isDir) continue;
        FILE_REC fr; memset(&fr, 0, sizeof fr);
        fr.ftLastWrite = (int64_t)sb.st_mtime * 10000000 + 116444736000000000LL;
        fr.dwFileSizeHi = (uint32_t)((uint64_t)sb.st_size >> 32); fr.dwFileSizeLo = (uint32_t)sb.st_size;
        fr.dwAttr = isDir ? 16 : 0x20;
        put16(fr.strFileName, 260, n);
        g_browse.push_back(fr);
    }
    closedir(d);
    std::sort(g_browse.begin(), g_browse.end(), [](const FILE_REC &a, const FILE_REC &b) { return u8(a.strFileName) < u8(b.strFileName); });
    return (int32_t)g_browse.size();
}
API BOOL GetBrowseList(int32_t i, FILE_REC *out)
{
    LOCK;
    if (i < 0 || i >= (int)g_browse.size()) return 0;
    *out = g_browse[i];
    return 1;
}
