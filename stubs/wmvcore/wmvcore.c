/*
 * Stand-in for the Windows Media Format runtime (WMVCore.dll), which is part of Windows and can't be
 * had here. It is not that runtime: it serves only what the library calls through COM (the profile
 * manager as IWMCodecInfo3, and each format's IWMMediaProps), on a small table of audio codecs as
 * Windows offers them. The build compiles it into libWMVCore.so, which Mono loads for
 * DllImport("WMVCore.dll").
 */
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>

typedef int32_t HRESULT;
typedef uint32_t DWORD;
typedef uint16_t WORD;
typedef void (*Slot)(void);

#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define ASF_E_BUFFERTOOSMALL ((HRESULT)0xC00D07F0)
#define NS_E_UNSUPPORTED_PROPERTY ((HRESULT)0xC00D0BCD)

enum { WMT_TYPE_DWORD = 0, WMT_TYPE_BOOL = 3 };

typedef struct {
  uint32_t Data1;
  uint16_t Data2, Data3;
  uint8_t Data4[8];
} GUID;

/* The media subtype of a wave format tag */
#define WAVE_GUID(tag) { tag, 0x0000, 0x0010, { 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71 } }

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IWMProfileManager = { 0xD16679F2, 0x6CA0, 0x472D, { 0x8D, 0x31, 0x2F, 0x5D, 0x55, 0xAE, 0xE1, 0x55 } };
static const GUID IID_IWMCodecInfo = { 0xA970F41E, 0x34DE, 0x4A98, { 0xB3, 0xBA, 0xE4, 0xB3, 0xCA, 0x75, 0x28, 0xF0 } };
static const GUID IID_IWMCodecInfo2 = { 0xAA65E273, 0xB686, 0x4056, { 0x91, 0xEC, 0xDD, 0x76, 0x8D, 0x4D, 0xF7, 0x10 } };
static const GUID IID_IWMCodecInfo3 = { 0x7E51F487, 0x4D93, 0x4F98, { 0x8A, 0xB4, 0x27, 0xD0, 0x56, 0x5A, 0xDC, 0x51 } };
static const GUID IID_IWMStreamConfig = { 0x96406BDC, 0x2B2B, 0x11D3, { 0xB3, 0x6B, 0x00, 0xC0, 0x4F, 0x61, 0x08, 0xFF } };
static const GUID IID_IWMMediaProps = { 0x96406BCE, 0x2B2B, 0x11D3, { 0xB3, 0x6B, 0x00, 0xC0, 0x4F, 0x61, 0x08, 0xFF } };
static const GUID WMMEDIATYPE_Audio = WAVE_GUID(0x73647561);
static const GUID WMFORMAT_WaveFormatEx = { 0x05589F81, 0xC356, 0x11CE, { 0xBF, 0x01, 0x00, 0xAA, 0x00, 0x55, 0x59, 0x5A } };

typedef struct {
  GUID majortype;
  GUID subtype;
  int32_t bFixedSizeSamples;
  int32_t bTemporalCompression;
  uint32_t lSampleSize;
  GUID formattype;
  void *pUnk;
  uint32_t cbFormat;
  uint8_t *pbFormat;
} WM_MEDIA_TYPE;

#pragma pack(push, 1)
typedef struct {
  WORD wFormatTag;
  WORD nChannels;
  DWORD nSamplesPerSec;
  DWORD nAvgBytesPerSec;
  WORD nBlockAlign;
  WORD wBitsPerSample;
  WORD cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

/* A format: channels, rate, average bytes a second, block align and bits per sample */
typedef struct {
  WORD channels;
  DWORD rate, avgBytes;
  WORD blockAlign, bits;
} Format;

/* The average bytes a second of a quality-based VBR format */
#define QUALITY(q) (0x7FFFFF00u + (q))

static const Format voiceCBR[] = {
  { 1, 8000, 500, 160, 16 },
  { 1, 16000, 2500, 1000, 16 }, /* 2.5 blocks a second: too few */
  { 1, 22050, 2500, 625, 16 },
};
static const Format wmaCBR[] = {
  { 2, 44100, 24000, 4459, 16 },
  { 2, 44100, 16000, 5945, 16 }, /* 2.7 blocks a second: too few */
  { 1, 22050, 2500, 640, 16 },
};
static const Format wmaVBR[] = {
  { 2, 44100, QUALITY(100), 8917, 16 },
  { 2, 44100, QUALITY(75), 8917, 16 },
};
static const Format proCBR[] = {
  { 6, 48000, 48000, 8192, 24 },
  { 2, 48000, 16000, 3200, 24 },
};
static const Format proVBR[] = {
  { 2, 48000, QUALITY(100), 8192, 24 },
  { 2, 44100, QUALITY(90), 8192, 24 },
};
static const Format losslessVBR[] = {
  { 2, 44100, QUALITY(100), 13375, 16 },
  { 6, 48000, QUALITY(100), 36864, 24 },
};

/* A codec: its wave format tag, its name, and its formats in CBR and in VBR mode. A codec with no
   VBR formats has no VBR property. */
typedef struct {
  WORD tag;
  const char16_t *name;
  const Format *cbr, *vbr;
  DWORD cbrCount, vbrCount;
} Codec;

#define COUNT(a) (sizeof(a) / sizeof((a)[0]))

static const Codec codecs[] = {
  { 0x000A, u"Windows Media Audio Voice 9", voiceCBR, NULL, COUNT(voiceCBR), 0 },
  { 0x0161, u"Windows Media Audio 9.2", wmaCBR, wmaVBR, COUNT(wmaCBR), COUNT(wmaVBR) },
  { 0x0162, u"Windows Media Audio 10 Professional", proCBR, proVBR, COUNT(proCBR), COUNT(proVBR) },
  { 0x0163, u"Windows Media Audio 9.2 Lossless", NULL, losslessVBR, 0, COUNT(losslessVBR) },
};
#define CODECS COUNT(codecs)

/* A COM object with two interfaces: the profile manager (IWMProfileManager, and IWMCodecInfo3 with
   its bases) or a stream config (IWMStreamConfig, and IWMMediaProps) */
typedef struct {
  const Slot *primary;
  const Slot *secondary;
  int refs;
  const GUID *primaryIID;
  const GUID *const *secondaryIIDs;
  /* profile manager: whether each codec enumerates its VBR formats */
  int vbr[CODECS];
  /* stream config: its codec and format */
  const Codec *codec;
  const Format *format;
} Object;

#define PRIMARY(p) ((Object *)(p))
#define SECONDARY(p) ((Object *)((char *)(p) - offsetof(Object, secondary)))

static int same(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }

static HRESULT query(Object *o, const GUID *iid, void **out) {
  if (!iid || !out) return E_POINTER;
  *out = NULL;
  if (same(iid, &IID_IUnknown) || same(iid, o->primaryIID)) *out = &o->primary;
  for (const GUID *const *s = o->secondaryIIDs; *s && !*out; s++)
    if (same(iid, *s)) *out = &o->secondary;
  if (!*out) return E_NOINTERFACE;
  __atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
  return S_OK;
}

static DWORD addRef(Object *o) { return __atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST); }

static DWORD release(Object *o) {
  int refs = __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
  if (refs == 0) free(o);
  return refs;
}

/* A new object, with one reference to it */
static Object *create(const Slot *primary, const GUID *primaryIID, const Slot *secondary, const GUID *const *secondaryIIDs) {
  Object *o = calloc(1, sizeof *o);
  if (!o) return NULL;
  o->primary = primary;
  o->secondary = secondary;
  o->refs = 1;
  o->primaryIID = primaryIID;
  o->secondaryIIDs = secondaryIIDs;
  return o;
}

static HRESULT primaryQueryInterface(void *p, const GUID *iid, void **out) { return query(PRIMARY(p), iid, out); }
static DWORD primaryAddRef(void *p) { return addRef(PRIMARY(p)); }
static DWORD primaryRelease(void *p) { return release(PRIMARY(p)); }
static HRESULT secondaryQueryInterface(void *p, const GUID *iid, void **out) { return query(SECONDARY(p), iid, out); }
static DWORD secondaryAddRef(void *p) { return addRef(SECONDARY(p)); }
static DWORD secondaryRelease(void *p) { return release(SECONDARY(p)); }
static HRESULT notImplemented(void) { return E_NOTIMPL; }
#define NOT_IMPLEMENTED ((Slot)notImplemented)

static const Codec *codecOf(const GUID *type, DWORD index) {
  return type && same(type, &WMMEDIATYPE_Audio) && index < CODECS ? &codecs[index] : NULL;
}

/* The formats of a codec in its current mode */
static const Format *formatsOf(Object *manager, DWORD codec, DWORD *count) {
  *count = manager->vbr[codec] ? codecs[codec].vbrCount : codecs[codec].cbrCount;
  return manager->vbr[codec] ? codecs[codec].vbr : codecs[codec].cbr;
}

static HRESULT GetCodecInfoCount(void *p, const GUID *type, DWORD *count) {
  if (!type || !count) return E_POINTER;
  *count = same(type, &WMMEDIATYPE_Audio) ? CODECS : 0;
  return S_OK;
}

static HRESULT GetCodecFormatCount(void *p, const GUID *type, DWORD codec, DWORD *count) {
  if (!count) return E_POINTER;
  if (!codecOf(type, codec)) return E_INVALIDARG;
  formatsOf(SECONDARY(p), codec, count);
  return S_OK;
}

static const Slot streamConfigSlots[] = {
  (Slot)primaryQueryInterface, (Slot)primaryAddRef, (Slot)primaryRelease,
  NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED,
  NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED,
};
static HRESULT GetMediaType(void *p, WM_MEDIA_TYPE *type, DWORD *size);
static const Slot mediaPropsSlots[] = {
  (Slot)secondaryQueryInterface, (Slot)secondaryAddRef, (Slot)secondaryRelease,
  NOT_IMPLEMENTED, (Slot)GetMediaType, NOT_IMPLEMENTED,
};
static const GUID *const mediaPropsIIDs[] = { &IID_IWMMediaProps, NULL };

static HRESULT GetCodecFormat(void *p, const GUID *type, DWORD codec, DWORD index, void **config) {
  DWORD count;
  const Format *formats;
  Object *o;
  if (!config) return E_POINTER;
  if (!codecOf(type, codec)) return E_INVALIDARG;
  formats = formatsOf(SECONDARY(p), codec, &count);
  if (index >= count) return E_INVALIDARG;
  if (!(o = create(streamConfigSlots, &IID_IWMStreamConfig, mediaPropsSlots, mediaPropsIIDs))) return E_OUTOFMEMORY;
  o->codec = &codecs[codec];
  o->format = &formats[index];
  *config = &o->primary;
  return S_OK;
}

/* The name's length in characters, with its null, is given back in *size; with a buffer, the name
   is copied into it */
static HRESULT GetCodecName(void *p, const GUID *type, DWORD codec, char16_t *name, DWORD *size) {
  const Codec *c = codecOf(type, codec);
  DWORD length = 1;
  if (!size) return E_POINTER;
  if (!c) return E_INVALIDARG;
  while (c->name[length - 1]) length++;
  if (name && *size < length) {
    *size = length;
    return ASF_E_BUFFERTOOSMALL;
  }
  if (name) memcpy(name, c->name, length * sizeof *name);
  *size = length;
  return S_OK;
}

static int named(const char16_t *name, const char16_t *expected) {
  while (*name && *name == *expected) name++, expected++;
  return *name == *expected;
}

/* _VBRENABLED (BOOL) and _PASSESUSED (DWORD) of a codec that has VBR formats; the passes change
   no format here, so they are only checked */
static HRESULT SetCodecEnumerationSetting(void *p, const GUID *type, DWORD codec, const char16_t *name,
                                          int kind, const uint8_t *value, DWORD size) {
  Object *o = SECONDARY(p);
  const Codec *c = codecOf(type, codec);
  DWORD v;
  if (!c || !name || !value || size != sizeof v) return E_INVALIDARG;
  memcpy(&v, value, sizeof v);
  if (c->vbrCount == 0) return NS_E_UNSUPPORTED_PROPERTY;
  if (named(name, u"_VBRENABLED")) {
    if (kind != WMT_TYPE_BOOL) return E_INVALIDARG;
    o->vbr[codec] = v != 0;
    return S_OK;
  }
  if (named(name, u"_PASSESUSED")) return kind == WMT_TYPE_DWORD ? S_OK : E_INVALIDARG;
  return NS_E_UNSUPPORTED_PROPERTY;
}

/* The size with a null pointer; else a WM_MEDIA_TYPE followed by its WAVEFORMATEX */
static HRESULT GetMediaType(void *p, WM_MEDIA_TYPE *type, DWORD *size) {
  const Object *o = SECONDARY(p);
  const DWORD needed = sizeof(WM_MEDIA_TYPE) + sizeof(WAVEFORMATEX);
  const GUID subtype = WAVE_GUID(o->codec->tag);
  WAVEFORMATEX *wfx;
  DWORD given;
  if (!size) return E_POINTER;
  given = *size;
  *size = needed;
  if (!type) return S_OK;
  if (given < needed) return ASF_E_BUFFERTOOSMALL;
  wfx = (WAVEFORMATEX *)(type + 1);
  memset(type, 0, needed);
  type->majortype = WMMEDIATYPE_Audio;
  type->subtype = subtype;
  type->bFixedSizeSamples = 1;
  type->lSampleSize = o->format->blockAlign;
  type->formattype = WMFORMAT_WaveFormatEx;
  type->cbFormat = sizeof *wfx;
  type->pbFormat = (uint8_t *)wfx;
  wfx->wFormatTag = o->codec->tag;
  wfx->nChannels = o->format->channels;
  wfx->nSamplesPerSec = o->format->rate;
  wfx->nAvgBytesPerSec = o->format->avgBytes;
  wfx->nBlockAlign = o->format->blockAlign;
  wfx->wBitsPerSample = o->format->bits;
  return S_OK;
}

static const Slot profileManagerSlots[] = {
  (Slot)primaryQueryInterface, (Slot)primaryAddRef, (Slot)primaryRelease,
  NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED, NOT_IMPLEMENTED,
};
static const Slot codecInfoSlots[] = {
  (Slot)secondaryQueryInterface, (Slot)secondaryAddRef, (Slot)secondaryRelease,
  (Slot)GetCodecInfoCount, (Slot)GetCodecFormatCount, (Slot)GetCodecFormat,
  (Slot)GetCodecName, NOT_IMPLEMENTED,
  NOT_IMPLEMENTED, NOT_IMPLEMENTED, (Slot)SetCodecEnumerationSetting, NOT_IMPLEMENTED,
};
static const GUID *const codecInfoIIDs[] = { &IID_IWMCodecInfo, &IID_IWMCodecInfo2, &IID_IWMCodecInfo3, NULL };

HRESULT WMCreateProfileManager(void **manager) {
  Object *o;
  if (!manager) return E_POINTER;
  if (!(o = create(profileManagerSlots, &IID_IWMProfileManager, codecInfoSlots, codecInfoIIDs))) return E_OUTOFMEMORY;
  *manager = &o->primary;
  return S_OK;
}
