/*
 * Stand-in for the native file-format library MelnotroFormatNative.dll that
 * Melnotro.Sdk.FormatToolkit's MelnotroDesignerParser P/Invokes: the real library cannot be had.
 * It reads and writes a plain text format instead of the real binary files: UTF-8, one record per
 * line, "Type|Key=Value|...", with '\' escaping '|', '\' and newlines ("\n"). The first record is
 * the document (SchLib, SchDoc, PcbLib); the later ones are its objects, numbered from 0;
 * "Owner=<n>" names an object's owner. Keys are the member names without Get/Set (VaultGuid,
 * ItemGuid, Color, Layer, ...); unknown keys are kept in order. The objects are COM objects (one
 * vtable per interface of Melnotro.Sdk.FormatToolkit, slots that no caller uses return E_NOTIMPL),
 * which Mono wraps; strings are BSTRs as Mono allocates them.
 * Built by Melnotro.Sdk.FormatToolkit's csproj with g++ into libMelnotroFormatNative.so.
 */
#include <atomic>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <memory>
#include <string>
#include <vector>
#include <initializer_list>

typedef int HR;
typedef char16_t* BSTR;
static const HR S_OK = 0, E_NOTIMPL = (HR)0x80004001, E_NOINTERFACE = (HR)0x80004002, E_INVALIDARG = (HR)0x80070057;

struct Rec { std::string type; std::vector<std::pair<std::string, std::string> > kv; };
struct Doc { std::vector<Rec> recs; };   // recs[0] is the document, recs[n + 1] is object n

// ---- strings: UTF-8 inside, BSTR (4-byte byte length, UTF-16, NUL) outside ----
static std::string utf8(const char16_t* p)
{
    std::string s;
    if (!p) return s;
    size_t n = ((const unsigned int*)p)[-1] / 2;
    for (size_t i = 0; i < n; i++) {
        unsigned c = p[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (p[++i] - 0xDC00);
        if (c < 0x80) s += (char)c;
        else if (c < 0x800) { s += (char)(0xC0 | c >> 6); s += (char)(0x80 | (c & 63)); }
        else if (c < 0x10000) { s += (char)(0xE0 | c >> 12); s += (char)(0x80 | (c >> 6 & 63)); s += (char)(0x80 | (c & 63)); }
        else { s += (char)(0xF0 | c >> 18); s += (char)(0x80 | (c >> 12 & 63)); s += (char)(0x80 | (c >> 6 & 63)); s += (char)(0x80 | (c & 63)); }
    }
    return s;
}

static BSTR bstr(const std::string& s)
{
    std::u16string w;
    for (size_t i = 0; i < s.size();) {
        unsigned c = (unsigned char)s[i++];
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && i < s.size()) c = c << 6 | (s[i++] & 63);
        if (c >= 0x10000) { w += (char16_t)(0xD800 + ((c - 0x10000) >> 10)); w += (char16_t)(0xDC00 + (c & 0x3FF)); }
        else w += (char16_t)c;
    }
    char* b = (char*)malloc(4 + w.size() * 2 + 2);
    *(unsigned int*)b = (unsigned int)(w.size() * 2);
    memcpy(b + 4, w.c_str(), w.size() * 2 + 2);
    return (BSTR)(b + 4);
}

// ---- the text file ----
static std::string unescape(const std::string& s)
{
    std::string r;
    for (size_t i = 0; i < s.size(); i++) {
        if (s[i] == '\\' && i + 1 < s.size()) { i++; r += s[i] == 'n' ? '\n' : s[i]; }
        else r += s[i];
    }
    return r;
}

static std::string escape(const std::string& s)
{
    std::string r;
    for (char c : s) {
        if (c == '\\' || c == '|') { r += '\\'; r += c; }
        else if (c == '\n') r += "\\n";
        else r += c;
    }
    return r;
}

static std::shared_ptr<Doc> readDoc(const std::string& name, const char* type, std::string& error)
{
    FILE* f = fopen(name.c_str(), "rb");
    if (!f) { error = "Cannot open file " + name; return nullptr; }
    std::string text;
    char buf[4096];
    for (size_t n; (n = fread(buf, 1, sizeof buf, f)) > 0;) text.append(buf, n);
    fclose(f);
    auto doc = std::make_shared<Doc>();
    size_t pos = 0;
    while (pos < text.size()) {
        size_t end = text.find('\n', pos);
        if (end == std::string::npos) end = text.size();
        std::string line = text.substr(pos, end - pos);
        pos = end + 1;
        if (!line.empty() && line.back() == '\r') line.pop_back();
        if (line.empty()) continue;
        std::vector<std::string> fields(1);
        for (size_t i = 0; i < line.size(); i++) {
            if (line[i] == '|') { fields.emplace_back(); continue; }
            if (line[i] == '\\' && i + 1 < line.size()) fields.back() += line[i++];
            fields.back() += line[i];
        }
        Rec rec;
        rec.type = unescape(fields[0]);
        for (size_t i = 1; i < fields.size(); i++) {
            size_t eq = fields[i].find('=');
            rec.kv.emplace_back(unescape(fields[i].substr(0, eq)), eq == std::string::npos ? "" : unescape(fields[i].substr(eq + 1)));
        }
        doc->recs.push_back(rec);
    }
    if (doc->recs.empty() || doc->recs[0].type != type) { error = name + " is not a " + type + " file"; return nullptr; }
    return doc;
}

static bool writeDoc(const std::string& name, const Doc& doc, std::string& error)
{
    std::string text;
    for (const Rec& r : doc.recs) {
        text += escape(r.type);
        for (auto& kv : r.kv) text += "|" + escape(kv.first) + "=" + escape(kv.second);
        text += "\n";
    }
    FILE* f = fopen(name.c_str(), "wb");
    if (!f || fwrite(text.data(), 1, text.size(), f) != text.size()) error = "Cannot write file " + name;
    if (f) fclose(f);
    return error.empty();
}

// ---- COM objects: one object per record, one face (vtable pointer) per interface ----
static const std::string* find(Rec& r, const char* key)
{
    for (auto& kv : r.kv) if (kv.first == key) return &kv.second;
    return nullptr;
}

struct GUID_ { unsigned char b[16]; };
struct Iface { GUID_ iid; void** vt; };
struct Obj;
struct Face { void** vt; Obj* o; };
struct Obj {
    std::atomic<int> refs;
    std::shared_ptr<Doc> doc;
    int rec;
    int n;
    Face faces[3];
    const Iface* ifs[3];
    Rec& r() { return doc->recs[rec]; }
    const std::string* find(const char* key) { return ::find(r(), key); }
    void set(const char* key, const std::string& v)
    {
        for (auto& kv : r().kv) if (kv.first == key) { kv.second = v; return; }
        if (!v.empty()) r().kv.emplace_back(key, v);
    }
    int getInt(const char* key) { const std::string* v = find(key); return v ? atoi(v->c_str()) : 0; }
};

static GUID_ parseGuid(const char* s)
{
    unsigned d1, d2, d3, b[8];
    sscanf(s, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x", &d1, &d2, &d3, &b[0], &b[1], &b[2], &b[3], &b[4], &b[5], &b[6], &b[7]);
    GUID_ g;
    memcpy(g.b, &d1, 4);
    unsigned short w2 = d2, w3 = d3;
    memcpy(g.b + 4, &w2, 2);
    memcpy(g.b + 6, &w3, 2);
    for (int i = 0; i < 8; i++) g.b[8 + i] = (unsigned char)b[i];
    return g;
}

static HR QueryInterface(Face* f, const GUID_* iid, void** out);
static HR AddRef(Face* f) { return ++f->o->refs; }
static HR Release(Face* f)
{
    int n = --f->o->refs;
    if (n == 0) delete f->o;
    return n;
}
static HR NotImpl() { return E_NOTIMPL; }

static Iface* makeIface(const char* iid, int members, std::initializer_list<std::pair<int, void*> > slots)
{
    Iface* i = new Iface;
    i->iid = parseGuid(iid);
    i->vt = new void*[members + 3];
    i->vt[0] = (void*)QueryInterface;
    i->vt[1] = (void*)AddRef;
    i->vt[2] = (void*)Release;
    for (int k = 0; k < members; k++) i->vt[k + 3] = (void*)NotImpl;
    for (auto& s : slots) i->vt[s.first + 3] = s.second;
    return i;
}

static const GUID_ IID_IUnknown = parseGuid("00000000-0000-0000-C000-000000000046");

static HR QueryInterface(Face* f, const GUID_* iid, void** out)
{
    Obj* o = f->o;
    *out = nullptr;
    if (!memcmp(iid, &IID_IUnknown, 16)) *out = &o->faces[0];
    for (int i = 0; i < o->n; i++)
        if (!memcmp(iid, &o->ifs[i]->iid, 16)) *out = &o->faces[i];
    if (!*out) return E_NOINTERFACE;
    ++o->refs;
    return S_OK;
}

// ---- members: Get<Key>/Set<Key> read and write the record's keys ----
template <const char* K> static HR getS(Face* f, BSTR* r) { const std::string* v = f->o->find(K); *r = v ? bstr(*v) : nullptr; return S_OK; }
template <const char* K> static HR setS(Face* f, BSTR v) { f->o->set(K, utf8(v)); return S_OK; }
template <const char* K> static HR getI(Face* f, int* r) { *r = f->o->getInt(K); return S_OK; }
template <const char* K> static HR setI(Face* f, int v) { f->o->set(K, std::to_string(v)); return S_OK; }
#define KEY(k) static constexpr char k[] = #k;
KEY(ReleaseVaultGuid) KEY(PropsVaultGuid) KEY(PropsRevisionGuid) KEY(ReleaseItemGuid) KEY(ItemRevisionGuid)
KEY(VaultGuid) KEY(ItemGuid) KEY(RevisionGuid) KEY(DesignItemId) KEY(SourceLibraryName)
KEY(SymbolVaultGuid) KEY(SymbolItemGuid) KEY(SymbolRevisionGuid)
KEY(ModelName) KEY(ModelVaultGuid) KEY(ModelItemGuid) KEY(ModelRevisionGuid)
KEY(Color) KEY(AreaColor) KEY(PinColor) KEY(OverideColors) KEY(Layer) KEY(IsDesignator) KEY(Owner)
#define S(pos, k) { pos, (void*)getS<k> }
#define W(pos, k) { pos, (void*)setS<k> }
#define I(pos, k) { pos, (void*)getI<k> }
#define WI(pos, k) { pos, (void*)setI<k> }
#define F(pos, fn) { pos, (void*)fn }

static Obj* makeObj(const std::shared_ptr<Doc>& doc, int rec);
static void* face(Obj* o, const Iface* i)
{
    for (int k = 0; k < o->n; k++) if (o->ifs[k] == i) return &o->faces[k];
    return nullptr;
}

// The objects a parent holds: the records of a type ("": any) owned by owner (-2: any owner).
static std::vector<int> children(Obj* o, const char* type, int owner)
{
    std::vector<int> list;
    for (int i = 1; i < (int)o->doc->recs.size(); i++) {
        Rec& r = o->doc->recs[i];
        const std::string* own = find(r, Owner);
        if ((!type[0] || r.type == type) && (owner == -2 || (own ? atoi(own->c_str()) : -1) == owner)) list.push_back(i);
    }
    return list;
}
static int ownIndex(Obj* o) { return o->rec == 0 ? -1 : o->rec - 1; }

extern Iface *SchBasic, *SchComponent, *PcbComponent, *PcbPrimitive;
template <const char* Type, int Any> static HR count(Face* f, int* r)
{
    *r = (int)children(f->o, Type, Any ? -2 : ownIndex(f->o)).size();
    return S_OK;
}
template <const char* Type, int Any, Iface** As> static HR item(Face* f, int i, void** r)
{
    std::vector<int> list = children(f->o, Type, Any ? -2 : ownIndex(f->o));
    *r = nullptr;
    if (i < 0 || i >= (int)list.size()) return E_INVALIDARG;
    *r = face(makeObj(f->o->doc, list[i]), *As);
    return S_OK;
}
static constexpr char AnyType[] = "", Component[] = "Component";

static HR ownerIndex(Face* f, int* r) { const std::string* v = f->o->find(Owner); *r = v ? atoi(v->c_str()) : -1; return S_OK; }
static int overideColors(Face* f) { return f->o->getInt(OverideColors) ? -1 : 0; }
static HR isDesignator(Face* f, short* r) { *r = f->o->getInt(IsDesignator) ? -1 : 0; return S_OK; }

static const char* const schCodes[] = { "", "Component", "Pin", "Symbol", "Label", "Bezier", "Polyline", "Polygon", "Ellipse",
    "Pie", "RoundRectangle", "EllipticalArc", "Arc", "Line", "Rectangle", "SheetSymbol", "SheetEntry" };
static const char* const pcbCodes[] = { "", "Arc", "Pad", "Via", "Track", "Text", "Fill", "", "", "", "", "", "ComponentBody" };
template <const char* const* Codes, int N> static HR code(Face* f, unsigned char* r)
{
    *r = 0;
    for (int i = 1; i < N; i++) if (f->o->r().type == Codes[i]) *r = (unsigned char)i;
    return S_OK;
}

static Iface* SchLibrary = makeIface("911AFD49-8BCD-4341-B74F-CBD2D9BDA300", 168, {
    F(64, (count<Component, 1>)), F(68, (item<Component, 1, &SchComponent>)),
    S(85, PropsRevisionGuid), S(86, PropsVaultGuid), S(89, ReleaseVaultGuid),
    W(127, PropsRevisionGuid), W(128, PropsVaultGuid), W(131, ReleaseVaultGuid) });
static Iface* SchSheet = makeIface("4AAB8F9F-70CD-40FB-BECF-52D41B3D0554", 162, {
    F(65, (count<AnyType, 1>)), F(77, (item<AnyType, 1, &SchBasic>)),
    S(89, ReleaseVaultGuid), W(131, ReleaseVaultGuid), S(155, ItemRevisionGuid), S(156, ReleaseItemGuid),
    W(159, ItemRevisionGuid), W(160, ReleaseItemGuid) });
Iface* SchBasic = makeIface("328C4E39-68C2-440C-B044-B4DE00D73192", 26, { F(12, ownerIndex) });
Iface* SchComponent = makeIface("6E0FBB2D-189B-442A-8C26-C38206B55E9B", 136, {
    F(9, (item<AnyType, 0, &SchBasic>)), F(11, (count<AnyType, 0>)),
    I(26, AreaColor), I(27, Color), WI(45, AreaColor), WI(46, Color), S(73, DesignItemId), S(78, ItemGuid),
    F(82, overideColors), I(85, PinColor), S(87, RevisionGuid), S(92, SymbolItemGuid), S(93, SymbolRevisionGuid),
    S(94, SymbolVaultGuid), S(99, VaultGuid), W(109, DesignItemId), W(114, ItemGuid), WI(121, PinColor),
    W(123, RevisionGuid), W(127, SourceLibraryName), W(128, SymbolItemGuid), W(129, SymbolRevisionGuid),
    W(130, SymbolVaultGuid), W(135, VaultGuid) });
static Iface* SchSheetSymbol = makeIface("03B055D3-59A3-4CD5-83AC-EC43F4F24F68", 88, {
    S(70, DesignItemId), S(72, ItemGuid), S(73, RevisionGuid), S(78, VaultGuid),
    W(81, ItemGuid), W(82, RevisionGuid), W(87, VaultGuid) });
static Iface* SchImplementation = makeIface("9156452C-C3D2-4E0A-A4AF-7FF53BF6C3D2", 54, {
    S(35, ModelItemGuid), S(36, ModelName), S(37, ModelRevisionGuid), S(39, ModelVaultGuid),
    W(48, ModelItemGuid), W(50, ModelRevisionGuid), W(52, ModelVaultGuid) });
static Iface* SchGraphical = makeIface("0ADE859B-EEFD-4B2E-9E7C-3000F984826F", 64, {
    F(10, (code<schCodes, 17>)), I(26, AreaColor), I(27, Color), WI(45, AreaColor), WI(46, Color) });
static Iface* SchLabel = makeIface("59B71E62-AD99-4497-8FFF-00591C020D60", 86, {});
static Iface* PcbLibrary = makeIface("C4D9A1BB-D737-4F8A-9A46-C0E463367CC8", 13, {
    F(0, (item<Component, 1, &PcbComponent>)), F(1, (count<Component, 1>)), S(6, VaultGuid), W(12, VaultGuid) });
Iface* PcbComponent = makeIface("40BBDC27-F3FB-4C1E-8DC3-2B3A7DFEFA58", 9, {
    S(1, ItemGuid), S(2, ItemRevisionGuid), F(3, (item<AnyType, 0, &PcbPrimitive>)), F(4, (count<AnyType, 0>)),
    S(5, VaultGuid), W(6, ItemGuid), W(7, ItemRevisionGuid), W(8, VaultGuid) });
Iface* PcbPrimitive = makeIface("7FA5E749-11B7-4637-8C8A-5995D4650C42", 21, {
    I(5, Layer), F(10, (code<pcbCodes, 13>)), WI(16, Layer) });
static Iface* PcbText = makeIface("AC3F106D-FCCF-4525-AAA1-A246C2742DAF", 91, { F(40, isDesignator) });

// The record's type decides the interfaces its object answers to.
static Obj* makeObj(const std::shared_ptr<Doc>& doc, int rec)
{
    Obj* o = new Obj;
    o->refs = 0;
    o->doc = doc;
    o->rec = rec;
    const std::string& t = doc->recs[rec].type, &d = doc->recs[0].type;
    std::vector<Iface*> ifs;
    if (rec == 0) ifs = { t == "SchLib" ? SchLibrary : t == "SchDoc" ? SchSheet : PcbLibrary };
    else if (d == "PcbLib") ifs = t == "Component" ? std::vector<Iface*>{ PcbComponent } : t == "Text" ? std::vector<Iface*>{ PcbPrimitive, PcbText } : std::vector<Iface*>{ PcbPrimitive };
    else ifs = { SchBasic, t == "Implementation" ? nullptr : SchGraphical, t == "Component" ? SchComponent : t == "SheetSymbol" ? SchSheetSymbol : t == "Implementation" ? SchImplementation : t == "Label" ? SchLabel : nullptr };
    o->n = 0;
    for (Iface* i : ifs) if (i) { o->ifs[o->n] = i; o->faces[o->n].vt = i->vt; o->faces[o->n].o = o; o->n++; }
    o->refs = 1;
    return o;
}

// ---- exports ----
static void load(BSTR filename, const char* type, void** result, BSTR* message)
{
    std::string error;
    std::shared_ptr<Doc> doc = readDoc(utf8(filename), type, error);
    *result = doc ? &makeObj(doc, 0)->faces[0] : nullptr;
    *message = doc ? nullptr : bstr(error);
}

static void save(BSTR filename, void* object, BSTR* message)
{
    std::string error;
    if (!object) error = "No document to save";
    else writeDoc(utf8(filename), *((Face*)object)->o->doc, error);
    *message = error.empty() ? nullptr : bstr(error);
}

extern "C" {
void LoadSchLibrary(BSTR filename, void** library, BSTR* message) { load(filename, "SchLib", library, message); }
void SaveSchLibrary(BSTR filename, void* library, BSTR* message) { save(filename, library, message); }
void LoadSchDocument(BSTR filename, void** document, BSTR* message) { load(filename, "SchDoc", document, message); }
void SaveSchDocument(BSTR filename, void* document, BSTR* message) { save(filename, document, message); }
void LoadPcbLibrary(BSTR filename, void** library, BSTR* message) { load(filename, "PcbLib", library, message); }
void SavePcbLibrary(BSTR filename, void* library, BSTR* message) { save(filename, library, message); }
void LoadPcbDocument(BSTR filename, void** document, BSTR* message)
{
    *document = nullptr;
    *message = bstr("This format library stand-in cannot load PcbDoc files: " + utf8(filename));
}
void SavePcbDocument(BSTR filename, void* document, BSTR* message) { *message = bstr("This format library stand-in cannot save PcbDoc files"); }
}
