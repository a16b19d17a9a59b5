/*
 * Stand-in for the Windows winmm.dll waveIn/waveOut calls that NAudio 1.10 makes for
 * `new WaveIn(WaveCallbackInfo.FunctionCallback())` (recording) and `WaveOutEvent`
 * (playback), so the program can run under Mono on Linux without a sound card.
 * Mono maps DllImport("winmm.dll") to libwinmm.so found on LD_LIBRARY_PATH.
 *
 * waveIn:  a worker thread returns each queued buffer at the real-time rate of the opened
 *          format (WIM_DATA through the CALLBACK_FUNCTION), filled from the data chunk of
 *          the WAV file named by WISPER_MIC_WAV (bytes copied as they are; silence after
 *          its end), or with silence when the variable is unset.
 * waveOut: accepts any format; a worker marks written buffers done at the real-time rate
 *          of the format. With WISPER_SPEAKER_OUT set, every written buffer is appended to
 *          that file. No callbacks: NAudio's WaveOutEvent passes CALLBACK_EVENT with a Mono
 *          event handle that native code cannot signal; it polls the headers instead.
 *
 * Windows x64 ABI: WAVEFORMATEX packed, WAVEHDR with pointer-sized fields, MMRESULT u32.
 * waveInStop/Reset/Close never wait for a callback in progress; a closed handle gives
 * MMSYSERR_INVALHANDLE. Device state lives in a static table; a slot is released by its
 * worker thread when it sees the device closed. WIM_OPEN/WIM_CLOSE are not sent (NAudio
 * ignores every message but WIM_DATA).
 * Build: gcc -shared -fPIC -O2 -o libwinmm.so winmm.c -lpthread -lm
 */
#define _POSIX_C_SOURCE 200809L
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))
typedef uint32_t MMRESULT;
#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define MMSYSERR_INVALPARAM 11
#define WAVERR_STILLPLAYING 33
#define WAVERR_UNPREPARED 34
#define WHDR_DONE 1u
#define WHDR_PREPARED 2u
#define WHDR_INQUEUE 0x10u
#define WIM_DATA 0x3C0u
#define WAVE_FORMAT_QUERY 1u
#define CALLBACK_TYPEMASK 0x70000u
#define CALLBACK_FUNCTION 0x30000u

#pragma pack(push, 1)
typedef struct { uint16_t wFormatTag, nChannels; uint32_t nSamplesPerSec, nAvgBytesPerSec;
                 uint16_t nBlockAlign, wBitsPerSample, cbSize; } WAVEFORMATEX;
#pragma pack(pop)
typedef struct wavehdr { char *lpData; uint32_t dwBufferLength, dwBytesRecorded; uintptr_t dwUser;
                         uint32_t dwFlags, dwLoops; struct wavehdr *lpNext; uintptr_t reserved; } WAVEHDR;
typedef void (*WAVECALLBACK)(void *h, uint32_t msg, uintptr_t inst, uintptr_t p1, uintptr_t p2);

#define MAXDEV 64
/* A buffer is due one buffer-duration after the previous one ended. After a short underrun
 * (queue empty for less than this) the clock is kept, so buffers written late catch up:
 * WaveOutEvent cannot be signalled here and refills only every DesiredLatency (300 ms) poll,
 * which would otherwise stretch playback. Longer gaps, start and reset restart it. */
#define SLACK_NS 500000000u
#define QMAX 64

struct dev {
    int used, open, is_in, running;   /* running: waveIn started; waveOut always */
    unsigned gen;
    WAVEFORMATEX fmt;
    uint32_t rate;                    /* bytes per second, never 0 */
    WAVECALLBACK cb;
    uintptr_t inst;
    WAVEHDR *q[QMAX];
    int qhead, qlen;
    struct timespec next;             /* when the previous buffer ended = head buffer starts */
    int idle;                         /* clock restarts with the next buffer */
    int underrun;                     /* queue ran empty while running */
    unsigned char *pcm;               /* waveIn: WAV data; freed by the worker */
    size_t pcm_len, pcm_pos;
};

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv;             /* one condition for all devices, broadcast */
static pthread_once_t once = PTHREAD_ONCE_INIT;
static struct dev devs[MAXDEV];

static void init_cv(void)
{
    pthread_condattr_t a;
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(&cv, &a);
    pthread_condattr_destroy(&a);
}

static void now(struct timespec *t) { clock_gettime(CLOCK_MONOTONIC, t); }
static void add_ns(struct timespec *t, uint64_t ns)
{
    ns += (uint64_t)t->tv_nsec;
    t->tv_sec += (time_t)(ns / 1000000000u);
    t->tv_nsec = (long)(ns % 1000000000u);
}
static int before(const struct timespec *a, const struct timespec *b)
{
    return a->tv_sec < b->tv_sec || (a->tv_sec == b->tv_sec && a->tv_nsec < b->tv_nsec);
}
static uint64_t dur_ns(const struct dev *d, uint32_t bytes) { return (uint64_t)bytes * 1000000000u / d->rate; }

static void *handle_of(int i) { return (void *)(((uintptr_t)devs[i].gen << 8) | (uintptr_t)(i + 1)); }

/* Caller holds mu. NULL unless h is an open device of the given kind. */
static struct dev *lookup(void *h, int is_in)
{
    uintptr_t v = (uintptr_t)h;
    int i = (int)(v & 0xFF) - 1;
    if (i < 0 || i >= MAXDEV) return NULL;
    struct dev *d = &devs[i];
    return d->used && d->open && d->is_in == is_in && d->gen == (unsigned)(v >> 8) ? d : NULL;
}

/* Caller holds mu. Empties the queue; headers leave it not in queue, optionally marked done. */
static void drop_queue(struct dev *d, int mark_done)
{
    for (; d->qlen > 0; d->qlen--, d->qhead = (d->qhead + 1) % QMAX) {
        WAVEHDR *h = d->q[d->qhead];
        h->dwFlags &= ~WHDR_INQUEUE;
        if (mark_done) h->dwFlags |= WHDR_DONE;
    }
    d->idle = 1;
}

static WAVEHDR *pop(struct dev *d)
{
    WAVEHDR *h = d->q[d->qhead];
    d->qhead = (d->qhead + 1) % QMAX;
    d->qlen--;
    return h;
}

/* The data chunk of a RIFF/WAVE file, or NULL. */
static unsigned char *read_wav(const char *path, size_t *len)
{
    unsigned char b[12], *data = NULL;
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    if (fread(b, 1, 12, f) == 12 && !memcmp(b, "RIFF", 4) && !memcmp(b + 8, "WAVE", 4)) {
        while (fread(b, 1, 8, f) == 8) {
            uint32_t sz = b[4] | (uint32_t)b[5] << 8 | (uint32_t)b[6] << 16 | (uint32_t)b[7] << 24;
            if (memcmp(b, "data", 4)) { if (fseek(f, (long)sz + (sz & 1), SEEK_CUR)) break; continue; }
            long here = ftell(f), end;
            if (fseek(f, 0, SEEK_END) || (end = ftell(f)) < here || fseek(f, here, SEEK_SET)) break;
            if ((uint64_t)sz > (uint64_t)(end - here)) sz = (uint32_t)(end - here);   /* streamed or cut */
            if ((data = malloc(sz ? sz : 1)) != NULL) *len = fread(data, 1, sz, f);
            break;
        }
    }
    fclose(f);
    return data;
}

/* One worker per open device; it owns the slot until it sees the device closed. */
static void *worker(void *arg)
{
    struct dev *d = arg;
    struct timespec t, due;
    pthread_mutex_lock(&mu);
    while (d->open) {
        if (!d->running || d->qlen == 0) {
            if (!d->running) d->idle = 1; else d->underrun = 1;
            pthread_cond_wait(&cv, &mu);
            continue;
        }
        now(&t);
        due = d->next;
        add_ns(&due, SLACK_NS);
        if (d->idle || (d->underrun && before(&due, &t))) d->next = t;
        d->idle = d->underrun = 0;
        WAVEHDR *h = d->q[d->qhead];
        due = d->next;
        add_ns(&due, dur_ns(d, h->dwBufferLength));
        if (before(&t, &due)) { pthread_cond_timedwait(&cv, &mu, &due); continue; }   /* re-check all */
        pop(d);
        d->next = due;
        if (!d->is_in) {   /* waveOut: played */
            h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
            continue;
        }
        uint32_t n = h->dwBufferLength, k = 0;
        if (d->pcm && d->pcm_pos < d->pcm_len) {
            k = d->pcm_len - d->pcm_pos < n ? (uint32_t)(d->pcm_len - d->pcm_pos) : n;
            memcpy(h->lpData, d->pcm + d->pcm_pos, k);
            d->pcm_pos += k;
        }
        memset(h->lpData + k, d->fmt.wFormatTag == 1 && d->fmt.wBitsPerSample == 8 ? 0x80 : 0, n - k);
        h->dwBytesRecorded = n;
        h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
        WAVECALLBACK cb = d->cb;
        uintptr_t inst = d->inst;
        void *hw = handle_of((int)(d - devs));
        pthread_mutex_unlock(&mu);
        if (cb) cb(hw, WIM_DATA, inst, (uintptr_t)h, 0);   /* h belongs to the program again */
        pthread_mutex_lock(&mu);
    }
    free(d->pcm);
    d->pcm = NULL;
    d->used = 0;
    pthread_cond_broadcast(&cv);
    pthread_mutex_unlock(&mu);
    return NULL;
}

static MMRESULT open_dev(void **ph, uintptr_t dev_id, const WAVEFORMATEX *fmt, uintptr_t cb,
                         uintptr_t inst, uint32_t flags, int is_in)
{
    pthread_t th;
    pthread_attr_t attr;
    int i;
    if (!fmt) return MMSYSERR_INVALPARAM;
    if (dev_id != 0 && dev_id != (uintptr_t)-1 && dev_id != 0xFFFFFFFFu) return MMSYSERR_BADDEVICEID;
    if (flags & WAVE_FORMAT_QUERY) return MMSYSERR_NOERROR;
    if (!ph) return MMSYSERR_INVALPARAM;
    pthread_once(&once, init_cv);
    pthread_mutex_lock(&mu);
    struct timespec limit;
    now(&limit);
    add_ns(&limit, 500000000u);   /* closed devices free their slot once their worker wakes */
    for (;;) {
        for (i = 0; i < MAXDEV && devs[i].used; i++) {}
        if (i < MAXDEV || pthread_cond_timedwait(&cv, &mu, &limit)) break;
    }
    if (i == MAXDEV) { pthread_mutex_unlock(&mu); return MMSYSERR_NOMEM; }
    struct dev *d = &devs[i];
    unsigned gen = d->gen + 1;
    memset(d, 0, sizeof *d);
    d->gen = gen & 0xFFFFFF;
    d->used = d->open = 1;
    d->is_in = is_in;
    d->running = !is_in;   /* waveOut plays as soon as buffers are written */
    d->idle = 1;
    d->fmt = *fmt;
    d->rate = fmt->nAvgBytesPerSec ? fmt->nAvgBytesPerSec : fmt->nSamplesPerSec * fmt->nBlockAlign;
    if (!d->rate) d->rate = 1;
    if (is_in && (flags & CALLBACK_TYPEMASK) == CALLBACK_FUNCTION) { d->cb = (WAVECALLBACK)cb; d->inst = inst; }
    const char *wav = is_in ? getenv("WISPER_MIC_WAV") : NULL;
    if (wav && *wav) d->pcm = read_wav(wav, &d->pcm_len);
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    int err = pthread_create(&th, &attr, worker, d);
    pthread_attr_destroy(&attr);
    if (err) { free(d->pcm); d->pcm = NULL; d->used = d->open = 0; pthread_mutex_unlock(&mu); return MMSYSERR_NOMEM; }
    *ph = handle_of(i);
    pthread_mutex_unlock(&mu);
    return MMSYSERR_NOERROR;
}

static MMRESULT close_dev(void *h, int is_in)
{
    pthread_mutex_lock(&mu);
    struct dev *d = lookup(h, is_in);
    if (d) { drop_queue(d, 1); d->open = 0; d->running = 0; pthread_cond_broadcast(&cv); }
    pthread_mutex_unlock(&mu);
    return d ? MMSYSERR_NOERROR : MMSYSERR_INVALHANDLE;
}

static MMRESULT prepare(void *h, WAVEHDR *hdr, uint32_t size, int is_in, int unprepare)
{
    MMRESULT r = MMSYSERR_NOERROR;
    if (!hdr || size < sizeof(WAVEHDR)) return MMSYSERR_INVALPARAM;
    pthread_mutex_lock(&mu);
    if (!lookup(h, is_in)) r = MMSYSERR_INVALHANDLE;
    else if (!unprepare) hdr->dwFlags |= WHDR_PREPARED;
    else if (hdr->dwFlags & WHDR_INQUEUE) r = WAVERR_STILLPLAYING;
    else hdr->dwFlags &= ~WHDR_PREPARED;
    pthread_mutex_unlock(&mu);
    return r;
}

/* Caller holds mu. */
static MMRESULT enqueue(struct dev *d, WAVEHDR *hdr)
{
    if (!(hdr->dwFlags & WHDR_PREPARED)) return WAVERR_UNPREPARED;
    if (hdr->dwFlags & WHDR_INQUEUE) return WAVERR_STILLPLAYING;
    if (d->qlen == QMAX) return MMSYSERR_NOMEM;
    hdr->dwFlags = (hdr->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
    d->q[(d->qhead + d->qlen++) % QMAX] = hdr;
    pthread_cond_broadcast(&cv);
    return MMSYSERR_NOERROR;
}

/* ---- waveIn ---- */
EXPORT MMRESULT waveInOpen(void **phwi, uintptr_t uDeviceID, const WAVEFORMATEX *pwfx,
                           uintptr_t dwCallback, uintptr_t dwInstance, uint32_t fdwOpen)
{
    return open_dev(phwi, uDeviceID, pwfx, dwCallback, dwInstance, fdwOpen, 1);
}

EXPORT MMRESULT waveInPrepareHeader(void *h, WAVEHDR *hdr, uint32_t cb) { return prepare(h, hdr, cb, 1, 0); }
EXPORT MMRESULT waveInUnprepareHeader(void *h, WAVEHDR *hdr, uint32_t cb) { return prepare(h, hdr, cb, 1, 1); }

EXPORT MMRESULT waveInAddBuffer(void *h, WAVEHDR *hdr, uint32_t cb)
{
    MMRESULT r;
    if (!hdr || cb < sizeof(WAVEHDR)) return MMSYSERR_INVALPARAM;
    pthread_mutex_lock(&mu);
    struct dev *d = lookup(h, 1);
    if (d) hdr->dwBytesRecorded = 0;
    r = d ? enqueue(d, hdr) : MMSYSERR_INVALHANDLE;
    pthread_mutex_unlock(&mu);
    return r;
}

/* start = 1: start; 0: stop (queued buffers leave the queue, not done); -1: reset (marked done) */
static MMRESULT in_control(void *h, int start)
{
    pthread_mutex_lock(&mu);
    struct dev *d = lookup(h, 1);
    if (d) {
        if (start == 1 && !d->running) d->idle = 1;
        d->running = start == 1;
        if (start != 1) drop_queue(d, start == -1);
        pthread_cond_broadcast(&cv);
    }
    pthread_mutex_unlock(&mu);
    return d ? MMSYSERR_NOERROR : MMSYSERR_INVALHANDLE;
}

EXPORT MMRESULT waveInStart(void *h) { return in_control(h, 1); }
EXPORT MMRESULT waveInStop(void *h) { return in_control(h, 0); }
EXPORT MMRESULT waveInReset(void *h) { return in_control(h, -1); }
EXPORT MMRESULT waveInClose(void *h) { return close_dev(h, 1); }

/* ---- waveOut ---- */
EXPORT MMRESULT waveOutOpen(void **phwo, uintptr_t uDeviceID, const WAVEFORMATEX *pwfx,
                            uintptr_t dwCallback, uintptr_t dwInstance, uint32_t fdwOpen)
{
    return open_dev(phwo, uDeviceID, pwfx, dwCallback, dwInstance, fdwOpen, 0);
}

EXPORT MMRESULT waveOutPrepareHeader(void *h, WAVEHDR *hdr, uint32_t cb) { return prepare(h, hdr, cb, 0, 0); }
EXPORT MMRESULT waveOutUnprepareHeader(void *h, WAVEHDR *hdr, uint32_t cb) { return prepare(h, hdr, cb, 0, 1); }

EXPORT MMRESULT waveOutWrite(void *h, WAVEHDR *hdr, uint32_t cb)
{
    MMRESULT r;
    if (!hdr || cb < sizeof(WAVEHDR)) return MMSYSERR_INVALPARAM;
    pthread_mutex_lock(&mu);
    struct dev *d = lookup(h, 0);
    r = d ? enqueue(d, hdr) : MMSYSERR_INVALHANDLE;
    const char *out = getenv("WISPER_SPEAKER_OUT");
    if (r == MMSYSERR_NOERROR && out && *out) {
        FILE *f = fopen(out, "ab");
        if (f) { fwrite(hdr->lpData, 1, hdr->dwBufferLength, f); fflush(f); fclose(f); }
    }
    pthread_mutex_unlock(&mu);
    return r;
}

/* All queued buffers are marked done at once. */
EXPORT MMRESULT waveOutReset(void *h)
{
    pthread_mutex_lock(&mu);
    struct dev *d = lookup(h, 0);
    if (d) {
        drop_queue(d, 1);
        pthread_cond_broadcast(&cv);
    }
    pthread_mutex_unlock(&mu);
    return d ? MMSYSERR_NOERROR : MMSYSERR_INVALHANDLE;
}

EXPORT MMRESULT waveOutClose(void *h) { return close_dev(h, 0); }
