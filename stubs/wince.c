// Stand-in for Windows CE's coredll.dll, ole32.dll and oleaut32.dll: the calls InTheHand makes, for Mono on Linux.
#define _GNU_SOURCE
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>

#ifndef MAP_FIXED_NOREPLACE
#define MAP_FIXED_NOREPLACE 0x100000
#endif

typedef int32_t HRESULT;
#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define DISP_E_BADVARTYPE ((HRESULT)0x80020008)
#define DISP_E_BADPARAMCOUNT ((HRESULT)0x8002000E)
#define STG_E_INVALIDFUNCTION ((HRESULT)0x80030001)
#define STG_E_MEDIUMFULL ((HRESULT)0x80030070)
#define LMEM_MOVEABLE 0x2
#define LMEM_ZEROINIT 0x40
#define SND_MEMORY 0x4
#define VT_VARIANT 12

// ---- Memory. The library writes pointers as 32-bit ints, so every block lies below 2 GiB:
// one region reserved at a low address, cut into blocks of 32 << k bytes (a 16-byte head, then
// the data); a freed block waits on the list of its size for the next request of that size.
#define REGION (512u << 20)
typedef struct Head { uint32_t cls, size; struct Head *next; } Head;
static char *base, *top;
static Head *freelist[25];
static char lock;

static void reserve(void)
{
	for (uintptr_t hint = 0x10000000; !base && hint + REGION <= 0x80000000u; hint += 0x10000000) {
		char *p = mmap((void *)hint, REGION, PROT_READ | PROT_WRITE,
			MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE, -1, 0);
		if (p == (char *)hint)
			base = top = p;
		else if (p != MAP_FAILED)
			munmap(p, REGION); // a kernel without the flag took the address as a hint only
	}
}

static void *block(size_t n) // n bytes, not cleared; NULL when the region is full
{
	unsigned k = 0;
	Head *h = NULL;
	while (((size_t)32 << k) - sizeof(Head) < n)
		if (++k == 25)
			return NULL;
	while (__atomic_test_and_set(&lock, __ATOMIC_ACQUIRE))
		;
	if (!base)
		reserve();
	if ((h = freelist[k]))
		freelist[k] = h->next;
	else if (base && top + ((size_t)32 << k) <= base + REGION)
		h = (Head *)top, top += (size_t)32 << k;
	__atomic_clear(&lock, __ATOMIC_RELEASE);
	if (!h)
		return NULL;
	h->cls = k, h->size = n;
	return h + 1;
}

static void release(void *p)
{
	Head *h = (Head *)p - 1;
	if (!p)
		return;
	while (__atomic_test_and_set(&lock, __ATOMIC_ACQUIRE))
		;
	h->next = freelist[h->cls], freelist[h->cls] = h;
	__atomic_clear(&lock, __ATOMIC_RELEASE);
}

// Grows or shrinks in place while the block has room; elsewhere only when it may move.
static void *resize(void *p, size_t n, int move, int zero)
{
	Head *h = (Head *)p - 1;
	size_t old = h->size;
	char *q = p;
	if (n > ((size_t)32 << h->cls) - sizeof(Head)) {
		if (!move || !(q = block(n)))
			return NULL;
		memcpy(q, p, old);
		release(p);
	}
	if (zero && n > old)
		memset(q + old, 0, n - old);
	((Head *)q - 1)->size = n;
	return q;
}

void *LocalAlloc(uint32_t flags, int32_t n)
{
	void *p = n < 0 ? NULL : block(n);
	if (p && (flags & LMEM_ZEROINIT))
		memset(p, 0, n);
	return p;
}

void *LocalFree(void *p) { release(p); return NULL; }

void *LocalReAlloc(void *p, int32_t n, uint32_t flags)
{
	return p && n >= 0 ? resize(p, n, flags & LMEM_MOVEABLE, flags & LMEM_ZEROINIT) : NULL;
}

void *CoTaskMemAlloc(int32_t n) { return n < 0 ? NULL : block(n); }

void CoTaskMemFree(void *p) { release(p); }

void *CoTaskMemRealloc(void *p, int32_t n)
{
	if (n < 0)
		return NULL;
	if (!p)
		return block(n);
	if (!n) {
		release(p);
		return NULL;
	}
	return resize(p, n, 1, 0);
}

// ---- BSTR: UTF-16 characters with their byte length in the 4 bytes before them. Mono hands the
// string over as UTF-8.
uint16_t *SysAllocString(const char *s)
{
	uint32_t *p = s ? block(4 + 2 * strlen(s) + 2) : NULL; // never more UTF-16 units than UTF-8 bytes
	uint16_t *w, *o;
	if (!p)
		return NULL;
	w = o = (uint16_t *)(p + 1);
	while (*s) {
		unsigned c = (unsigned char)*s++, more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		c &= 0x7F >> (more ? more + 1 : 0);
		while (more-- && (*s & 0xC0) == 0x80)
			c = c << 6 | (*s++ & 0x3F);
		if (c >= 0x10000) {
			c -= 0x10000;
			*o++ = 0xD800 | c >> 10;
			c = 0xDC00 | (c & 0x3FF);
		}
		*o++ = c;
	}
	*o = 0;
	p[0] = (o - w) * 2;
	return w;
}

uint32_t SysStringLen(uint16_t *w) { return w ? ((uint32_t *)w)[-1] / 2 : 0; }

void SysFreeString(uint16_t *w) { if (w) release((uint32_t *)w - 1); }

// ---- DispCallFunc. oVft counts 4-byte slots, as on 32-bit Windows CE; x86-64 and Arm64 have
// one calling convention, so cc is not consulted.
static int width(uint16_t vt) // bytes of an integer VARTYPE, negative when signed; 0 if not one
{
	switch (vt) {
	case 16: return -1;                              // VT_I1
	case 17: return 1;                               // VT_UI1
	case 2: case 11: return -2;                      // VT_I2, VT_BOOL
	case 18: return 2;                               // VT_UI2
	case 3: case 10: case 22: return -4;             // VT_I4, VT_ERROR, VT_INT
	case 19: case 23: return 4;                      // VT_UI4, VT_UINT
	case 6: case 20: case 21: case VT_VARIANT: return 8; // VT_CY, VT_I8, VT_UI8
	}
	return 0;
}

HRESULT DispCallFunc(void *inst, uint32_t oVft, int cc, uint16_t vtReturn, uint32_t n,
	const uint16_t *vt, char **arg, char *result)
{
	typedef uint64_t (*Method)(void *, uint64_t, uint64_t, uint64_t, uint64_t, uint64_t);
	uint64_t a[5] = { 0 }, r;
	int w;
	if (!inst)
		return E_INVALIDARG;
	if (n > 5)
		return DISP_E_BADPARAMCOUNT;
	if (vtReturn && !width(vtReturn))
		return DISP_E_BADVARTYPE;
	for (uint32_t i = 0; i < n; i++) {
		if (!(w = width(vt[i])))
			return DISP_E_BADVARTYPE;
		// A VARIANT argument is the 8 bytes at its pointer; the others are the value at byte 8.
		const char *v = vt[i] == VT_VARIANT ? arg[i] : arg[i] + 8;
		a[i] = w == -1 ? *(int8_t *)v : w == 1 ? *(uint8_t *)v : w == -2 ? *(int16_t *)v
			: w == 2 ? *(uint16_t *)v : w == -4 ? *(int32_t *)v : w == 4 ? *(uint32_t *)v : *(uint64_t *)v;
	}
	r = ((Method)(*(void ***)inst)[oVft / 4])(inst, a[0], a[1], a[2], a[3], a[4]);
	if (result) {
		memset(result, 0, 16);
		*(uint16_t *)result = vtReturn;
		memcpy(result + 8, &r, abs(width(vtReturn)));
	}
	return S_OK;
}

// ---- CreateStreamOnHGlobal: an IStream over a block that grows as it is written.
typedef struct Stream { void **vtbl; uint32_t refs, own; char *data; uint64_t size, pos; } Stream;

static HRESULT QueryInterface(Stream *s, const uint8_t *iid, void **out)
{
	// IUnknown {00000000-...} and IStream {0000000C-...} share the tail 0000-C000-000000000046.
	static const uint8_t tail[12] = { 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
	uint32_t d1;
	memcpy(&d1, iid, 4);
	*out = (d1 == 0 || d1 == 0xC) && !memcmp(iid + 4, tail, 12) ? s : NULL;
	if (*out)
		s->refs++;
	return *out ? S_OK : E_NOINTERFACE;
}

static uint32_t AddRef(Stream *s) { return ++s->refs; }

static uint32_t Release(Stream *s)
{
	uint32_t refs = --s->refs;
	if (!refs) {
		if (s->own)
			release(s->data);
		release(s);
	}
	return refs;
}

static HRESULT SetSize(Stream *s, uint64_t n)
{
	char *d = n < 0x7FFFFFFF ? resize(s->data, n, 1, 1) : NULL;
	if (!d)
		return STG_E_MEDIUMFULL;
	s->data = d, s->size = n;
	return S_OK;
}

static HRESULT Read(Stream *s, void *pv, uint32_t cb, uint32_t *done)
{
	uint64_t n = s->pos < s->size ? s->size - s->pos : 0;
	if (n > cb)
		n = cb;
	memcpy(pv, s->data + s->pos, n);
	s->pos += n;
	if (done)
		*done = n;
	return S_OK;
}

static HRESULT Write(Stream *s, const void *pv, uint32_t cb, uint32_t *done)
{
	if (s->pos + cb > s->size && SetSize(s, s->pos + cb))
		return STG_E_MEDIUMFULL;
	memcpy(s->data + s->pos, pv, cb);
	s->pos += cb;
	if (done)
		*done = cb;
	return S_OK;
}

static HRESULT Seek(Stream *s, int64_t move, uint32_t origin, uint64_t *pos)
{
	int64_t from = origin == 0 ? 0 : origin == 1 ? (int64_t)s->pos : origin == 2 ? (int64_t)s->size : -1;
	if (from < 0 || from + move < 0)
		return STG_E_INVALIDFUNCTION;
	s->pos = from + move;
	if (pos)
		*pos = s->pos;
	return S_OK;
}

static HRESULT Commit(Stream *s, uint32_t flags) { return S_OK; }

static HRESULT Stat(Stream *s, char *stg, uint32_t flags) // STATSTG as Windows CE lays it out, 72 bytes
{
	if (!stg)
		return E_INVALIDARG;
	memset(stg, 0, 72);
	*(uint32_t *)(stg + 4) = 2; // STGTY_STREAM
	memcpy(stg + 8, &s->size, 8);
	return S_OK;
}

static HRESULT NotImpl(void) { return E_NOTIMPL; }

static void *vtbl[14] = { QueryInterface, AddRef, Release, Read, Write, Seek, SetSize,
	NotImpl /* CopyTo */, Commit, NotImpl /* Revert */, NotImpl /* LockRegion */,
	NotImpl /* UnlockRegion */, Stat, NotImpl /* Clone */ };

// A given hglobal (from LocalAlloc) is the stream's first content; it may move as the stream grows.
HRESULT CreateStreamOnHGlobal(void *hglobal, int32_t deleteOnRelease, Stream **out)
{
	Stream *s = out ? block(sizeof *s) : NULL;
	if (!out)
		return E_INVALIDARG;
	if (!s || !(s->data = hglobal ? hglobal : block(0))) {
		release(s);
		return E_OUTOFMEMORY;
	}
	s->vtbl = vtbl, s->refs = 1, s->own = deleteOnRelease != 0, s->pos = 0;
	s->size = hglobal ? ((Head *)hglobal - 1)->size : 0;
	*out = s;
	return S_OK;
}

// ---- The speaker: nothing sounds; each call appends one line to the file WINCE_SOUND_LOG names.
static void note(const char *fmt, ...)
{
	const char *name = getenv("WINCE_SOUND_LOG");
	FILE *f = name && *name ? fopen(name, "a") : NULL;
	va_list ap;
	if (!f)
		return;
	va_start(ap, fmt);
	vfprintf(f, fmt, ap);
	va_end(ap);
	fputc('\n', f);
	fclose(f);
}

static uint32_t u32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static unsigned u16(const uint8_t *p) { return p[0] | p[1] << 8; }

// Describes a RIFF WAVE image of n bytes (its "fmt " and "data" chunks) into desc; 0 if not one.
static int wave(const uint8_t *p, size_t n, char *desc, size_t len)
{
	const uint8_t *fmt = NULL;
	long data = -1;
	if (n < 12 || memcmp(p, "RIFF", 4) || memcmp(p + 8, "WAVE", 4))
		return 0;
	if (u32(p + 4) < n - 8)
		n = u32(p + 4) + 8;
	for (size_t i = 12, size; i + 8 <= n; i += 8 + size + (size & 1)) {
		size = u32(p + i + 4);
		if (!memcmp(p + i, "fmt ", 4) && size >= 16 && i + 24 <= n)
			fmt = p + i + 8;
		else if (!memcmp(p + i, "data", 4))
			data = size < n - i - 8 ? size : n - i - 8;
	}
	if (!fmt || data < 0)
		return 0;
	snprintf(desc, len, "format=%u channels=%u rate=%u bits=%u data=%ld",
		u16(fmt), u16(fmt + 2), u32(fmt + 4), u16(fmt + 14), data);
	return 1;
}

// name is a file path (backslashes taken as separators) or, with SND_MEMORY, a wave image.
int32_t PlaySoundW(const char *name, void *hmod, uint32_t flags)
{
	char desc[128], *path = NULL;
	uint8_t *image = NULL;
	long n = 0;
	int ok;
	if (!name) {
		note("PlaySoundW stop flags=0x%x", flags);
		return 1;
	}
	if ((flags & 0x40004) == SND_MEMORY) { // SND_RESOURCE (0x40004) shares the bit
		ok = wave((const uint8_t *)name, (size_t)u32((const uint8_t *)name + 4) + 8, desc, sizeof desc);
		note("PlaySoundW memory %s flags=0x%x", ok ? desc : "not a RIFF WAVE", flags);
		return ok;
	}
	path = strdup(name);
	for (char *c = path; *c; c++)
		if (*c == '\\')
			*c = '/';
	FILE *f = fopen(path, "rb");
	if (f && !fseek(f, 0, SEEK_END) && (n = ftell(f)) >= 0 && (image = malloc(n + 1))) {
		rewind(f);
		n = fread(image, 1, n, f);
	}
	ok = image && wave(image, n, desc, sizeof desc);
	note("PlaySoundW file=%s %s flags=0x%x", path, ok ? desc : image ? "not a RIFF WAVE" : "missing", flags);
	if (f)
		fclose(f);
	free(image);
	free(path);
	return ok;
}

int32_t MessageBeep(uint32_t type)
{
	note("MessageBeep type=0x%x", type);
	return 1;
}
